// Stand-in for the Unity engine's Mesh: vertices, normals, bounds and blend shape names as set (AddBlendShapeFrame). Nothing draws.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        readonly List<string> blendShapes = new List<string>();

        public Mesh() { name = ""; }

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        /// <summary>
        /// Normals of any length are kept here; Unity rejects an array whose length differs from
        /// the vertex count and logs an error.
        /// </summary>
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        public int vertexCount => verts.Length;
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            for (int i = 1; i < verts.Length; i++) b.Encapsulate(verts[i]);
            bounds = b;
        }

        public void Clear()
        {
            verts = new Vector3[0]; norms = new Vector3[0];
            blendShapes.Clear();
            bounds = default;
        }

        public int blendShapeCount => blendShapes.Count;

        public string GetBlendShapeName(int shapeIndex)
        {
            if (shapeIndex < 0 || shapeIndex >= blendShapes.Count) throw new ArgumentOutOfRangeException(nameof(shapeIndex));
            return blendShapes[shapeIndex];
        }

        public int GetBlendShapeIndex(string blendShapeName) => blendShapes.IndexOf(blendShapeName);

        // Frames carry no deltas here; only the shape's name is kept (one entry per name).
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!blendShapes.Contains(shapeName)) blendShapes.Add(shapeName);
        }

        internal void CopyTo(Mesh m)
        {
            m.verts = (Vector3[])verts.Clone(); m.norms = (Vector3[])norms.Clone();
            m.bounds = bounds;
            m.blendShapes.Clear(); m.blendShapes.AddRange(blendShapes);
        }
    }
}
