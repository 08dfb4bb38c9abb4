// Stand-in for the Unity engine's AudioClip: made by Create; its length follows samples and frequency.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        int _samples, _frequency;

        public float length => _frequency > 0 ? (float)_samples / _frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _samples = lengthSamples, _frequency = frequency };
        }
    }
}
