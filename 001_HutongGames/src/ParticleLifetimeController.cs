/*
 * Plays a particle system in a repeating rhythm: each cycle emits a burst, plays for the active
 * duration, stops emitting, and then waits for the inactive duration. Lifetime and looping
 * settings are applied on every enable, and the cached waits are built in Awake. While the game
 * runs, OnValidate rebuilds both so inspector edits take effect. Enabling the component starts the
 * loop and disabling stops it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleLifetimeController : MonoBehaviour
{
    [HeaderAttribute("Loop Interval (0.05s - 1.0s)")]
    [SerializeField][RangeAttribute(0.05f, 1.0f)][TooltipAttribute("再生時間：0.05秒以下はVRでは視認困難なため制限")] private float _activeDuration = 0.2f;
    [SerializeField][RangeAttribute(0.05f, 1.0f)][TooltipAttribute("停止時間：10倍の範囲まで調整可能")] private float _inactiveDuration = 0.2f;

    [HeaderAttribute("Particle Settings")]
    [SerializeField][RangeAttribute(0.05f, 2.0f)][TooltipAttribute("粒子の寿命：再生時間より長くすると残像が残ります")] private float _startLifetime = 0.5f;
    [SerializeField][RangeAttribute(1, 100)][TooltipAttribute("一回のリズムで発射する数")] private short _burstCount = 10;

    private ParticleSystem _particleSystem;
    private Coroutine _loopCoroutine;
    
    // 最適化：WaitForSecondsを再利用してGCを防ぐ
    private WaitForSeconds _waitActive;
    private WaitForSeconds _waitInactive;

    private void Awake()
    {
        if (!TryGetComponent(out _particleSystem))
        {
            Debug.LogError($"[{name}] ParticleSystem not found.");
            enabled = false;
            return;
        }
        UpdateCachedWaits();
    }

    private void OnEnable()
    {
        ApplySettings();
        StartLoop();
    }

    private void OnDisable()
    {
        StopLoop();
    }

    private void OnValidate()
    {
        // エディタ上での値変更時にリアルタイム反映
        if (Application.isPlaying && _particleSystem != null)
        {
            UpdateCachedWaits();
            ApplySettings();
        }
    }

    private void UpdateCachedWaits()
    {
        _waitActive = new WaitForSeconds(_activeDuration);
        _waitInactive = new WaitForSeconds(_inactiveDuration);
    }

    /// <summary>
    /// 粒子の寿命を設定し、ループを強制的に無効化
    /// </summary>
    public void ApplySettings()
    {
        var main = _particleSystem.main;
        // A lifetime longer than _activeDuration keeps particles visible into the pause. With a
        // 0.5 s lifetime and 0.2 s active, burst particles linger 0.3 s after emission stops.
        main.startLifetime = _startLifetime;
        main.loop = false; // 仕様遵守：手動制御
    }

    /// <summary>
    /// リズミカルなループ（飲み込み間隔）を開始
    /// </summary>
    public void StartLoop()
    {
        // Stopping first means repeated calls restart the rhythm instead of running two loops.
        StopLoop();
        _loopCoroutine = StartCoroutine(RhythmicLoopRoutine());
    }

    /// <summary>
    /// ループ停止
    /// </summary>
    public void StopLoop()
    {
        if (_loopCoroutine != null)
        {
            StopCoroutine(_loopCoroutine);
            _loopCoroutine = null;
        }
        // StopEmitting lets existing particles finish their lifetime instead of clearing them.
        _particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
    }

    private IEnumerator RhythmicLoopRoutine()
    {
        while (true)
        {
            // 粒子を放出して再生
            _particleSystem.Emit(_burstCount);
            // Emit spawns the burst immediately; Play then lets the emission module add any
            // rate-based particles during the active interval.
            _particleSystem.Play();

            // 飲み込み発生区間
            yield return _waitActive;

            // 飲み込み待機区間
            _particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            // The waits are read from the fields on each pass, so waits rebuilt by OnValidate
            // apply from the next interval.
            yield return _waitInactive;
        }
    }
}
