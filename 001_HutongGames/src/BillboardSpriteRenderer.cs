using UnityEngine;

public class BillboardSpriteRenderer : MonoBehaviour
{
    [SerializeField, Tooltip("追従するカメラ。未設定時はメインカメラを自動取得")] private Camera targetCamera;
    [SerializeField, Tooltip("Y軸固定ビルボードにするか（上下に回転しない）")] private bool lockYRotation = false;

    private void Start()
    {
        if (targetCamera == null)
            targetCamera = Camera.main;
    }

    private void LateUpdate()
    {
        if (targetCamera == null) return;

        Vector3 lookDir = transform.position - targetCamera.transform.position;
        if (lockYRotation)
        {
            // The Y offset is removed so the sprite only turns around the vertical axis. When the
            // camera is almost directly overhead, the rotation is skipped because LookRotation
            // needs a non-zero direction.
            lookDir.y = 0;
            if (lookDir.sqrMagnitude < 0.001f) return;
            transform.rotation = Quaternion.LookRotation(lookDir);
        }
        else
        {
            // The forward axis points away from the camera, the same as in the Y-locked branch,
            // using the full lookDir from above.
            transform.rotation = Quaternion.LookRotation(lookDir);
        }
    }
}
