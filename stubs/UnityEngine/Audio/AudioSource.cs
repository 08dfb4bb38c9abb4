// Stand-in for the Unity engine's AudioSource: plays nothing; its time advances by pitch x dt in the host's frame
// and it stops at the clip's end unless looping. One-shots count as playing until their clip's length has passed.
// While it plays, each frame it hands the clip's samples for that span to OnAudioFilterRead on its object's components.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        float _volume = 1f, _time, _spatialBlend;
        bool _playing, _paused;
        readonly List<float> _oneShots = new List<float>(); // seconds left

        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float spatialBlend { get => _spatialBlend; set => _spatialBlend = Mathf.Clamp01(value); }

        public float time
        {
            get => _time;
            set => _time = clip != null ? Mathf.Clamp(value, 0f, clip.length) : 0f;
        }

        public bool isPlaying => !_paused && (_playing || _oneShots.Count > 0);

        public void Play()
        {
            if (clip == null) return;
            if (_paused) { _paused = false; if (_playing) return; }
            if (_playing) _time = 0f;
            _playing = true;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogError("PlayOneShot was called with a null AudioClip.");
                return;
            }
            _oneShots.Add(clip.length);
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _time = 0f;
            _oneShots.Clear();
        }

        // playOnAwake plays when the source is enabled; disabling it stops it.
        void OnEnable() { if (playOnAwake) Play(); }

        void OnDisable() => Stop();

        public void Pause() => _paused = true;

        public void UnPause() => _paused = false;

        protected internal override void HostAdvance(float dt)
        {
            if (_paused) return;
            float step = pitch * dt;
            for (int i = _oneShots.Count - 1; i >= 0; i--)
                if ((_oneShots[i] -= Mathf.Abs(step)) <= 0f) _oneShots.RemoveAt(i);
            if (!_playing) return;
            float len = clip != null ? clip.length : 0f;
            FilterRead(_time, _time + step);
            _time += step;
            if (_time >= len)
            {
                if (loop && len > 0f) _time %= len;
                else { _playing = false; _time = 0f; }
            }
        }

        void FilterRead(float from, float to)
        {
            if (clip == null || clip.HostFrames == 0) return;
            int start = clip.HostFrameAt(from), end = clip.HostFrameAt(to);
            if (!loop) end = Mathf.Min(end, clip.HostFrames);
            if (end <= start) return;
            var data = clip.HostRead(start, end, out int channels);
            foreach (var c in gameObject.GetComponents<MonoBehaviour>())
                if (c.enabledState) Messages.Call(c, "OnAudioFilterRead", data, channels);
        }
    }
}
