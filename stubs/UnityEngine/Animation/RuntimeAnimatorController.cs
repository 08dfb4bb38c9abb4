// Stand-in for the Unity engine's RuntimeAnimatorController: the host fills it with layers, parameters, states, clips and state behaviours.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        // A state as the host defines it.
        public class HostState
        {
            public string name;
            public int layer;
            public float length;
            public bool loop;
            public string tag;
            public AnimationClip clip;
            public float speed = 1f;
            public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
            public int shortNameHash, fullPathHash, tagHash;
        }

        internal readonly List<string> layerNames = new List<string> { "Base Layer" };
        internal readonly List<float> layerWeights = new List<float> { 1f };
        internal readonly List<AnimatorControllerParameter> hostParameters = new List<AnimatorControllerParameter>();
        internal readonly List<HostState> states = new List<HostState>();
        readonly List<AnimationClip> _clips = new List<AnimationClip>();

        // Host: adds a layer after the base layer; returns its index.
        public int AddLayer(string layerName, float defaultWeight = 0f)
        {
            layerNames.Add(layerName);
            layerWeights.Add(defaultWeight);
            return layerNames.Count - 1;
        }

        // Host: adds a parameter with its default (float, int or bool; ignored for a trigger).
        public AnimatorControllerParameter AddParameter(string paramName, AnimatorControllerParameterType type, object defaultValue = null)
        {
            var p = new AnimatorControllerParameter { name = paramName, type = type };
            if (defaultValue != null)
            {
                if (type == AnimatorControllerParameterType.Float) p.defaultFloat = System.Convert.ToSingle(defaultValue);
                else if (type == AnimatorControllerParameterType.Int) p.defaultInt = System.Convert.ToInt32(defaultValue);
                else if (type == AnimatorControllerParameterType.Bool) p.defaultBool = System.Convert.ToBoolean(defaultValue);
            }
            hostParameters.Add(p);
            return p;
        }

        // Host: adds a state to a layer. The first state of a layer is its default state.
        // A clip gives the state its events, and its length when length is not given.
        public HostState AddState(string stateName, int layer = 0, float length = 0f, bool loop = false, string tag = null, AnimationClip clip = null)
        {
            while (layerNames.Count <= layer) AddLayer("Layer " + layerNames.Count);
            var s = new HostState
            {
                name = stateName, layer = layer, loop = loop, tag = tag ?? "", clip = clip,
                length = length > 0f ? length : (clip != null && clip.length > 0f ? clip.length : 1f),
                shortNameHash = Animator.StringToHash(stateName),
                fullPathHash = Animator.StringToHash(layerNames[layer] + "." + stateName),
                tagHash = Animator.StringToHash(tag ?? ""),
            };
            states.Add(s);
            if (clip != null) AddClip(clip);
            return s;
        }

        // Host: registers a clip (its AnimationEvents fire while a state playing it runs).
        public void AddClip(AnimationClip clip)
        {
            if (clip != null && !_clips.Contains(clip)) _clips.Add(clip);
        }

        // Host: attaches a StateMachineBehaviour to a state.
        public void AddStateBehaviour(string stateName, StateMachineBehaviour behaviour, int layer = 0)
        {
            var s = FindState(Animator.StringToHash(stateName), layer);
            if (s == null) throw new System.ArgumentException("No state " + stateName + " on layer " + layer);
            s.behaviours.Add(behaviour);
        }

        internal HostState FindState(int hash, int layer)
        {
            foreach (var s in states)
                if ((layer < 0 || s.layer == layer) && (s.shortNameHash == hash || s.fullPathHash == hash)) return s;
            return null;
        }

        internal HostState DefaultState(int layer)
        {
            foreach (var s in states) if (s.layer == layer) return s;
            return null;
        }
    }
}
