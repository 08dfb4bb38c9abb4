// Stand-in for the Unity engine's ParticleSystem: draws nothing; Play/Stop/Clear/Emit drive isPlaying and
// particleCount, particles live for main.startLifetime seconds and emission adds rateOverTime a second, in the host's frame.
// The module structs write through to their system. As in the engine, it always comes with its ParticleSystemRenderer.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        // main module values
        bool _loop = true, _playOnAwake = true;
        /// <summary>
        /// Duration stays at 5 seconds, Unity's default, because MainModule here offers no way to
        /// change it.
        /// </summary>
        float _duration = 5f;
        /// <summary>
        /// The particle cap is fixed at 1000, Unity's default, while Unity lets main.maxParticles
        /// change it.
        /// </summary>
        const int MaxParticles = 1000;
        MinMaxCurve _startLifetime = 5f;
        // emission module values
        bool _emissionEnabled = true;
        MinMaxCurve _rateOverTime = 10f;
        // colour over lifetime
        bool _colorEnabled;
        MinMaxGradient _color;

        bool _playing, _paused, _emitting, _activating;
        float _time, _emitCarry;
        readonly List<float> _ages = new List<float>();
        readonly List<float> _lifetimes = new List<float>();

        public bool isPlaying => _playing && !_paused;
        public int particleCount => _ages.Count;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        IEnumerable<ParticleSystem> Targets(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (var ps in Targets(withChildren))
            {
                if (ps._paused) { ps._paused = false; continue; }
                if (ps._playing) continue;
                ps._playing = true;
                ps._emitting = true;
                ps._time = 0f;
                ps._emitCarry = 0f;
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Targets(withChildren))
            {
                ps._playing = false;
                ps._paused = false;
                ps._emitting = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.ClearOwn();
            }
        }

        public void Clear() => Clear(true);

        public void Clear(bool withChildren)
        {
            foreach (var ps in Targets(withChildren)) ps.ClearOwn();
        }

        void ClearOwn()
        {
            _ages.Clear();
            _lifetimes.Clear();
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count && _ages.Count < MaxParticles; i++)
            {
                _ages.Add(0f);
                _lifetimes.Add(_startLifetime.Evaluate());
            }
        }

        // playOnAwake: the system plays from its activation, once its object's Awakes have run.
        void OnEnable() => _activating = true;

        internal override void HostActivated()
        {
            if (_activating && _playOnAwake && enabledState) Play(false);
            _activating = false;
        }

        // Deactivating stops and clears the system; playOnAwake applies again on the next activation.
        void OnDisable()
        {
            _playing = _paused = _emitting = false;
            ClearOwn();
        }

        protected internal override void HostAdvance(float dt)
        {
            if (_paused) return;
            for (int i = _ages.Count - 1; i >= 0; i--)
            {
                _ages[i] += dt;
                if (_ages[i] >= _lifetimes[i]) { _ages.RemoveAt(i); _lifetimes.RemoveAt(i); }
            }
            if (!_playing) return;
            if (_emitting)
            {
                float emitDt = _loop ? dt : Mathf.Min(dt, Mathf.Max(0f, _duration - _time));
                if (_emissionEnabled)
                {
                    _emitCarry += _rateOverTime.Evaluate() * emitDt;
                    int n = Mathf.FloorToInt(_emitCarry);
                    _emitCarry -= n;
                    Emit(n);
                }
            }
            _time += dt;
            if (_time >= _duration)
            {
                if (_loop) _time %= _duration;
                else
                {
                    _time = _duration;
                    _emitting = false;
                    if (_ages.Count == 0) _playing = false;
                }
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }

            public bool loop { get => _ps._loop; set => _ps._loop = value; }
            public bool playOnAwake { get => _ps._playOnAwake; set => _ps._playOnAwake = value; }
            public MinMaxCurve startLifetime { get => _ps._startLifetime; set => _ps._startLifetime = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }

            public bool enabled { get => _ps._emissionEnabled; set => _ps._emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => _ps._rateOverTime; set => _ps._rateOverTime = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem _ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { _ps = ps; }

            public bool enabled { get => _ps._colorEnabled; set => _ps._colorEnabled = value; }
            public MinMaxGradient color { get => _ps._color; set => _ps._color = value; }
        }

        // A constant value (the only mode the project sets).
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant) { this.constant = constant; }

            public float Evaluate() => constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Gradient gradient;

            public MinMaxGradient(Gradient gradient) { this.gradient = gradient; }
        }
    }
}
