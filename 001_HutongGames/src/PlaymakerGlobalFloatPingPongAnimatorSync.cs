/*
 * Drives a PlayMaker global float through a timed sequence and mirrors each value into an Animator
 * float. The global is found by reflection in Awake. Enabling starts one coroutine: it ramps from
 * 0 to the first section's valueB, then for each section bounces between valueB and valueC before
 * settling on valueC. Every step writes the global, plus the Animator after optional remap, scale
 * and offset. GoToGoal, also reachable through OnGoToGoal, cancels the sequence and jumps to the
 * final value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Events;

public class PlaymakerGlobalFloatPingPongAnimatorSync : MonoBehaviour
{
    /// <summary>
    /// One stage of the sequence: bounceCount round trips between valueB and valueC, then a closing
    /// B→C move. Each move's duration is capped by the chosen smooth time.
    /// </summary>
    [System.Serializable]
    public class PingPongSection
    {
        public float valueB = 40f;      // Sect開始値
        public float valueC = 100f;     // Sect終了値
        public int bounceCount = 2;     // Sect間パルス数
        public float bounceDuration = 0.5f;
    }


    [Header("Playmakerグローバル変数設定")]
    public string playmakerGlobalFloatName;

    [Header("Animator設定")]
    public Animator targetAnimator;
    public string animatorParameterName;
    [Header("値変換（リマップ/スケール/オフセット）")]
    [Tooltip("値を0～100→0～1等、任意範囲にリマップする")]
    public bool useRemap = false;
    public float remapFromMin = 0f;
    public float remapFromMax = 100f;
    public float remapToMin = 0f;
    public float remapToMax = 1f;
    [Tooltip("リマップの後、更にスケール（倍率）をかける")]
    public float animatorValueScale = 1f;
    [Tooltip("リマップ＋スケール後、更にオフセット（加算）する")]
    public float animatorValueOffset = 0f;


    [Header("ピンポン区間リスト")]
    public List<PingPongSection> pingPongSections = new List<PingPongSection>
    {
        new PingPongSection{ valueB = 40f, valueC = 100f, bounceCount = 2, bounceDuration = 0.5f }
    };

    /// <summary>
    /// Duration of the opening ramp from 0 to the first valueB. This ramp gets the start delay but
    /// no smooth-time cap.
    /// </summary>
    public float toFirstB_Duration = 1.0f;
    /// <summary>
    /// Base duration of each section's closing B→C move; the smooth-time cap still applies.
    /// </summary>
    public float finalC_Duration = 1.0f;

    [Header("ディレイ・補間設定")]
    [Tooltip("ピンポン区間開始前にディレイ（秒）を入れる場合はminDelay/maxDelayを設定")]
    public float minDelay = 0.0f;
    public float maxDelay = 0.0f;
    /// <summary>
    /// Each move lasts Min(base duration, smooth time), so with the 0.5 defaults a 1-second move
    /// takes only 0.5 seconds.
    /// </summary>
    [Tooltip("ピンポン各補間を滑らかに進める場合はminSmoothTime/maxSmoothTimeを設定")]
    public float minSmoothTime = 0.5f;
    public float maxSmoothTime = 0.5f;

    [Header("デバッグ/連携")]
    public bool debugLog = false;
    public UnityEvent OnGoToGoal = new UnityEvent();

    /// <summary>
    /// If the reflected lookup fails, these stay null: writes to the global are skipped, while the
    /// Animator is still updated.
    /// </summary>
    private object playmakerFloatRef;
    private PropertyInfo valueProp;
    /// <summary>
    /// Null means no sequence is running, which lets StartPingPong start one.
    /// </summary>
    private Coroutine pingpongCoroutine;

    [Header("【読み取り専用】デバッグ情報")]
    [SerializeField, ReadOnlyInspector] private float lastPlaymakerValue;
    [SerializeField, ReadOnlyInspector] private float lastAnimatorValue;
    [SerializeField, ReadOnlyInspector] private float nextDelaySec;
    [SerializeField, ReadOnlyInspector] private float nextSmoothSec;

    void Awake()
    {
        foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (asm.GetName().Name == "PlayMaker")
            {
                Type fsmVarType = asm.GetType("HutongGames.PlayMaker.FsmVariables");
                if (fsmVarType == null) continue;
                MethodInfo prop = fsmVarType.GetProperty("GlobalVariables")?.GetGetMethod();
                object globalVars = prop?.Invoke(null, null);
                MethodInfo findMethod = fsmVarType.GetMethod("FindFsmFloat");
                playmakerFloatRef = findMethod?.Invoke(globalVars, new object[] { playmakerGlobalFloatName });
                if (playmakerFloatRef == null) { break; }
                valueProp = playmakerFloatRef.GetType().GetProperty("Value");
                break;
            }
        }
    }

    /// <summary>
    /// The listener is added here and removed in OnDisable, so repeated enabling never registers it
    /// twice. Re-enabling restarts the sequence from 0 because OnDisable cleared the handle.
    /// </summary>
    void OnEnable()
    {
        OnGoToGoal.AddListener(GoToGoal);
        StartPingPong();
    }

    void OnDisable()
    {
        OnGoToGoal.RemoveListener(GoToGoal);
        StopPingPong();
    }

    /// <summary>
    /// The handle isn't cleared when the sequence ends on its own, so after completion this does
    /// nothing until OnDisable or GoToGoal resets it.
    /// </summary>
    public void StartPingPong()
    {
        if (pingpongCoroutine == null)
            pingpongCoroutine = StartCoroutine(PingPongRoutine());
    }

    public void StopPingPong()
    {
        if (pingpongCoroutine != null)
        {
            StopCoroutine(pingpongCoroutine);
            pingpongCoroutine = null;
        }
    }

    /// <summary>
    /// Writes the last section's C, or 100 when there are no sections, straight to the global and
    /// the Animator. The running sequence is stopped first, so this value stays.
    /// </summary>
    public void GoToGoal()
    {
        // Stops every coroutine on this component, including the inner moves the sequence waits
        // on, so none of them overwrites the goal value on a later frame.
        StopAllCoroutines();
        pingpongCoroutine = null;
        if (playmakerFloatRef != null && valueProp != null)
        {
            // Example: sections ending at C 100 and then C 60 give an endValue of 60.
            PingPongSection lastSection = pingPongSections.Count > 0 ?
                pingPongSections[pingPongSections.Count - 1] : null;
            float endValue = lastSection != null ? lastSection.valueC : 100f;
            valueProp.SetValue(playmakerFloatRef, endValue, null);
            lastPlaymakerValue = endValue;
            SetAnimatorValue(endValue);
            if (debugLog) Debug.Log($"[PingPongSync] 強制ゴール C:{endValue}");
        }
    }

    private IEnumerator PingPongRoutine()
    {
        // With an empty list nothing moves, and the handle stays set.
        if (pingPongSections.Count == 0) yield break;
        // The opening ramp always starts from 0, not from the global's current value.
        float valueA = 0f;
        float firstB = pingPongSections[0].valueB;

        // ディレイ（指定時のみ）
        float delay = minDelay;
        // A random delay is drawn only when maxDelay exceeds minDelay; otherwise minDelay is used,
        // and a delay of zero or less skips the wait.
        if (maxDelay > minDelay)
        {
            delay = UnityEngine.Random.Range(minDelay, maxDelay);
        }
        nextDelaySec = delay;
        if (delay > 0.0f)
            yield return new WaitForSeconds(delay);
        // A→B補間（補間のみディレイ・SmoothTimeは無し）
        yield return StartCoroutine(AnimatePingPongValue(valueA, firstB, toFirstB_Duration));

        // With B 40, C 100 and bounceCount 2, the moves are 40→100, 100→40, 40→100, 100→40, then a
        // final 40→100. The next section starts from its own valueB, so the value jumps if that
        // differs from the previous C.
        foreach (var section in pingPongSections)
        {
            for (int i = 0; i < section.bounceCount; i++)
            {
                yield return StartCoroutine(DelayedSmoothLerp(section.valueB, section.valueC, section.bounceDuration)); // B→C
                yield return StartCoroutine(DelayedSmoothLerp(section.valueC, section.valueB, section.bounceDuration)); // C→B
            }
            yield return StartCoroutine(DelayedSmoothLerp(section.valueB, section.valueC, finalC_Duration)); // B→C
        }

        if (debugLog) Debug.Log("[PlaymakerGlobalFloatPingPongAnimatorSync] 全区間ゴール完了！");
    }

    // ディレイ＋smoothTime指定の補間
    private IEnumerator DelayedSmoothLerp(float from, float to, float baseDuration)
    {
        // ディレイ設定
        float delay = minDelay;
        if (maxDelay > minDelay)
        {
            delay = UnityEngine.Random.Range(minDelay, maxDelay);
        }
        nextDelaySec = delay;
        if (delay > 0.0f)
            yield return new WaitForSeconds(delay);

        // SmoothTime設定
        float smooth = minSmoothTime;
        if (maxSmoothTime > minSmoothTime)
        {
            smooth = UnityEngine.Random.Range(minSmoothTime, maxSmoothTime);
        }
        // Example: bounceDuration 0.5 with smooth 0.8 gives 0.5; finalC_Duration 1.0 with smooth
        // 0.5 also gives 0.5.
        float useDuration = Mathf.Min(baseDuration, smooth);
        nextSmoothSec = useDuration;

        yield return StartCoroutine(AnimatePingPongValue(from, to, useDuration));
    }

    // 区間ごとの補間
    private IEnumerator AnimatePingPongValue(float from, float to, float duration)
    {
        // A duration of zero or less skips the loop and writes the target at once, so t / duration
        // is never evaluated with a zero divisor.
        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            float lerp = Mathf.Clamp01(t / duration);
            float pingpongValue = Mathf.Lerp(from, to, lerp);

            if (playmakerFloatRef != null && valueProp != null)
            {
                valueProp.SetValue(playmakerFloatRef, pingpongValue, null);
                lastPlaymakerValue = pingpongValue;
            }
            SetAnimatorValue(pingpongValue);

            yield return null;
        }

        // The final write lands exactly on the target whatever the frame timing, so the next move
        // starts from a known value.
        if (playmakerFloatRef != null && valueProp != null)
        {
            valueProp.SetValue(playmakerFloatRef, to, null);
            lastPlaymakerValue = to;
        }
        SetAnimatorValue(to);
    }
    /// <summary>
    /// InverseLerp clamps, so with remap on, inputs outside the from-range are held to its ends.
    /// Example: remap 0–100→0–1, scale 2 and offset 0.1 turn 50 into 0.5, then 1.1.
    /// </summary>
    void SetAnimatorValue(float playmakerValue)
    {
        float outputValue = playmakerValue;

        // リマップ（0-100→0-1等）
        if (useRemap)
        {
            // 0～1への線形補間
            outputValue = Mathf.InverseLerp(remapFromMin, remapFromMax, outputValue);
            // ターゲット範囲にリマップ
            outputValue = Mathf.Lerp(remapToMin, remapToMax, outputValue);
        }

        // スケール・オフセット補正
        outputValue = outputValue * animatorValueScale + animatorValueOffset;

        if (targetAnimator != null && !string.IsNullOrEmpty(animatorParameterName))
        {
            targetAnimator.SetFloat(animatorParameterName, outputValue);
            lastAnimatorValue = outputValue;
        }
    }


}
