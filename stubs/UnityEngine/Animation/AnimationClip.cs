// Stand-in for the Unity engine's Motion, AnimationClip and AnimationEvent: a clip has a length (set by the host) and events.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Motion : Object
    {
    }

    public class AnimationClip : Motion
    {
        float _length;
        readonly List<AnimationEvent> _events = new List<AnimationEvent>();

        public float length => _length;

        public AnimationEvent[] events
        {
            get => _events.ToArray();
            set { _events.Clear(); if (value != null) _events.AddRange(value); }
        }

        // Host: the clip's length in seconds (Unity computes it from the curves).
        public void HostSetLength(float seconds) => _length = seconds;
    }

    public class AnimationEvent
    {
        public string functionName = "";
        public float time;
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }
}
