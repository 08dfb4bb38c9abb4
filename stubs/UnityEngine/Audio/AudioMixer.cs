// Stand-in for the Unity engine's AudioMixer: stores the float parameters that the host exposed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _exposed = new Dictionary<string, float>();

        // Host: exposes a parameter name with its value (as the mixer asset does).
        public void HostExposeParameter(string name, float value = 0f) => _exposed[name] = value;

        public bool SetFloat(string name, float value)
        {
            if (name == null || !_exposed.ContainsKey(name)) return false;
            _exposed[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (name != null && _exposed.TryGetValue(name, out value)) return true;
            value = 0f;
            return false;
        }
    }
}
