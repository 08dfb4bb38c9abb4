/*
 * Drives a ParticleSystem through a list of timed steps, each switching emission on for its active
 * time and off for its inactive time and raising the step's start and end events at those
 * switches. StartSequence begins the run, activating this object first when needed, or defers the
 * start to OnEnable while a parent is still inactive. Update counts one phase timer down with
 * unscaled time and hands control to StartFirePhase and EndFirePhase, which reload it. The system
 * keeps playing throughout; only its emission module is toggled.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

/// <summary>
/// パーティクルシステムの発射と停止を制御するクラス。
/// 親要素が非アクティブの場合、手動でアクティブ化した上で再生を開始するロジックを実装。
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class ParticleSequencePlayer : MonoBehaviour
{
    [System.Serializable]
    public class FireStep
    {
        [Header("Step Events")]
        public UnityEvent onFireStart;
        public UnityEvent onFireEnd;

        [Tooltip("放出継続時間（秒）")]
        [Range(0.01f, 5.0f)]
        public float activeDuration = 0.5f;

        [Tooltip("放出停止後の待機時間（秒）")]
        [Range(0.01f, 5.0f)]
        public float inactiveDuration = 0.5f;
    }

    [Header("Sequence Settings")]
    [SerializeField] private List<FireStep> _steps = new List<FireStep>();
    [SerializeField, Tooltip("全ステップ終了後に最初から繰り返すか")]
    private bool _loopSequence = false;

    [Header("Final Events")]
    [SerializeField, Tooltip("シーケンスが全て（ループ時は1周）終了した時に発火")]
    private UnityEvent _onSequenceComplete;

    private ParticleSystem _particle;
    private bool _isRunning = false;
    private int _currentStepIndex = 0;
    /// <summary>
    /// Tells Update whether the running timer belongs to an emission phase or to the pause after
    /// it.
    /// </summary>
    private bool _isFiring = false;
    private float _phaseTimer = 0f;
    private bool _pendingStart = false;
    private float _diagTimer = 0f;

    private void Awake()
    {
        if (!TryGetComponent<ParticleSystem>(out _particle))
        {
            Debug.LogError($"[{name}] ParticleSystem missing!");
            enabled = false;
            return;
        }
        var emission = _particle.emission;
        // Emission starts off so that the Play calls made when a sequence begins emit nothing
        // until a fire phase enables it.
        emission.enabled = false;
    }

    private void OnEnable()
    {
        if (_pendingStart)
        {
            _pendingStart = false;
            BeginSequenceInternal();
        }
    }
    private void OnDisable() { if (_isRunning) StopSequenceInternal(); }

    public void StartSequence()
    {
        if (!gameObject.activeInHierarchy)
        {
            // When the parents are active, SetActive(true) runs OnEnable at once while
            // _pendingStart is still false, so the sequence starts only once, on the line below.
            if (!gameObject.activeSelf) gameObject.SetActive(true);
            if (!gameObject.activeInHierarchy) { _pendingStart = true; return; }
        }
        BeginSequenceInternal();
    }

    public void StopSequence()
    {
        _pendingStart = false;
        StopSequenceInternal();
    }

    private void BeginSequenceInternal()
    {
        _isRunning = true;
        _currentStepIndex = 0;
        _isFiring = false;
        _phaseTimer = 0f;
        if (!_particle.isPlaying) _particle.Play();
        StartFirePhase();
    }

    private void StopSequenceInternal()
    {
        _isRunning = false;
        _isFiring = false;
        _currentStepIndex = 0;
        _phaseTimer = 0f;
        if (_particle != null)
        {
            var emission = _particle.emission;
            emission.enabled = false;
            _particle.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    private void Update()
    {
        if (!_isRunning || _steps.Count == 0) return;

        // Overshoot is dropped because each phase change sets the timer to the new duration
        // instead of adding to it: two steps of 0.5 s on and 0.5 s off last about 2 s plus up to
        // one frame per phase.
        _phaseTimer -= Time.unscaledDeltaTime;
        if (_phaseTimer <= 0f)
        {
            if (_isFiring) EndFirePhase();
            else
            {
                _currentStepIndex++;
                if (_currentStepIndex >= _steps.Count)
                {
                    // With looping on, this event fires at the end of every lap.
                    _onSequenceComplete?.Invoke();
                    if (_loopSequence) { _currentStepIndex = 0; StartFirePhase(); }
                    else StopSequenceInternal();
                }
                else StartFirePhase();
            }
        }
    }

    private void StartFirePhase()
    {
        // With zero steps, Begin still calls this, leaving the system playing with emission off
        // while Update returns early.
        if (_currentStepIndex >= _steps.Count) return;
        var step = _steps[_currentStepIndex];
        if (!_particle.isPlaying) _particle.Play();
        var emission = _particle.emission;
        emission.enabled = true;
        _isFiring = true;
        _phaseTimer = step.activeDuration;
        step.onFireStart?.Invoke();
    }

    private void EndFirePhase()
    {
        if (_currentStepIndex >= _steps.Count) return;
        var step = _steps[_currentStepIndex];
        var emission = _particle.emission;
        emission.enabled = false;
        _isFiring = false;
        _phaseTimer = step.inactiveDuration;
        step.onFireEnd?.Invoke();
    }
}
