// Stand-in for the Unity engine's Shader: a named property list the host registers; PropertyToID gives stable ids. Nothing compiles or draws.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> idNames = new List<string>();
        static readonly Dictionary<string, Shader> registered = new Dictionary<string, Shader>();

        internal readonly HashSet<string> properties = new HashSet<string>();

        public int GetPropertyCount() => properties.Count;
        public string GetPropertyName(int propertyIndex) => properties.ElementAt(propertyIndex);

        public static int PropertyToID(string name)
        {
            name = name ?? "";
            if (!ids.TryGetValue(name, out int id))
            {
                id = idNames.Count + 1;
                ids[name] = id;
                idNames.Add(name);
            }
            return id;
        }

        internal static string NameOfID(int id) => id >= 1 && id <= idNames.Count ? idNames[id - 1] : null;

        public static Shader Find(string name)
        {
            // Only shaders made by HostRegister are found; the names of built-in shaders that
            // Unity would find give null here.
            return name != null && registered.TryGetValue(name, out var s) && s != null ? s : null;
        }

        // Host: makes a shader with these property names, findable by name.
        public static Shader HostRegister(string name, params string[] propertyNames)
        {
            var s = new Shader { name = name };
            foreach (var p in propertyNames) s.properties.Add(p);
            registered[name] = s;
            return s;
        }

        public bool HasPropertyName(string propertyName) => properties.Contains(propertyName);

        [StandIn.HostHook(StandIn.HostPhase.Reset)]
        static void HostReset() => registered.Clear();
    }
}
