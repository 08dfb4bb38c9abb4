/*
 * Keeps an Animator float following a PlayMaker global float divided by divideValue; the global is
 * found by reflection in Awake. While enabled, a coroutine loops forever: it waits a delay or one
 * frame, reads the global, then lerps the parameter to the new target over a smooth time, or jumps
 * when that time is zero. ManualSyncValue, also wired to OnSyncValue, writes the current value at
 * once. Awake disables the component when the settings or the lookup are missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

public class PlaymakerGlobalFloatToAnimatorSync : MonoBehaviour
{
    [Header("Playmakerグローバル変数設定")]
    public string playmakerGlobalFloatName;

    [Header("Animator設定")]
    public Animator targetAnimator;
    public string animatorParameterName;

    [Header("値の変換")]
    public float divideValue = 1f;

    [Header("ディレイ設定")]
    public float minDelay = 0f;
    public float maxDelay = 0f;

    [Header("補間設定")]
    public float minSmoothTime = 0.5f;
    public float maxSmoothTime = 0.5f;

    [Header("連携イベント")]
    public UnityEvent OnSyncValue = new UnityEvent();

    private object playmakerFloatRef = null;
    private PropertyInfo valueProp = null;
    private Coroutine syncCoroutine = null;

    void Awake()
    {
        // A zero divisor is replaced by 1, so the later divisions never divide by zero.
        if (divideValue == 0f)
        {
            divideValue = 1f;
        }

        if (targetAnimator == null || string.IsNullOrEmpty(animatorParameterName) || string.IsNullOrEmpty(playmakerGlobalFloatName))
        {
            // The reflected lookup is skipped here, so playmakerFloatRef stays null.
            this.enabled = false;
            return;
        }

        foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (asm.GetName().Name == "PlayMaker")
            {
                Type fsmVarType = asm.GetType("HutongGames.PlayMaker.FsmVariables");
                MethodInfo prop = fsmVarType?.GetProperty("GlobalVariables")?.GetGetMethod();
                object globalVars = prop?.Invoke(null, null);
                MethodInfo findMethod = fsmVarType?.GetMethod("FindFsmFloat");
                playmakerFloatRef = findMethod?.Invoke(globalVars, new object[] { playmakerGlobalFloatName });
                if (playmakerFloatRef == null)
                {
                    break;
                }
                valueProp = playmakerFloatRef.GetType().GetProperty("Value");
                break;
            }
        }

        if (playmakerFloatRef == null)
        {
            this.enabled = false;
            return;
        }
    }

    void OnEnable()
    {
        OnSyncValue.AddListener(ManualSyncValue);
        StartSync();
    }

    void OnDisable()
    {
        OnSyncValue.RemoveListener(ManualSyncValue);
        StopSync();
    }

    public void StartSync()
    {
        if (syncCoroutine == null)
            syncCoroutine = StartCoroutine(SyncRoutine());
    }

    public void StopSync()
    {
        if (syncCoroutine != null)
        {
            StopCoroutine(syncCoroutine);
            syncCoroutine = null;
        }
    }

    public void ManualSyncValue()
    {
        ApplyValue(true);
    }

    private IEnumerator SyncRoutine()
    {
        // currentAnim starts from the parameter's current value and afterwards holds the last
        // target the loop reached. Writes from ManualSyncValue don't change it, so the next lerp
        // starts from the previous target.
        float currentAnim = targetAnimator.GetFloat(animatorParameterName);
        while (true)
        {
            // ディレイ（指定時のみ）
            float delay = minDelay;
            if (maxDelay > minDelay)
                delay = UnityEngine.Random.Range(minDelay, maxDelay);

            // With no delay the loop still yields one frame, so the endless loop never stalls the
            // main thread.
            if (delay > 0f)
                yield return new WaitForSeconds(delay);
            else
                yield return null;

            // 値を取得
            float playmakerValue = (playmakerFloatRef != null && valueProp != null)
                ? (float)valueProp.GetValue(playmakerFloatRef, null)
                : 0f;
            // Example: a global of 75 with divideValue 100 gives a target of 0.75. If the lookup
            // failed, the target is 0.
            float targetValue = playmakerValue / divideValue;

            // SmoothTime指定
            float smoothTime = minSmoothTime;
            if (maxSmoothTime > minSmoothTime)
                smoothTime = UnityEngine.Random.Range(minSmoothTime, maxSmoothTime);

            // Smoothの単純lerp
            if (smoothTime <= 0f)
            {
                // 補間不要（ジャンプ）
                targetAnimator.SetFloat(animatorParameterName, targetValue);
                currentAnim = targetValue;
            }
            else
            {
                float start = currentAnim;
                float elapsed = 0f;
                // Example: start 0.2, target 0.8 and smooth 0.5 give 0.5 after 0.25 s. Changes to
                // the global are read only after the current lerp ends.
                while (elapsed < smoothTime)
                {
                    elapsed += Time.deltaTime;
                    float lerp = Mathf.Clamp01(elapsed / smoothTime);
                    float val = Mathf.Lerp(start, targetValue, lerp);
                    targetAnimator.SetFloat(animatorParameterName, val);
                    yield return null;
                }
                targetAnimator.SetFloat(animatorParameterName, targetValue);
                currentAnim = targetValue;
            }
        }
    }

    /// <summary>
    /// Writes the divided global directly, with no delay or lerp. The running loop can overwrite it
    /// on its next frame.
    /// </summary>
    private void ApplyValue(bool forceJump)
    {
        if (playmakerFloatRef == null || valueProp == null || targetAnimator == null)
            return;

        float value = (float)valueProp.GetValue(playmakerFloatRef, null);
        float newValue = value / divideValue;

        targetAnimator.SetFloat(animatorParameterName, newValue);
    }
}
