/*
 * Moves this object each frame by the same world-space offset its target moved, so it follows the
 * target's translation only and keeps its own offset from it.
 */
using UnityEngine;

public class SyncMovement : MonoBehaviour
{
    public Transform targetTransform;
    private Vector3 lastTargetPosition;
    private Transform trackedTransform;

    private void Start()
    {
        if (targetTransform != null)
        {
            // With no target at Start, Update takes the target's position when one is assigned.
            lastTargetPosition = targetTransform.position;
            trackedTransform = targetTransform;
        }
    }

    private void Update()
    {
        if (targetTransform != null)
        {
            if (targetTransform != trackedTransform)
            {
                trackedTransform = targetTransform;
                // A newly assigned target is re-baselined first, so the switch itself does not
                // move this object.
                lastTargetPosition = targetTransform.position;
            }
            Vector3 positionDelta = targetTransform.position - lastTargetPosition;
            this.transform.position += positionDelta;
            lastTargetPosition = targetTransform.position;
        }
    }
}
