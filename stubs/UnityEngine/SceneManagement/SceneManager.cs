// Stand-in for the Unity engine's SceneManager, Scene and LoadSceneMode: the host registers scenes (name, build index, optional builder); a load happens at the start of the next frame and replaces every object not kept by DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly int handle;
        internal readonly string sceneName;
        internal readonly int index;

        internal Scene(int handle, string name, int buildIndex) { this.handle = handle; sceneName = name; index = buildIndex; }

        public string name => sceneName ?? "";
        public int buildIndex => handle == 0 ? -1 : index;

        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        sealed class Entry { public string name; public int buildIndex; public Action builder; }

        static readonly List<Entry> registered = new List<Entry>();
        static readonly List<Scene> loaded = new List<Scene>();
        static readonly List<(Entry entry, LoadSceneMode mode, AsyncOperation op)> pending = new List<(Entry, LoadSceneMode, AsyncOperation)>();
        static Scene active;
        static int nextHandle = 1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// Until HostSetActiveScene runs, the active scene here is an unnamed one with build index
        /// -1, whereas a Unity player starts in the first scene of its build settings.
        /// </summary>
        static SceneManager() { HostReset(); }

        // The scene DontDestroyOnLoad objects belong to.
        internal static readonly Scene DontDestroyOnLoadScene = new Scene(-1, "DontDestroyOnLoad", -1);

        public static int sceneCountInBuildSettings { get { int n = 0; foreach (var e in registered) if (e.buildIndex >= 0) n++; return n; } }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(Find(sceneName, -1), mode, null, sceneName);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Queue(Find(null, sceneBuildIndex), mode, null, "#" + sceneBuildIndex);

        /// <summary>
        /// Only the build-index overloads of LoadSceneAsync exist here; Unity also offers overloads
        /// that take a scene name.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => QueueAsync(Find(null, sceneBuildIndex), mode, "#" + sceneBuildIndex);

        // Host: registers a scene; builder (optional) creates the scene's objects when it loads.
        public static void HostRegisterScene(string name, int buildIndex, Action builder = null)
        {
            registered.RemoveAll(e => e.name == name);
            registered.Add(new Entry { name = name, buildIndex = buildIndex, builder = builder });
        }

        // Host: marks a registered scene as the open one (the objects already made belong to it), without loading.
        public static void HostSetActiveScene(string name)
        {
            var e = Find(name, -1) ?? throw new ArgumentException("scene not registered: " + name);
            active = new Scene(nextHandle++, e.name, e.buildIndex);
            loaded.Clear();
            loaded.Add(active);
        }

        /// <summary>
        /// A name matches only when it equals a registered name exactly; Unity's LoadScene also
        /// accepts a scene path.
        /// </summary>
        static Entry Find(string name, int buildIndex)
        {
            foreach (var e in registered)
                if (name != null ? e.name == name : e.buildIndex == buildIndex && buildIndex >= 0) return e;
            return null;
        }

        static bool Queue(Entry e, LoadSceneMode mode, AsyncOperation op, string asked)
        {
            if (e == null)
            {
                Debug.LogError($"Scene '{asked}' couldn't be loaded because it has not been added to the build settings.");
                return false;
            }
            pending.Add((e, mode, op));
            return true;
        }

        static AsyncOperation QueueAsync(Entry e, LoadSceneMode mode, string asked)
        {
            var op = new AsyncOperation();
            return Queue(e, mode, op, asked) ? op : null;
        }

        // Start of each frame: loads queued last frame (async ones once allowed).
        [StandIn.HostHook(StandIn.HostPhase.EarlyFrame)]
        static void HostEarlyFrame()
        {
            var work = pending.ToArray();
            pending.Clear();
            foreach (var (e, mode, op) in work)
            {
                if (op != null && !op.allowSceneActivation) { op.progress = 0.9f; pending.Add((e, mode, op)); continue; }
                Load(e, mode);
                op?.Complete();
            }
        }

        static void Load(Entry e, LoadSceneMode mode)
        {
            var scene = new Scene(nextHandle++, e.name, e.buildIndex);
            if (mode == LoadSceneMode.Single)
            {
                // No sceneUnloaded or activeSceneChanged event is raised when a Single load
                // replaces the scene, unlike Unity.
                foreach (var go in SceneObjects.AllRoots())
                    if (!SceneObjects.IsKept(go)) Object.DestroyImmediate(go);
                loaded.Clear();
                active = scene;
            }
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single) Time.levelLoadTime = Time.time;
            e.builder?.Invoke();
            sceneLoaded?.Invoke(scene, mode);
        }

        [StandIn.HostHook(StandIn.HostPhase.Reset)]
        static void HostReset()
        {
            registered.Clear();
            loaded.Clear();
            pending.Clear();
            sceneLoaded = null;
            nextHandle = 1;
            active = new Scene(nextHandle++, "", -1);
            loaded.Add(active);
        }
    }
}
