/*
 * Every frame, turns this object so its forward axis points from the camera toward it, then adds a
 * fixed Euler offset, so a world-space canvas keeps facing the viewer.
 */
using UnityEngine;

public class CanvasLookAtCamera : MonoBehaviour
{
    public Camera targetCamera; // カメラが未設定の場合はMain Cameraを使用
    public Vector3 rotationOffset; // Canvasの回転オフセット

    void Start()
    {
        if (targetCamera == null)
        {
            targetCamera = Camera.main; // Main Cameraを自動で取得
        }
    }

    void Update()
    {
        if (targetCamera != null)
        {
            // The rotation is rebuilt from this vector every frame, so the offset multiplied in
            // afterwards never builds up.
            Vector3 directionToCamera = targetCamera.transform.position - transform.position;

            // カメラの前方の方向を向かせる
            transform.rotation = Quaternion.LookRotation(-directionToCamera);

            // 回転オフセットを加える
            transform.rotation *= Quaternion.Euler(rotationOffset);
        }
    }
}
