// Stand-in for the Unity engine's Resources: FindObjectsOfTypeAll lists every live object of a type, inactive ones and assets included. No asset files exist to load.
namespace UnityEngine
{
    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);
    }
}
