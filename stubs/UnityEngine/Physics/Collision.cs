// Stand-in for the Unity engine's Collision, ContactPoint and RaycastHit: what the fixed step and the queries found, seen from one side.
namespace UnityEngine
{
    public struct ContactPoint
    {
        internal Vector3 p, n;
        internal Collider self, other;
        public Vector3 point => p;
        public Vector3 normal => n;
        public Collider thisCollider => self;
        public Collider otherCollider => other;
    }

    public class Collision
    {
        readonly ContactPoint[] points;

        internal Collision(Collider self, Collider other, ContactPoint[] points)
        {
            collider = other;
            rigidbody = other != null ? other.attachedRigidbody : null;
            var selfBody = self != null ? self.attachedRigidbody : null;
            relativeVelocity = (rigidbody != null ? rigidbody.velocity : Vector3.zero) - (selfBody != null ? selfBody.velocity : Vector3.zero);
            this.points = points;
        }

        public Collider collider { get; }
        public Rigidbody rigidbody { get; }
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider.transform;
        public Vector3 relativeVelocity { get; }
        public int contactCount => points.Length;
        public ContactPoint[] contacts => (ContactPoint[])points.Clone();
        public ContactPoint GetContact(int index) => points[index];
    }

    public struct RaycastHit
    {
        internal Collider hitCollider;
        public Collider collider => hitCollider;
        public Rigidbody rigidbody => hitCollider != null ? hitCollider.attachedRigidbody : null;
        public Transform transform => hitCollider != null ? hitCollider.transform : null;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }
}
