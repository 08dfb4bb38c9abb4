/*
 * Stops a Rigidbody from going below its start position along restrictedAxis. Each physics step
 * removes any velocity pointing down that axis and moves the body back to the start level, while
 * upward motion is left alone.
 */
using UnityEngine;

public class RestrictYMovement : MonoBehaviour
{
    [SerializeField]
    Vector3 restrictedAxis = Vector3.up;

    private Rigidbody rb;
    private float initialAxisPosition;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        if (rb == null)
        {
            Debug.LogError("Rigidbody component not found on " + gameObject.name);
            enabled = false;
            return;
        }

        initialAxisPosition = Vector3.Dot(transform.position, restrictedAxis);
    }

    void FixedUpdate()
    {
        Vector3 velocity = rb.velocity;
        Vector3 position = rb.position;

        float axisVelocity = Vector3.Dot(velocity, restrictedAxis);
        float axisPosition = Vector3.Dot(position, restrictedAxis);

        if (axisVelocity < 0)
        {
            velocity -= restrictedAxis.normalized * axisVelocity;
        }

        // E.g. start at y 1, now at y 0.8 and falling at 3 per second: the vertical velocity
        // becomes 0 and the body is moved back to y 1.
        if (axisPosition < initialAxisPosition)
        {
            float positionCorrection = initialAxisPosition - axisPosition;
            position += restrictedAxis.normalized * positionCorrection;
        }

        rb.velocity = velocity;
        rb.MovePosition(position);
    }
}
