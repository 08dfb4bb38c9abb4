// Stand-in for the Unity engine's PlayableDirector (Timeline player): plays no tracks; its time advances in the host's frame
// and it stops (raising stopped) at the end of its asset's duration.
namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1,
    }

    // Stand-in for a playable asset (e.g. a Timeline): only its duration, which the host sets.
    public class PlayableAsset : ScriptableObject
    {
        double _duration;

        public virtual double duration => _duration;

        // Host: the asset's length in seconds.
        public void HostSetDuration(double seconds) => _duration = seconds;
    }

    public class PlayableDirector : Behaviour
    {
        double _time;

        public PlayableAsset playableAsset { get; set; }
        public PlayState state { get; private set; } = PlayState.Paused;
        public double duration => playableAsset != null ? playableAsset.duration : 0.0;
        public double time { get => _time; set => _time = value; }

        public event System.Action<PlayableDirector> stopped;

        public void Play()
        {
            if (playableAsset == null) return;
            state = PlayState.Playing;
        }

        public void Stop()
        {
            bool was = state == PlayState.Playing;
            state = PlayState.Paused;
            _time = 0.0;
            if (was) stopped?.Invoke(this);
        }

        // Evaluates the tracks at the current time: there are none to evaluate.
        public void Evaluate() { }

        protected internal override void HostAdvance(float dt)
        {
            if (state != PlayState.Playing) return;
            _time += dt;
            if (_time >= duration) Stop();
        }
    }
}
