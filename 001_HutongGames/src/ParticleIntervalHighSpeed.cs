/*
 * Makes a playing particle system emit in on/off pulses by toggling its emission module from a
 * coroutine. The system itself keeps running, so emitted particles live out their lifetime.
 * StartInterval and StopInterval manage the single routine, and enabling or disabling the
 * component starts and stops it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleIntervalHighSpeed : MonoBehaviour
{
    [HeaderAttribute("Interval Settings")]
    [SerializeField][RangeAttribute(0.05f, 2.0f)][TooltipAttribute("放出継続時間（秒）")] private float _activeDuration = 0.2f;
    [SerializeField][RangeAttribute(0.05f, 2.0f)][TooltipAttribute("休止時間（秒）")] private float _inactiveDuration = 0.2f;
    [SerializeField][TooltipAttribute("開始時に自動実行")] private bool _playOnAwake = true;

    private ParticleSystem _particle;
    private ParticleSystem.EmissionModule _emission;
    /// <summary>
    /// Built once in Awake from the durations, so inspector changes made after Awake do not alter
    /// the timing.
    /// </summary>
    private WaitForSeconds _waitActive;
    private WaitForSeconds _waitInactive;
    private Coroutine _fireRoutine;

    private void Awake()
    {
        if (!TryGetComponent(out _particle))
        {
            Debug.LogError($"[{name}] ParticleSystem missing!");
            enabled = false;
            return;
        }

        _emission = _particle.emission;
        _waitActive = new WaitForSeconds(_activeDuration);
        _waitInactive = new WaitForSeconds(_inactiveDuration);
    }

    private void OnEnable()
    {
        // Checked on every enable, not only the first, so re-enabling restarts the pulses.
        if (_playOnAwake) StartInterval();
    }

    private void OnDisable()
    {
        StopInterval();
    }

    public void StartInterval()
    {
        // The stored handle stops a second routine from running in parallel.
        if (_fireRoutine != null) return;

        _emission.enabled = false; // 念のため初期状態をOFF
        if (!_particle.isPlaying) _particle.Play();

        _fireRoutine = StartCoroutine(FireRoutine());
    }

    public void StopInterval()
    {
        if (_fireRoutine != null)
        {
            StopCoroutine(_fireRoutine);
            _fireRoutine = null;
        }
        _emission.enabled = false;
    }

    private IEnumerator FireRoutine()
    {
        while (true)
        {
            // 放出を開始
            _emission.enabled = true;
            // With both durations at 0.2 s, one pulse period is 0.4 s: 0.2 s emitting and 0.2 s
            // idle.
            yield return _waitActive;
            
            // 放出を停止（既に放出された粒子は寿命まで残る）
            _emission.enabled = false;
            yield return _waitInactive;
        }
    }
}
