/*
 * Each LateUpdate turns this object to face the target while ignoring their height difference.
 * With freezeXandZ set, the X and Z rotations are then forced to zero, leaving only the Y
 * rotation.
 */
using UnityEngine;

public class HeadLookAtYFixed : MonoBehaviour
{
    [SerializeField]
    private Transform target;

    [SerializeField]
    private bool freezeXandZ = true; // XとZの回転を固定するかどうか

    /// <summary>
    /// Runs after Update and animation, so this rotation overrides any rotation set earlier in the
    /// frame.
    /// </summary>
    void LateUpdate()
    {
        if (target == null) return;

        Vector3 targetPos = target.position;
        // Y座標は自分と同じにして消す
        targetPos.y = transform.position.y;

        transform.LookAt(targetPos);

        if (freezeXandZ)
        {
            // YだけLookAtの回転にして、X、Zは0固定にする
            float yRot = transform.eulerAngles.y;
            // Rebuilds the rotation from the Y angle alone.
            transform.rotation = Quaternion.Euler(0f, yRot, 0f);
        }
    }
}
