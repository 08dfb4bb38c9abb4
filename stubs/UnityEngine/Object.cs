// Stand-in for the Unity engine's Object: names, ids, Unity's null rule, Destroy, Instantiate and the Find queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public partial class Object
    {
        static int nextId;
        static readonly List<Object> live = new List<Object>();
        static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();

        readonly int instanceId;
        string objectName = "";
        internal bool destroyed;
        public HideFlags hideFlags;

        public Object()
        {
            instanceId = --nextId;
            live.Add(this);
        }

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public int GetInstanceID() => instanceId;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && IsNull(this));
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        internal static IEnumerable<Object> HostLiveObjects => live.Where(o => !o.destroyed).ToList();

        // ---- destruction ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            pendingDestroy.Add((obj, Time.time + Mathf.Max(0f, t)));
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored and any object is destroyed at once, whereas Unity
        /// refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
            live.Remove(this);
        }

        internal static void HostProcessDestroys(bool endOfFrame)
        {
            if (pendingDestroy.Count == 0) return;
            var due = pendingDestroy.Where(p => p.time <= Time.time + 1e-6f).ToList();
            foreach (var p in due) pendingDestroy.Remove(p);
            foreach (var p in due) if (!IsNull(p.obj)) p.obj.DestroyNow();
        }

        internal static void HostClearAll()
        {
            foreach (var o in live.ToList()) o.destroyed = true;
            live.Clear();
            pendingDestroy.Clear();
        }

        // ---- scene persistence ----
        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.HostIsDontDestroyOnLoad = true;
        }

        // ---- find ----
        static bool IsFindable(Object o, bool includeInactive)
        {
            if (o.destroyed) return false;
            if (includeInactive) return true;
            if (o is Component c) return c.gameObject != null && c.gameObject.activeInHierarchy;
            if (o is GameObject g) return g.activeInHierarchy;
            return true;
        }
        static IEnumerable<Object> Found(Type type, bool includeInactive) =>
            live.ToList().Where(o => type.IsInstanceOfType(o) && IsFindable(o, includeInactive));

        public static T FindObjectOfType<T>() where T : Object => (T)Found(typeof(T), false).FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)Found(typeof(T), includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Found(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Found(typeof(T), includeInactive).Cast<T>().ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
        /// <summary>
        /// sortMode is ignored, so results keep the order in which the objects were created, while
        /// Unity sorts them by instance ID when asked for FindObjectsSortMode.InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>();
        /// <summary>
        /// As above, the sort mode has no effect here.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(inactive == FindObjectsInactive.Include);
    }
}
