// Stand-in for the Unity engine's Rigidbody: stores velocity, kinematic flag, damping and the rest; MovePosition/MoveRotation move the transform. No forces are integrated.
namespace UnityEngine
{
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
    public enum RigidbodyConstraints { FreezeAll = 126 }

    public class Rigidbody : Component
    {
        Vector3 vel, angVel;
        Vector3? com;

        public Vector3 velocity { get => vel; set { vel = value; } }
        public Vector3 angularVelocity { get => angVel; set { angVel = value; } }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float maxDepenetrationVelocity { get; set; } = 1e32f;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyConstraints constraints { get; set; }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// Moves the transform at once, where Unity's MovePosition applies the move during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        // Unless set, the centre of the attached colliders' bounds, in local space.
        public Vector3 centerOfMass
        {
            get
            {
                if (com.HasValue) return com.Value;
                bool any = false;
                Bounds b = default;
                foreach (var c in GetComponentsInChildren<Collider>())
                {
                    if (!c.Live || c.attachedRigidbody != this) continue;
                    if (!any) { b = c.bounds; any = true; } else b.Encapsulate(c.bounds);
                }
                return any ? transform.InverseTransformPoint(b.center) : Vector3.zero;
            }
            set => com = value;
        }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

        public Vector3 GetPointVelocity(Vector3 worldPoint) => vel + Vector3.Cross(angVel, worldPoint - worldCenterOfMass);

        // Like PhysX, a body put to sleep stops.
        public void Sleep() { vel = Vector3.zero; angVel = Vector3.zero; }
    }
}
