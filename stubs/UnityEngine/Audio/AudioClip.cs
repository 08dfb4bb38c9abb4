// Stand-in for the Unity engine's AudioClip: sample data made by Create/SetData; its length follows samples and frequency.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] _data = new float[0];
        int _samples, _channels = 1, _frequency;

        public float length => _frequency > 0 ? (float)_samples / _frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            var c = new AudioClip { name = name, _samples = lengthSamples, _channels = channels, _frequency = frequency };
            c._data = new float[lengthSamples * channels];
            return c;
        }
    }
}
