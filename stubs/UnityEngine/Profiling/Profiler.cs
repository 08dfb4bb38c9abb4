// Stand-in for the Unity engine's Profiler memory queries: the managed heap for totals, and the pixel and vertex sizes of the live textures and meshes for the rest.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetRuntimeMemorySizeLong(Object o)
        {
            if (o is Texture t) return t.ByteSize;
            if (o is Mesh m) return (long)m.vertexCount * 24;
            return 0;
        }

        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().TotalCommittedBytes;

        public static long GetAllocatedMemoryForGraphicsDriver()
        {
            long sum = 0;
            foreach (var t in Resources.FindObjectsOfTypeAll<Texture>()) sum += t.ByteSize;
            return sum;
        }
    }
}
