// Stand-in helper for the Unity engine's Material and MaterialPropertyBlock: the stored property values, keyed by Shader.PropertyToID.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class PropertyStore
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        internal readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        internal readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        internal bool Has(int id) => floats.ContainsKey(id) || ints.ContainsKey(id) || colors.ContainsKey(id) || vectors.ContainsKey(id) || textures.ContainsKey(id);

        internal void Clear() { floats.Clear(); ints.Clear(); colors.Clear(); vectors.Clear(); textures.Clear(); }

        internal void CopyFrom(PropertyStore o)
        {
            Clear();
            foreach (var kv in o.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in o.ints) ints[kv.Key] = kv.Value;
            foreach (var kv in o.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in o.vectors) vectors[kv.Key] = kv.Value;
            foreach (var kv in o.textures) textures[kv.Key] = kv.Value;
        }

        // Unity keeps ints and floats in one slot; reading one reads the other.
        internal float GetFloat(int id) => floats.TryGetValue(id, out var f) ? f : ints.TryGetValue(id, out var i) ? i : 0f;
        internal int GetInt(int id) => ints.TryGetValue(id, out var i) ? i : floats.TryGetValue(id, out var f) ? (int)f : 0;
        internal void SetFloat(int id, float v) { ints.Remove(id); floats[id] = v; }
        internal void SetInt(int id, int v) { floats.Remove(id); ints[id] = v; }
        internal Color GetColor(int id) => colors.TryGetValue(id, out var c) ? c : vectors.TryGetValue(id, out var v) ? new Color(v.x, v.y, v.z, v.w) : default;
        internal void SetColor(int id, Color c) { vectors.Remove(id); colors[id] = c; }
        internal Texture GetTexture(int id) => textures.TryGetValue(id, out var t) ? t : null;
        internal void SetTexture(int id, Texture t) { textures[id] = t; }
    }
}
