// Stand-in for the uLipSync component: keeps the last audio samples it is given; no phonemes are analysed.
using UnityEngine;

namespace uLipSync
{
    public class uLipSync : MonoBehaviour
    {
        // Host's view of the last call to OnDataReceived.
        public float[] HostReceivedData { get; private set; }
        public int HostReceivedChannels { get; private set; }

        public void OnDataReceived(float[] input, int channels)
        {
            HostReceivedData = (float[])input.Clone();
            HostReceivedChannels = channels;
        }
    }
}
