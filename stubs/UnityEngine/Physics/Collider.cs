// Stand-in for the Unity engine's colliders (Collider, BoxCollider, SphereCollider, MeshCollider): world bounds from shape and transform; contacts are found in the fixed step (see PhysicsContacts).
namespace UnityEngine
{
    public class Collider : Component
    {
        bool on = true;

        // A collider turned off leaves its contacts at the next fixed step (Exit messages).
        public bool enabled { get => on; set => on = value; }
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // The shape's box in the collider's own space.
        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.zero);
        internal virtual Bounds WorldBounds => BoundsUtil.ToWorld(transform, LocalBox);

        public Bounds bounds => on && gameObject.activeInHierarchy ? WorldBounds : new Bounds(Vector3.zero, Vector3.zero);

        // Plain: the closest point on the world bounds (the point itself when inside).
        public Vector3 ClosestPoint(Vector3 position) => WorldBounds.ClosestPoint(position);

        internal bool Live => this != null && on && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBox => new Bounds(center, Vector3.one * (radius * 2f));

        // A sphere stays round under rotation: the largest scale axis sets its world radius.
        internal override Bounds WorldBounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), Vector3.one * (r * 2f));
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBox => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }
}
