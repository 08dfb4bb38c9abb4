// Stand-in for the Unity engine's AudioClip: made by Create; holds the samples SetData gives it, and its length
// follows samples and frequency.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        int _samples, _frequency, _channels;
        float[] _data;

        public float length => _frequency > 0 ? (float)_samples / _frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _samples = lengthSamples, _frequency = frequency, _channels = channels, _data = new float[lengthSamples * channels] };
        }

        // Interleaved samples, written from the given sample frame on.
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * _channels, n = System.Math.Min(data.Length, _data.Length - start);
            if (n <= 0) return false;
            System.Array.Copy(data, 0, _data, start, n);
            return true;
        }

        // The host's read: the interleaved samples of the frames [from, to), wrapping at the clip's end.
        internal float[] HostRead(int from, int to, out int channels)
        {
            channels = _channels;
            var span = new float[(to - from) * _channels];
            for (int f = from; f < to; f++)
                System.Array.Copy(_data, f % _samples * _channels, span, (f - from) * _channels, _channels);
            return span;
        }

        internal int HostFrameAt(float seconds) => Mathf.FloorToInt(seconds * _frequency);
        internal int HostFrames => _samples;
    }
}
