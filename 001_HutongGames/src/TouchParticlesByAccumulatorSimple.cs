/*
 * Plays or stops a shared list of particle systems depending on whether any tag on the accumulator
 * reports touching, with locked tags skipped by default and a paused accumulator counting as no
 * touch. Update throttles checks with evaluateInterval and calls EvaluateAndApply, which compares
 * the result with the cached _isPlayingNow and only starts or stops the set when they differ,
 * unless the call is forced. SetPlayingState updates the cache and raises the notification events,
 * and the public Force methods change the set directly and are reconciled with the real touch
 * state on the next evaluation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// MultiTagOverlapPointAccumulatorSimple の「接触中タグが1つでも存在すれば true」状態を参照し、
/// 登録したパーティクル群に対して Play／Stop を自動で実行するシンプル実装。
/// ※スクリプトの同一フレーム実行順はExecution Orderで45に設定予定
/// </summary>
[DefaultExecutionOrder(45)]
public class TouchParticlesByAccumulatorSimple : MonoBehaviour
{
    [Header("接触判定の参照元（必須）")]
    [SerializeField] private MultiTagOverlapPointAccumulatorSimple accumulator;

    [Header("接触中に再生するパーティクル群（全タグ共通）")]
    [SerializeField] private List<ParticleSystem> particlesToPlay = new List<ParticleSystem>();

    [Header("基本挙動")]
    [SerializeField, Tooltip("ロックされているタグは、接触していても無視する")]
    private bool ignoreLockedTags = true;
    [SerializeField, Tooltip("接触の有無を確認する間隔（秒）。0で毎フレーム")]
    private float evaluateInterval = 0.02f;

    [Header("初期化動作")]
    [SerializeField, Tooltip("Start時に全パーティクルを明示的に停止")]
    private bool stopAllParticlesOnStart = true;

    [SerializeField, Tooltip("Play前に Clear() を呼ぶ")]
    private bool clearOnPlay = true;
    [SerializeField, Tooltip("パーティクルのGameObjectが非アクティブなら有効化してからPlayする")]
    private bool forceActivateParticleObjects = true;
    [SerializeField, Tooltip("ParticleSystem.main.playOnAwakeを無視して常にPlay()する")]
    private bool ignorePlayOnAwakeAndAlwaysPlay = true;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    [Header("外部通知（任意）")]
    [SerializeField] private UnityEvent<bool> onAnyTouchingActiveChanged;
    [SerializeField] private UnityEvent onPlayed;
    [SerializeField] private UnityEvent onStopped;

    // 内部状態
    private bool _isPlayingNow = false;
    /// <summary>
    /// Measured with scaled Time.time, so a time scale of 0 freezes checks while evaluateInterval
    /// is above 0.
    /// </summary>
    private float _nextEvalTime = 0f;

    void Start()
    {
        if (stopAllParticlesOnStart)
        {
            StopSet(particlesToPlay, clear: true);
            if (enableDebugLog) Debug.Log("[TouchParticles] StopAllOnStart", this);
        }

        // A forced pass plays or stops the set to match the initial touch state; no events fire if
        // that state equals the default not-playing flag.
        EvaluateAndApply(forceApply: true);
    }

    void Update()
    {
        if (evaluateInterval > 0f)
        {
            float now = Time.time;
            // Frames before the deadline skip evaluation entirely; with an interval of 0 or below
            // every frame evaluates.
            if (now < _nextEvalTime) return;
            _nextEvalTime = now + evaluateInterval;
        }

        EvaluateAndApply(forceApply: false);
    }

    // === 公開API ===

    public void ForcePlay()
    {
        // If nothing is touching, the next evaluation sees a mismatch with _isPlayingNow and stops
        // the set again.
        PlaySet(particlesToPlay);
        SetPlayingState(true, byForce: true);
        if (enableDebugLog) Debug.Log("[TouchParticles] ForcePlay()", this);
    }

    public void ForceStop(bool clear = true)
    {
        StopSet(particlesToPlay, clear);
        SetPlayingState(false, byForce: true);
        if (enableDebugLog) Debug.Log("[TouchParticles] ForceStop()", this);
    }

    public void EvaluateNow()
    {
        // The set is replayed or restopped even if the state has not changed, but events fire only
        // on a real change.
        EvaluateAndApply(forceApply: true);
    }

    public void SetIgnoreLockedTags(bool ignore)
    {
        ignoreLockedTags = ignore;
        EvaluateAndApply(forceApply: true);
    }

    public void SetEvaluateInterval(float seconds)
    {
        evaluateInterval = (seconds < 0f) ? 0f : seconds;
        // A zero deadline makes the next Update evaluate immediately.
        _nextEvalTime = 0f;
    }

    public void SetParticles(List<ParticleSystem> list, bool evaluateAfter = true)
    {
        // The list is stored by reference, so later edits to it by the caller affect which systems
        // are driven.
        particlesToPlay = list;
        if (evaluateAfter) EvaluateAndApply(forceApply: true);
    }

    // === 内部処理 ===

    private void EvaluateAndApply(bool forceApply)
    {
        bool touching = IsAnyUnlockedTouching();

        // Forced passes redo Play or Stop; SetPlayingState still suppresses events when the cached
        // state is unchanged.
        if (forceApply || touching != _isPlayingNow)
        {
            if (touching)
            {
                PlaySet(particlesToPlay);
                SetPlayingState(true, byForce: false);
            }
            else
            {
                StopSet(particlesToPlay, clear: true);
                SetPlayingState(false, byForce: false);
            }
        }
    }

    private bool IsAnyUnlockedTouching()
    {
        if (accumulator == null || accumulator.tagConfigs == null) return false;
        // A paused accumulator counts as no touch, so the particles stop while it is paused.
        if (accumulator.IsPaused()) return false;

        var cfgs = accumulator.tagConfigs;
        for (int i = 0; i < cfgs.Length; i++)
        {
            var cfg = cfgs[i];
            if (cfg == null) continue;
            if (ignoreLockedTags && cfg.isLocked) continue;
            if (!cfg.isTouching) continue;

            if (enableDebugLog)
                Debug.Log($"[TouchParticles] touching tag='{cfg.targetTag}' (locked={(cfg.isLocked?"T":"F")})", this);

            return true;
        }
        return false;
    }

    private void SetPlayingState(bool playing, bool byForce)
    {
        // Force calls bypass this check, so they raise events even when the state is already the
        // same.
        if (_isPlayingNow == playing && !byForce) return;
        _isPlayingNow = playing;

        // The change notification fires before the specific played or stopped event.
        onAnyTouchingActiveChanged?.Invoke(_isPlayingNow);
        if (_isPlayingNow)
        {
            onPlayed?.Invoke();
            if (enableDebugLog) Debug.Log("[TouchParticles] -> PLAYING", this);
        }
        else
        {
            onStopped?.Invoke();
            if (enableDebugLog) Debug.Log("[TouchParticles] -> STOPPED", this);
        }
    }

    // === パーティクル制御 ===

    private void PlaySet(List<ParticleSystem> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; i++)
        {
            var ps = list[i];
            if (!ps) continue;

            // アクティブ化
            if (forceActivateParticleObjects && !ps.gameObject.activeSelf)
                ps.gameObject.SetActive(true);

            // Clear
            if (clearOnPlay)
                ps.Clear(withChildren: true);

            // playOnAwakeを無視して常に再生 / or 条件付き再生
            if (ignorePlayOnAwakeAndAlwaysPlay)
            {
                // Systems that are already playing are left running, so repeated forced plays do
                // not restart them, though clearOnPlay still wipes their particles.
                if (!ps.isPlaying)
                    ps.Play(withChildren: true);
            }
            else
            {
                // With the override off, only systems whose playOnAwake is set are started here.
                if (ps.main.playOnAwake && !ps.isPlaying)
                {
                    ps.Play(withChildren: true);
                }
            }
        }
    }

    private void StopSet(List<ParticleSystem> list, bool clear)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; i++)
        {
            var ps = list[i];
            if (!ps) continue;
            // StopEmitting lets live particles finish, unless the clear below removes them; the
            // automatic stop path always clears.
            if (ps.isPlaying) ps.Stop(withChildren: true, stopBehavior: ParticleSystemStopBehavior.StopEmitting);
            if (clear) ps.Clear(withChildren: true);
        }
    }
}
