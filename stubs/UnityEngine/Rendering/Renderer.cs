// Stand-in for the Unity engine's Renderer family (Renderer, MeshRenderer, MeshFilter, SkinnedMeshRenderer, LineRenderer): stores materials, property blocks, sorting, bounds and blend shape weights. Nothing draws.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        readonly HashSet<Material> instances = new HashSet<Material>();
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        // Bounds in the renderer's own space; MeshRenderer takes them from its MeshFilter's mesh.
        internal virtual Bounds LocalBoundsForWorld => default;
        /// <summary>
        /// LineRenderer and SpriteRenderer keep the default local bounds in this stub, so their
        /// world bounds never enclose their points or sprite as Unity's do.
        /// </summary>
        public Bounds bounds => BoundsUtil.ToWorld(transform, LocalBoundsForWorld);

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set => shared = value != null ? (Material[])value.Clone() : new Material[0];
        }

        Material Instance(int i)
        {
            var m = shared[i];
            if (m == null || instances.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            instances.Add(copy);
            shared[i] = copy;
            return copy;
        }

        public Material material
        {
            get => shared.Length > 0 ? Instance(0) : null;
            set { sharedMaterial = value; if (value != null) instances.Add(value); }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) block.Clear(); else block.store.CopyFrom(properties.store);
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.store.CopyFrom(block.store);
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBoundsForWorld
        {
            get { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : default; }
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        Bounds? local;

        public Mesh sharedMesh { get; set; }

        public Bounds localBounds
        {
            get => local ?? (sharedMesh != null ? sharedMesh.bounds : default);
            set => local = value;
        }
        internal override Bounds LocalBoundsForWorld => localBounds;

        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out var w) ? w : 0f;

        public void SetBlendShapeWeight(int index, float value)
        {
            if (sharedMesh == null || index < 0 || index >= sharedMesh.blendShapeCount)
            {
                Debug.LogError($"SetBlendShapeWeight: index {index} out of range on '{name}'.");
                return;
            }
            weights[index] = value;
        }

        // Plain: the baked copy holds the shared mesh's data; blend shapes and bones are not applied.
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh != null) sharedMesh.CopyTo(mesh); else mesh.Clear();
        }
    }

    public class LineRenderer : Renderer
    {
    }
}
