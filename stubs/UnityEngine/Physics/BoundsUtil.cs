// Stand-in helper for the Unity engine's physics and renderers: turns local shapes into world axis-aligned bounds.
namespace UnityEngine
{
    internal static class BoundsUtil
    {
        // World AABB of a local box, through the transform's position, rotation and scale.
        internal static Bounds ToWorld(Transform t, Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            var b = new Bounds(t.TransformPoint(c + new Vector3(-e.x, -e.y, -e.z)), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
            return b;
        }
    }
}
