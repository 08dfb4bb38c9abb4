/*
 * Forces a garbage collection, then logs allocated, reserved and graphics-driver memory in whole
 * megabytes (bytes divided by 1048576, truncated) and the number of active GameObjects.
 */
using UnityEngine;
using UnityEngine.Profiling;

public class VRSystemDiagnostic : MonoBehaviour
{
    public void PrintDiagnostic()
    {
        // Collecting first keeps garbage out of the allocated figure, at the cost of a possible
        // hitch.
        System.GC.Collect();
        long totalMemory = Profiler.GetTotalAllocatedMemoryLong() / 1048576;
        long reservedMemory = Profiler.GetTotalReservedMemoryLong() / 1048576;
        long gpuMemory = Profiler.GetAllocatedMemoryForGraphicsDriver() / 1048576;
        
        Debug.Log($"--- VR Diagnostic Report ---\n" +
                  $"Allocated RAM: {totalMemory} MB\n" +
                  $"Reserved RAM: {reservedMemory} MB\n" +
                  $"Graphics(VRAM): {gpuMemory} MB\n" +
                  $"Active Objects: {Object.FindObjectsOfType<GameObject>().Length}\n" +
                  $"---------------------------");
    }
}
