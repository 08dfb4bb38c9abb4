/*
 * Every frame, reads the listed Animator float parameters and plays all particle systems when any
 * one of them crosses the threshold in the configured direction. Per-parameter last values and
 * trigger flags live in dictionaries. A flag is set when a parameter fires and cleared once the
 * value moves back past the threshold, so a single crossing fires only once. Firing enables
 * emission, plays each system and starts a per-system timer, and Update turns emission off again
 * after autoStopTime. PlayAllParticles and StopEmissionAll are public and can also be called
 * directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Animatorの複数floatパラメータの閾値通過でパーティクル発射するスクリプト
/// - floatパラメータ自動検索（Inspector設定ミス防止）
/// - UnityEvent追加（発火時にイベント実行）
/// </summary>
[DisallowMultipleComponent]
public class ParticleThresholdEmitter : MonoBehaviour
{
    [Header("🎛 監視するAnimator (必須・Inspectorで指定)")]
    public Animator animator;

    [Header("🎚 監視floatパラメーター名リスト（複数可）")]
    public List<string> parameterNames = new List<string> { "BlendValue1", "BlendValue2" };

    [Header("📏 しきい値")]
    public float threshold = 0.5f;

    [Header("発火タイミング")]
    public TriggerMode triggerMode = TriggerMode.UnderToOver;

    [Header("🎇 発射するパーティクル（複数可）")]
    public ParticleSystem[] particleSystems;

    [Header("自動でEmissionを停止する秒数（0なら停止しない）")]
    public float autoStopTime = 2f;

    [Header("デバッグログを有効にする")]
    public bool enableDebugLog = false;

    [Header("パーティクル再生時に発火するUnityEvent")]
    public UnityEvent onParticlesPlayed;

    [Header("Emission停止時に発火するUnityEvent")]
    public UnityEvent onEmissionStopped;

    /// <summary>
    /// Creates a dead band around the threshold. With threshold 0.5, UnderToOver needs a previous
    /// value below 0.4999 and a current value of at least 0.5001. A value sitting inside the band
    /// neither fires nor resets the flag.
    /// </summary>
    const float epsilon = 0.0001f;

    Dictionary<string, float> lastValues = new Dictionary<string, float>();
    Dictionary<string, bool> triggeredFlags = new Dictionary<string, bool>();
    /// <summary>
    /// Parallel to particleSystems by index and sized from it in Awake; they track whether each
    /// system is emitting and how long it has been doing so.
    /// </summary>
    bool[] emissionStates;
    float[] emissionTimers;

    /// <summary>
    /// Float parameter names captured once in Awake. Update only reads names in this set, so a
    /// listed name that is missing or not a float is skipped every frame.
    /// </summary>
    HashSet<string> animatorFloatParams = new HashSet<string>();

    void Awake()
    {
        // An unassigned array becomes empty so the loops and array sizes below work without null
        // checks.
        if (particleSystems == null)
            particleSystems = new ParticleSystem[0];

        emissionStates = new bool[particleSystems.Length];
        emissionTimers = new float[particleSystems.Length];
        animatorFloatParams.Clear();

        // Animatorのfloatパラメータを自動検索
        if (animator != null && animator.runtimeAnimatorController != null)
        {
            foreach (var param in animator.parameters)
            {
                if (param.type == AnimatorControllerParameterType.Float)
                    animatorFloatParams.Add(param.name);
            }
        }

        // Inspectorで指定したfloatリストで初期化
        if (parameterNames != null)
        {
            foreach (var name in parameterNames)
            {
                // Last values start at 0. In UnderToOver with threshold 0.5, a parameter already
                // at 0.8 on the first frame counts as crossing from 0 and fires immediately.
                if (!lastValues.ContainsKey(name))
                    lastValues[name] = 0f;

                if (!triggeredFlags.ContainsKey(name))
                    triggeredFlags[name] = false;
            }
        }

        // Emission is off from the start, so the systems emit nothing until the first crossing.
        for (int i = 0; i < particleSystems.Length; i++)
        {
            if (particleSystems[i] != null)
                SetEmissionEnabled(particleSystems[i], false);
        }

        if (enableDebugLog)
            Debug.Log("[ParticleThresholdEmitter] Awake完了 (floatパラメータ数: " + animatorFloatParams.Count + ")");
    }

    void Update()
    {
        if (animator == null || parameterNames == null || parameterNames.Count == 0)
            return;

        bool triggerCondition = false;

        foreach (var paramName in parameterNames)
        {
            if (!animatorFloatParams.Contains(paramName)) // Awake内で検証済みfloatパラメータのみ
            {
                if (enableDebugLog)
                    Debug.LogWarning("[ParticleThresholdEmitter] Animatorにパラメータ未存在: " + paramName);
                continue;
            }

            float currentValue = animator.GetFloat(paramName);
            // The fallbacks cover names added to parameterNames after Awake, which then start from
            // 0 and not triggered.
            float lastValue = lastValues.TryGetValue(paramName, out var lv) ? lv : 0f;
            bool wasTriggered = triggeredFlags.TryGetValue(paramName, out var tf) ? tf : false;

            if (triggerMode == TriggerMode.UnderToOver)
            {
                if (!wasTriggered && lastValue < threshold - epsilon && currentValue >= threshold + epsilon)
                {
                    triggerCondition = true;
                    triggeredFlags[paramName] = true;

                    if (enableDebugLog)
                        Debug.Log($"[ParticleThresholdEmitter] {paramName} 閾値 {threshold}未満→以上トリガー: {lastValue}→{currentValue}");

                    // Breaking here stops the scan for this frame. The firing parameter and any
                    // later ones keep their previous lastValues until the next frame.
                    break;
                }
                else if (wasTriggered && currentValue < threshold - epsilon)
                {
                    // The parameter is re-armed only once its value drops below the band, so it
                    // can fire again on the next upward crossing.
                    triggeredFlags[paramName] = false;

                    if (enableDebugLog)
                        Debug.Log($"[ParticleThresholdEmitter] {paramName} フラグリセット（未満）");
                }
            }
            else
            {
                // A mirror of UnderToOver: the previous value must be at or above the band and the
                // current value below it.
                if (!wasTriggered && lastValue >= threshold + epsilon && currentValue < threshold - epsilon)
                {
                    triggerCondition = true;
                    triggeredFlags[paramName] = true;

                    if (enableDebugLog)
                        Debug.Log($"[ParticleThresholdEmitter] {paramName} 閾値 {threshold}以上→未満トリガー: {lastValue}→{currentValue}");

                    break;
                }
                else if (wasTriggered && currentValue >= threshold + epsilon)
                {
                    triggeredFlags[paramName] = false;

                    if (enableDebugLog)
                        Debug.Log($"[ParticleThresholdEmitter] {paramName} フラグリセット（以上）");
                }
            }

            // Reached by every parameter that did not fire this frame, including those that were
            // just reset.
            lastValues[paramName] = currentValue;
        }

        if (triggerCondition)
        {
            // All systems play once per frame, however many parameters crossed.
            PlayAllParticles();
        }

        for (int i = 0; i < particleSystems.Length; i++)
        {
            // Timers grow only while a system is emitting and autoStopTime is positive. For
            // example, 2 seconds at 60 fps is about 120 frames.
            if (emissionStates[i] && autoStopTime > 0f)
            {
                emissionTimers[i] += Time.deltaTime;
                if (emissionTimers[i] >= autoStopTime)
                {
                    SetEmissionEnabled(particleSystems[i], false);
                    emissionStates[i] = false;
                    emissionTimers[i] = 0f;

                    if (enableDebugLog)
                        Debug.Log($"[ParticleThresholdEmitter] Emission停止: {particleSystems[i]?.name ?? "null"}");

                    // Raised once for each system that stops, so several systems stopping in the
                    // same frame raise it several times.
                    onEmissionStopped?.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Calling this while particles are already playing restarts every countdown from zero.
    /// onParticlesPlayed is raised once per call, even if every entry is null.
    /// </summary>
    public void PlayAllParticles()
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            var ps = particleSystems[i];
            if (ps != null)
            {
                SetEmissionEnabled(ps, true);
                // Passing true also plays child particle systems.
                ps.Play(true);
                emissionStates[i] = true;
                emissionTimers[i] = 0f;

                if (enableDebugLog)
                    Debug.Log($"[ParticleThresholdEmitter] {ps.name} Play & Emission ON");
            }
        }

        onParticlesPlayed?.Invoke();
    }

    /// <summary>
    /// Only emission is turned off; the systems are not stopped, so existing particles live out
    /// their lifetime. The event is raised once per call.
    /// </summary>
    public void StopEmissionAll()
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            var ps = particleSystems[i];
            if (ps != null)
            {
                SetEmissionEnabled(ps, false);
                emissionStates[i] = false;
                emissionTimers[i] = 0f;

                if (enableDebugLog)
                    Debug.Log($"[ParticleThresholdEmitter] {ps.name} Emission OFF");
            }
        }

        onEmissionStopped?.Invoke();
    }

    void SetEmissionEnabled(ParticleSystem ps, bool enabled)
    {
        if (ps == null) return;
        // The emission module writes through to its particle system, so setting enabled on this
        // local value takes effect without assigning it back.
        var emission = ps.emission;
        emission.enabled = enabled;
    }

    public enum TriggerMode { UnderToOver, OverToUnder }
}
