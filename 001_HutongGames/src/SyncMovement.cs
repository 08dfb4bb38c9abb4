using UnityEngine;

public class SyncMovement : MonoBehaviour
{
    public Transform targetTransform;
    private Vector3 lastTargetPosition;

    private void Start()
    {
        if (targetTransform != null)
        {
            // With no target at Start, the first delta after assigning one is measured from the
            // origin and jumps this object.
            lastTargetPosition = targetTransform.position;
        }
    }

    private void Update()
    {
        if (targetTransform != null)
        {
            // Copies only the target's per-frame movement, so the starting offset between the two
            // is kept; rotation is not followed.
            Vector3 positionDelta = targetTransform.position - lastTargetPosition;
            this.transform.position += positionDelta;
            lastTargetPosition = targetTransform.position;
        }
    }
}
