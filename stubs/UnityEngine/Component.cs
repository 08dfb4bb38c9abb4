// Stand-in for the Unity engine's Component, Behaviour, MonoBehaviour and ScriptableObject: lifecycle messages, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject gameObjectRef;
        internal bool awoken, enabledState, started;
        internal readonly int creationOrder = ++creationCounter;
        static int creationCounter;

        public GameObject gameObject { get => gameObjectRef; internal set => gameObjectRef = value; }
        public Transform transform => gameObjectRef?.transform;
        public override string name { get => gameObjectRef != null ? gameObjectRef.name : base.name; set { if (gameObjectRef != null) gameObjectRef.name = value; else base.name = value; } }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        // Called once a frame after LateUpdate for a component on an active object (enabled, for a Behaviour).
        protected internal virtual void HostAdvance(float dt) { }

        // Called once a frame between Update and LateUpdate (the engine's animation pass), as HostAdvance is.
        protected internal virtual void HostAnimate(float dt) { }

        internal virtual bool HostWantsEnabled => true;

        // Called on each component of an object once its activation pass (Awake, OnEnable) is done.
        internal virtual void HostActivated() { }

        // Brings the component to the state its object's activation asks for: Awake once, then OnEnable/OnDisable.
        internal void HostSync()
        {
            if (destroyed || gameObjectRef == null) return;
            bool goActive = gameObjectRef.activeInHierarchy;
            if (goActive && !awoken)
            {
                awoken = true;
                Messages.Call(this, "Awake");
                if (destroyed) return;
            }
            bool want = goActive && awoken && HostWantsEnabled;
            if (want != enabledState)
            {
                enabledState = want;
                Messages.Call(this, want ? "OnEnable" : "OnDisable");
            }
            if (!goActive && this is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        internal void HostDestroyComponent(bool wasActive)
        {
            if (destroyed) return;
            if (enabledState) { enabledState = false; Messages.Call(this, "OnDisable"); }
            if (this is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
            if (awoken) Messages.Call(this, "OnDestroy");
            if (!(this is Transform)) gameObjectRef?.components.Remove(this);
            base.DestroyNow();
        }

        internal override void DestroyNow()
        {
            if (this is Transform) { Debug.LogError("Destroying the Transform is not allowed; destroy the GameObject instead."); return; }
            HostDestroyComponent(gameObjectRef != null && gameObjectRef.activeInHierarchy);
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);

        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, options);
    }

    public partial class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set { if (enabledValue == value) return; enabledValue = value; HostSync(); }
        }
        public bool isActiveAndEnabled => !destroyed && enabledState;
        internal override bool HostWantsEnabled => enabledValue;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Advance();
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToList()) c.Stop(); }

        public void Invoke(string methodName, float time) => InvokeSchedule.Add(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => InvokeSchedule.Add(this, methodName, time, repeatRate);
        public void CancelInvoke() => InvokeSchedule.Cancel(this, null);
        public void CancelInvoke(string methodName) => InvokeSchedule.Cancel(this, methodName);
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.FillDefaults(so);
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
            return so;
        }
    }

    // Finds and calls message methods by name on a class and its bases, whatever their access.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

        internal static MethodInfo[] Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && !m.IsGenericMethodDefinition && !m.IsAbstract && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition())));
            return cache[(type, name)] = list.ToArray();
        }

        // A lifecycle message (with the engine's arguments, if any); returns whether the target has it.
        internal static bool Call(object target, string name, params object[] args)
        {
            var m = Find(target.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == args.Length);
            if (m == null) return false;
            Run(target, m, args);
            return true;
        }

        // A message with one optional argument, as SendMessage delivers it.
        internal static bool Send(object target, string name, object arg)
        {
            var methods = Find(target.GetType(), name);
            var m = methods.FirstOrDefault(x => x.GetParameters().Length == 1 && (arg == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
                    ?? methods.FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m == null) return false;
            Run(target, m, m.GetParameters().Length == 0 ? Array.Empty<object>() : new[] { arg });
            return true;
        }

        internal static object Invoke(object target, string name, params object[] args)
        {
            var m = Find(target.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == args.Length);
            if (m == null) { Debug.LogError($"Trying to Invoke method: {target.GetType().Name}.{name} couldn't be called."); return null; }
            return Run(target, m, args, false);
        }

        static object Run(object target, MethodInfo m, object[] args, bool startCoroutine = true)
        {
            try
            {
                var result = m.Invoke(target, args);
                if (startCoroutine && result is IEnumerator e && target is MonoBehaviour mb && mb.gameObject != null && mb.gameObject.activeInHierarchy)
                    mb.StartCoroutine(e);
                return result;
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
                return null;
            }
        }
    }

    // The pending Invoke and InvokeRepeating calls of all behaviours.
    internal static class InvokeSchedule
    {
        class Entry { public MonoBehaviour target; public string method; public float due; public float repeat; }
        static readonly List<Entry> entries = new List<Entry>();

        internal static void Add(MonoBehaviour target, string method, float time, float repeat) =>
            entries.Add(new Entry { target = target, method = method, due = Time.time + Mathf.Max(0f, time), repeat = repeat });
        internal static void Cancel(MonoBehaviour target, string method) => entries.RemoveAll(e => e.target == (object)target && (method == null || e.method == method));
        internal static void Clear() => entries.Clear();

        internal static void RunDue()
        {
            foreach (var e in entries.Where(e => e.due <= Time.time + 1e-6f).OrderBy(e => e.due).ToList())
            {
                if (!entries.Contains(e)) continue;
                if (Object.IsNull(e.target)) { entries.Remove(e); continue; }
                if (!e.target.gameObject.activeInHierarchy) continue;
                if (e.repeat > 0f) e.due += e.repeat; else entries.Remove(e);
                Messages.Invoke(e.target, e.method);
            }
        }
    }
}
