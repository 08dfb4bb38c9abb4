// Stand-in for the Unity engine's Animator: parameters, layers and states come from the host-filled RuntimeAnimatorController;
// state time advances by speed x dt / length in the host's frame, between Update and LateUpdate, firing StateMachineBehaviours
// and AnimationEvents. No clip is sampled: each bone the host mapped is written back to its pose at mapping, every frame.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2,
    }

    public class Animator : Behaviour
    {
        class StateRun
        {
            public RuntimeAnimatorController.HostState def;
            public float time; // normalized
        }

        class LayerRun
        {
            public StateRun current, next;
            public float transTime, transDuration; // seconds
            public readonly List<StateRun> entered = new List<StateRun>();
        }

        class Param
        {
            public AnimatorControllerParameterType type;
            public float f;
            public int i;
            public bool b;
        }

        RuntimeAnimatorController _controller;
        readonly Dictionary<int, Param> _params = new Dictionary<int, Param>();
        readonly Dictionary<int, float> _layerWeights = new Dictionary<int, float>();
        readonly List<LayerRun> _layers = new List<LayerRun>();
        readonly Dictionary<HumanBodyBones, Transform> _bones = new Dictionary<HumanBodyBones, Transform>();
        readonly Dictionary<HumanBodyBones, (Vector3 position, Quaternion rotation)> _poses = new Dictionary<HumanBodyBones, (Vector3, Quaternion)>();

        public float speed { get; set; } = 1f;
        /// <summary>
        /// Stored only: nothing here moves the object, whereas Unity applies the clips' root motion
        /// to the transform when this is set.
        /// </summary>
        public bool applyRootMotion { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }
        /// <summary>
        /// Stored only: the stub advances states whether or not the object is visible, whereas
        /// Unity's culling modes can stop that for off-screen animators.
        /// </summary>
        public AnimatorCullingMode cullingMode { get; set; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => _controller;
            set { if (!ReferenceEquals(_controller, value)) { _controller = value; Rebind(); } }
        }

        // A stable hash of a name (FNV-1a over the characters).
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        // ---- host ----

        // Host: the Transform of a humanoid bone.
        public void HostSetBone(HumanBodyBones bone, Transform t)
        {
            _bones[bone] = t;
            _poses[bone] = (t.localPosition, t.localRotation);
        }

        /// <summary>
        /// True once the host maps any bone; Unity bases it on the avatar being humanoid.
        /// </summary>
        public bool isHuman => _bones.Count > 0;

        public Transform GetBoneTransform(HumanBodyBones humanBoneId) =>
            _bones.TryGetValue(humanBoneId, out var t) ? t : null;

        // ---- parameters ----

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                if (_controller != null)
                    foreach (var p in _controller.hostParameters)
                        list.Add(new AnimatorControllerParameter { name = p.name, type = p.type, defaultFloat = p.defaultFloat, defaultInt = p.defaultInt, defaultBool = p.defaultBool });
                return list.ToArray();
            }
        }

        Param Find(int hash, AnimatorControllerParameterType type, string label)
        {
            if (!_params.TryGetValue(hash, out var p) && _controller != null)
            {
                foreach (var d in _controller.hostParameters)
                {
                    if (d.nameHash != hash) continue;
                    p = new Param { type = d.type, f = d.defaultFloat, i = d.defaultInt, b = d.defaultBool };
                    _params[hash] = p;
                    break;
                }
            }
            bool boolLike = type == AnimatorControllerParameterType.Bool || type == AnimatorControllerParameterType.Trigger;
            bool pBoolLike = p != null && (p.type == AnimatorControllerParameterType.Bool || p.type == AnimatorControllerParameterType.Trigger);
            if (p == null || (p.type != type && !(boolLike && pBoolLike)))
            {
                Debug.LogWarning(p == null ? $"Parameter '{label}' does not exist." : $"Parameter type '{type}' does not match for '{label}'.");
                return null;
            }
            return p;
        }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value, name);
        public void SetFloat(int id, float value) => SetFloat(id, value, id.ToString());
        void SetFloat(int id, float value, string label) { var p = Find(id, AnimatorControllerParameterType.Float, label); if (p != null) p.f = value; }
        public float GetFloat(string name) => Find(StringToHash(name), AnimatorControllerParameterType.Float, name)?.f ?? 0f;
        public float GetFloat(int id) => Find(id, AnimatorControllerParameterType.Float, id.ToString())?.f ?? 0f;

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value, name);
        void SetInteger(int id, int value, string label) { var p = Find(id, AnimatorControllerParameterType.Int, label); if (p != null) p.i = value; }
        public int GetInteger(string name) => Find(StringToHash(name), AnimatorControllerParameterType.Int, name)?.i ?? 0;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value, name);
        void SetBool(int id, bool value, string label) { var p = Find(id, AnimatorControllerParameterType.Bool, label); if (p != null) p.b = value; }

        public bool GetBool(string name) => Find(StringToHash(name), AnimatorControllerParameterType.Bool, name)?.b ?? false;

        /// <summary>
        /// The flag is set like a bool and stays set: with no transitions here nothing consumes it,
        /// while in Unity the transition that fires on a trigger resets it.
        /// </summary>
        public void SetTrigger(string name) => SetBool(StringToHash(name), true, name);

        // ---- layers ----

        public int layerCount => _controller != null ? _controller.layerNames.Count : 0;

        public int GetLayerIndex(string layerName) => _controller != null ? _controller.layerNames.IndexOf(layerName) : -1;

        public float GetLayerWeight(int layerIndex)
        {
            if (_layerWeights.TryGetValue(layerIndex, out var w)) return w;
            return _controller != null && layerIndex >= 0 && layerIndex < _controller.layerWeights.Count ? _controller.layerWeights[layerIndex] : 0f;
        }

        public void SetLayerWeight(int layerIndex, float weight) => _layerWeights[layerIndex] = weight;

        LayerRun Layer(int index)
        {
            if (_controller == null || index < 0 || index >= layerCount) return null;
            while (_layers.Count <= index) _layers.Add(new LayerRun());
            var l = _layers[index];
            if (l.current == null)
            {
                var d = _controller.DefaultState(index);
                if (d != null) l.current = new StateRun { def = d };
            }
            return l;
        }

        // ---- states ----

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Play(StringToHash(stateName), layer, normalizedTime);

        /// <summary>
        /// The state changes at once, so GetCurrentAnimatorStateInfo called right after reports the
        /// new state; Unity applies Play at the animator's next update.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            GoTo(stateNameHash, layer, normalizedTime, 0f, false);

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) =>
            GoTo(stateHashName, layer, normalizedTimeOffset, normalizedTransitionDuration, true);

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            int stateHashName = StringToHash(stateName);
            var s = _controller?.FindState(stateHashName, layer);
            float offset = s != null ? fixedTimeOffset / s.length : 0f;
            GoTo(stateHashName, layer, offset, fixedTransitionDuration, false);
        }

        // duration is in seconds, or a fraction of the current state's length when normalizedDuration.
        void GoTo(int hash, int layer, float normalizedTime, float duration, bool normalizedDuration)
        {
            var def = _controller?.FindState(hash, layer);
            if (def == null)
            {
                Debug.LogWarning($"Animator.GotoState: State could not be found ({hash})");
                return;
            }
            var l = Layer(def.layer);
            float seconds = normalizedDuration && l.current != null ? duration * l.current.def.length : duration;
            StateRun run;
            if (float.IsNegativeInfinity(normalizedTime) && l.current != null && l.current.def == def && l.next == null)
                return; // already playing it: Unity keeps its time
            run = new StateRun { def = def, time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime };
            if (seconds > 0f && l.current != null)
            {
                l.next = run;
                l.transTime = 0f;
                l.transDuration = seconds;
            }
            else
            {
                l.current = run;
                l.next = null;
            }
        }

        public bool IsInTransition(int layerIndex) => Layer(layerIndex)?.next != null;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => Info(Layer(layerIndex)?.current);

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => Info(Layer(layerIndex)?.next);

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            var l = Layer(layerIndex);
            if (l?.next == null) return default;
            return new AnimatorTransitionInfo { _normalizedTime = l.transTime / l.transDuration };
        }

        AnimatorStateInfo Info(StateRun r)
        {
            if (r == null) return default;
            return new AnimatorStateInfo
            {
                _fullPathHash = r.def.fullPathHash, _shortNameHash = r.def.shortNameHash, _tagHash = r.def.tagHash,
                _normalizedTime = r.time, _loop = r.def.loop,
            };
        }

        // Resets parameters, layer weights and states to the controller's defaults.
        public void Rebind()
        {
            _params.Clear();
            _layerWeights.Clear();
            _layers.Clear();
        }

        // Disabling the animator resets it to the controller's defaults unless told to keep its state.
        void OnDisable() { if (!keepAnimatorStateOnDisable) Rebind(); }

        // Advances the animator by deltaTime seconds at once (as the engine's manual update).
        public void Update(float deltaTime) => Advance(deltaTime);

        // The animation pass: states move on, then each mapped bone is written back to the pose it had when mapped.
        protected internal override void HostAnimate(float dt)
        {
            Advance(dt);
            if (_controller == null) return;
            foreach (var b in _bones)
                if (b.Value != null) { b.Value.localPosition = _poses[b.Key].position; b.Value.localRotation = _poses[b.Key].rotation; }
        }

        void Advance(float dt)
        {
            if (_controller == null) return;
            float d = dt * speed;
            for (int i = 0; i < layerCount; i++)
            {
                var l = Layer(i);
                if (l.current == null) continue;
                Step(l.current, d);
                if (l.next != null)
                {
                    Step(l.next, d);
                    l.transTime += Mathf.Abs(d);
                    if (l.transTime >= l.transDuration) { l.current = l.next; l.next = null; }
                }
                // StateMachineBehaviours: exits, enters, then updates.
                for (int k = l.entered.Count - 1; k >= 0; k--)
                {
                    var r = l.entered[k];
                    if (r == l.current || r == l.next) continue;
                    l.entered.RemoveAt(k);
                    foreach (var b in r.def.behaviours) b.OnStateExit(this, Info(r), i);
                }
                foreach (var r in new[] { l.current, l.next })
                {
                    if (r == null || l.entered.Contains(r)) continue;
                    l.entered.Add(r);
                    foreach (var b in r.def.behaviours) b.OnStateEnter(this, Info(r), i);
                }
                foreach (var r in new[] { l.current, l.next })
                    if (r != null && l.entered.Contains(r))
                        foreach (var b in r.def.behaviours) b.OnStateUpdate(this, Info(r), i);
            }
        }

        // Moves a state's time on and fires the AnimationEvents of its clip whose time was passed.
        void Step(StateRun r, float d)
        {
            float len = r.def.length;
            float t0 = r.time * len;
            r.time += d * r.def.speed / len;
            float t1 = r.time * len;
            var clip = r.def.clip;
            if (clip == null || t1 <= t0) return;
            foreach (var e in clip.events)
            {
                if (r.def.loop)
                {
                    for (int k = Mathf.FloorToInt(t0 / len); k <= Mathf.FloorToInt(t1 / len); k++)
                    {
                        float x = k * len + e.time;
                        if (x >= t0 && x < t1) Fire(e);
                    }
                }
                else if (e.time >= t0 && e.time < t1) Fire(e);
            }
        }

        // An AnimationEvent calls its function by name on the animator's object, with the parameter its receiver takes.
        void Fire(AnimationEvent e)
        {
            object arg = null;
            foreach (var mb in GetComponents<MonoBehaviour>())
            {
                MethodInfo m = null;
                for (var t = mb.GetType(); t != null && m == null; t = t.BaseType)
                    foreach (var c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (c.Name == e.functionName && c.GetParameters().Length <= 1) { m = c; break; }
                if (m == null) continue;
                var ps = m.GetParameters();
                if (ps.Length == 1)
                {
                    var pt = ps[0].ParameterType;
                    if (pt == typeof(string)) arg = e.stringParameter;
                    else if (pt == typeof(float)) arg = e.floatParameter;
                    else if (pt == typeof(int)) arg = e.intParameter;
                    else if (pt == typeof(AnimationEvent)) arg = e;
                    else arg = e.objectReferenceParameter;
                }
                break;
            }
            // With DontRequireReceiver a missing method passes silently, whereas Unity logs an
            // error for an AnimationEvent that has no receiver.
            gameObject.SendMessage(e.functionName, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
