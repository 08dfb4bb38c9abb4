// Stand-in for the Unity engine's scene membership of GameObjects: an object kept by DontDestroyOnLoad is in the "DontDestroyOnLoad" scene, every other one in the active scene.
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject
    {
        public Scene scene => SceneObjects.SceneOf(this);
    }

    internal static class SceneObjects
    {
        internal static IEnumerable<GameObject> AllRoots()
        {
            var roots = new List<GameObject>();
            foreach (var go in Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (go.transform.parent == null) roots.Add(go);
            return roots;
        }

        internal static bool IsKept(GameObject go) => go.transform.root.gameObject.HostIsDontDestroyOnLoad;

        internal static Scene SceneOf(GameObject go) => IsKept(go) ? SceneManager.DontDestroyOnLoadScene : SceneManager.GetActiveScene();
    }
}
