/*
 * In edit and play mode, aims the object's forward axis from the camera toward it, then rolls it
 * tiltAngleZ degrees about that local forward axis; Camera.main is looked up while cam is empty.
 */
using UnityEngine;

[ExecuteAlways] // 編集中でも動作
public class TiltedBillboardText : MonoBehaviour
{
    public Camera cam;

    [Range(-45f, 45f)]
    public float tiltAngleZ = 15f;

    void LateUpdate()
    {
        if (!cam)
        {
            cam = Camera.main; // メインカメラを自動取得
            if (!cam) return;
        }

        // カメラ方向を向く回転
        Quaternion lookRotation = Quaternion.LookRotation(transform.position - cam.transform.position);

        // Z軸傾け回転
        Quaternion tiltRotation = Quaternion.AngleAxis(tiltAngleZ, Vector3.forward);

        // 合成して最終回転
        transform.rotation = lookRotation * tiltRotation;
    }
}
