/*
 * Each LateUpdate, moves this object toward an offset from a head transform with SmoothDamp and
 * turns it toward the head's facing with Slerp. With followYawOnly, both use only the head's
 * horizontal heading, so looking up or down or tilting the head neither moves nor tilts the view;
 * otherwise the full head pose is followed.
 */
using UnityEngine;

public class VRSpectatorCameraFollow : MonoBehaviour
{
    [Header("Target")]
    public Transform headTarget;

    [Header("Position Offset")]
    public Vector3 offset = new Vector3(0f, 0.1f, -0.25f);

    [Header("Smooth")]
    [Range(0.01f, 1.0f)]
    public float positionSmoothTime = 0.08f;
    public float rotationSmoothSpeed = 5f;

    [Header("Rotation")]
    public bool followYawOnly = true;

    private Vector3 currentVelocity;

    void LateUpdate()
    {
        if (headTarget == null) return;

        Vector3 desiredPos;
        Quaternion desiredRot;

        if (followYawOnly)
        {
            Vector3 flat = headTarget.forward;
            flat.y = 0f;
            // Looking nearly straight up or down leaves almost no horizontal direction, so world
            // forward replaces it before LookRotation.
            if (flat.sqrMagnitude < 0.001f) flat = Vector3.forward;

            Quaternion yawRot = Quaternion.LookRotation(flat.normalized);
            desiredPos = headTarget.position + (yawRot * offset);
        }
        else
        {
            desiredPos = headTarget.TransformPoint(offset);
        }

        // 空間の座標のみローパスフィルタをかける
        transform.position = Vector3.SmoothDamp(
            transform.position,
            desiredPos,
            ref currentVelocity,
            positionSmoothTime
        );

        // 回転は独立させ、慣性なしの補間で追従
        if (followYawOnly)
        {
            Vector3 flat = headTarget.forward;
            flat.y = 0f;
            if (flat.sqrMagnitude < 0.001f) flat = Vector3.forward;
            desiredRot = Quaternion.LookRotation(flat.normalized);
        }
        else
        {
            desiredRot = headTarget.rotation;
        }

        // E.g. speed 5 at 60 fps closes about 8% of the remaining angle per frame.
        transform.rotation = Quaternion.Slerp(
            transform.rotation,
            desiredRot,
            Time.deltaTime * rotationSmoothSpeed
        );
    }
}
