// Stand-in for the Unity engine's Material: stores floats, ints, colors, textures and keywords by name or property id. Nothing draws.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        internal readonly PropertyStore store = new PropertyStore();
        readonly List<string> keywords = new List<string>();

        public Shader shader { get; set; }
        /// <summary>
        /// Fixed at 2000 in this stub, whatever the shader; in Unity the default is the shader's
        /// own render queue.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            store.CopyFrom(source.store);
            keywords.AddRange(source.keywords);
        }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => store.Has(nameID) || (shader != null && shader.HasPropertyName(Shader.NameOfID(nameID)));

        public float GetFloat(string name) => store.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => store.GetFloat(nameID);
        public void SetFloat(string name, float value) => store.SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => store.SetFloat(nameID, value);
        public int GetInt(string name) => store.GetInt(Shader.PropertyToID(name));
        public void SetInt(string name, int value) => store.SetInt(Shader.PropertyToID(name), value);
        public Color GetColor(string name) => store.GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => store.GetColor(nameID);
        public void SetColor(string name, Color value) => store.SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => store.SetColor(nameID, value);
        public Texture GetTexture(string name) => store.GetTexture(Shader.PropertyToID(name));
        public void SetTexture(string name, Texture value) => store.SetTexture(Shader.PropertyToID(name), value);

        public void EnableKeyword(string keyword) { if (!keywords.Contains(keyword)) keywords.Add(keyword); }
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyStore store = new PropertyStore();

        public void Clear() => store.Clear();
        public float GetFloat(string name) => store.GetFloat(Shader.PropertyToID(name));
        public void SetFloat(string name, float value) => store.SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => store.SetFloat(nameID, value);
        public Color GetColor(string name) => store.GetColor(Shader.PropertyToID(name));
        public void SetColor(int nameID, Color value) => store.SetColor(nameID, value);
        public Texture GetTexture(string name) => store.GetTexture(Shader.PropertyToID(name));
        public void SetTexture(int nameID, Texture value) => store.SetTexture(nameID, value);
    }
}
