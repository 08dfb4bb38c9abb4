/*
 * Copies point totals from a MultiTagOverlapPointAccumulator into float parameters on an Animator.
 * In Individual mode each SyncSetting reads the points for one tag and remaps them from its point
 * range to its parameter range. It writes the result every frame, or once per delaySeconds. In Sum
 * mode the current points of all the source's tagConfigs are added, remapped and written once per
 * updateInterval. Every write goes through TrySetFloat, which skips parameters the Animator lacks
 * as floats.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TagPointToAnimatorSync : MonoBehaviour
{
    [Header("連動対象")]
    [Tooltip("参照するポイントアキュムレータ")]
    public MultiTagOverlapPointAccumulator pointSource;
    [Tooltip("連動先Animator")]
    public Animator targetAnimator;

    // --- ポイント→パラメータ設定 ---
    [Serializable]
    public class SyncSetting
    {
        public string sourceTag = "Target";
        public string animatorParam = "Value";
        public float pointMin = 0f;
        public float pointMax = 100f;
        public float paramMin = 0f;
        public float paramMax = 1f;

        // Individual用独立遅延
        public float delaySeconds = 0f;
        /// <summary>
        /// Runtime-only timers and values, not saved with the component.
        /// </summary>
        [NonSerialized] public float delayTimer = 0f;

        // 送った最新値（個別パラメータで使う場合のみ）
        [NonSerialized] public float pendingValue = 0f;
        [NonSerialized] public float lastSentValue = 0f;
    }

    [Header("個別設定リスト（Individualモード用）")]
    public List<SyncSetting> syncSettings = new List<SyncSetting>();

    // --- Sumモード共通 ---
    [Header("同期方法")]
    public SyncMode syncMode = SyncMode.Individual;

    [Header("合算用パラメータ名（Sumモード時のみ使用）")]
    public string sumParameterName = "SumValue";

    public enum SyncMode { Individual, Sum }

    [Serializable]
    public class SumModeSetting
    {
        public float pointSumMin = 0f;
        public float pointSumMax = 100f;
        public float paramMin = 0f;
        public float paramMax = 1f;
        public float updateInterval = 0.25f;
        [NonSerialized] public float timer = 0f;

        // 最新値
        [NonSerialized] public float lastValue = 0f;
    }
    [Header("合算モード設定（Sumモード時のみ有効）")]
    public SumModeSetting sumModeSetting = new SumModeSetting();

    [Header("デバッグ")]
    public bool enableDebugLog = false;

    void Reset()
    {
        enableDebugLog = false;
        syncSettings.Clear();
        syncSettings.Add(new SyncSetting());
        sumModeSetting = new SumModeSetting();
    }

    void Update()
    {
        if (pointSource == null || targetAnimator == null)
            return;

        if (syncMode == SyncMode.Individual)
        {
            foreach (var setting in syncSettings)
            {
                if (string.IsNullOrEmpty(setting.sourceTag) || string.IsNullOrEmpty(setting.animatorParam))
                    continue;
                float point = pointSource.GetCurrentPoint(setting.sourceTag);
                float paramValue = Remap(point, setting.pointMin, setting.pointMax, setting.paramMin, setting.paramMax);

                // With a delay, the latest remapped value is stored every frame but only sent when
                // the timer reaches delaySeconds. The Animator therefore receives that frame's
                // value about once per period, for example twice a second for 0.5.
                if (setting.delaySeconds > 0f)
                {
                    setting.pendingValue = paramValue;
                    setting.delayTimer += Time.deltaTime;
                    if (setting.delayTimer >= setting.delaySeconds)
                    {
                        TrySetFloat(setting.animatorParam, setting.pendingValue, setting);
                        setting.delayTimer = 0f;
                    }
                }
                else
                {
                    TrySetFloat(setting.animatorParam, paramValue, setting);
                    if (enableDebugLog)
                        Debug.Log($"[TagPointToAnimatorSync] {setting.sourceTag}→{setting.animatorParam} 値:{paramValue:F2}");
                }
            }
        }
        else if (syncMode == SyncMode.Sum)
        {
            sumModeSetting.timer += Time.deltaTime;
            // The timer is zeroed rather than reduced, so leftover time is dropped and the
            // effective period is at least updateInterval.
            if (sumModeSetting.timer < sumModeSetting.updateInterval)
                return;
            sumModeSetting.timer = 0f;

            float totalPoint = 0f;
            // Sums every tag in the source, regardless of the individual syncSettings list.
            foreach (var tagConfig in pointSource.tagConfigs)
                totalPoint += tagConfig.currentPoint;

            float paramValue = Remap(totalPoint, sumModeSetting.pointSumMin, sumModeSetting.pointSumMax, sumModeSetting.paramMin, sumModeSetting.paramMax);
            sumModeSetting.lastValue = paramValue;
            // Called without a setting, so no lastSentValue is recorded; lastValue above holds the
            // Sum result instead.
            TrySetFloat(sumParameterName, paramValue);

            if (enableDebugLog)
                Debug.Log($"[TagPointToAnimatorSync] 合算→{sumParameterName} 値:{paramValue:F2}");
        }
    }

    void TrySetFloat(string paramName, float value, SyncSetting setting = null)
    {
        if (targetAnimator == null)
            return;
        // Missing or non-float parameters are skipped, with a warning only when debug logging is
        // on.
        if (AnimatorExtensions.HasParameterOfType(targetAnimator, paramName, AnimatorControllerParameterType.Float))
        {
            targetAnimator.SetFloat(paramName, value);
            if (setting != null)
                setting.lastSentValue = value;
        }
        else if (enableDebugLog)
        {
            Debug.LogWarning($"[TagPointToAnimatorSync] Animatorに '{paramName}'(float) がありません。");
        }
    }

    float Remap(float value, float inMin, float inMax, float outMin, float outMax)
    {
        // A zero-width input range returns outMin instead of dividing by zero. Points outside the
        // range are clamped, so points 0..100 to 0..1 maps 50 to 0.5 and 150 to 1.
        if (Mathf.Approximately(inMax, inMin))
            return outMin;
        return Mathf.Lerp(outMin, outMax, Mathf.Clamp01((value - inMin) / (inMax - inMin)));
    }

    /// <summary>
    /// 現在値を即時反映する（※遅延の場合は最終反映値も入る）
    /// </summary>
    public void ForceUpdateAll()
    {
        if (pointSource == null || targetAnimator == null)
            return;
        // Writes every setting immediately, whatever syncMode is. It bypasses delays without
        // touching their timers or pending values.
        foreach (var setting in syncSettings)
        {
            float point = pointSource.GetCurrentPoint(setting.sourceTag);
            float paramValue = Remap(point, setting.pointMin, setting.pointMax, setting.paramMin, setting.paramMax);
            TrySetFloat(setting.animatorParam, paramValue, setting);
            if (enableDebugLog)
                Debug.Log($"[TagPointToAnimatorSync] (Force) {setting.sourceTag}→{setting.animatorParam} 値:{paramValue:F2}");
        }
    }

    /// <summary>
    /// Sum専用: 手動で即時パラメータ反映
    /// </summary>
    public void ForceUpdateSum()
    {
        if (pointSource == null || targetAnimator == null) return;
        // Returns early unless Sum mode is active, and leaves the interval timer and lastValue
        // untouched.
        if (syncMode != SyncMode.Sum) return;

        float totalPoint = 0f;
        foreach (var tagConfig in pointSource.tagConfigs)
            totalPoint += tagConfig.currentPoint;

        float paramValue = Remap(totalPoint, sumModeSetting.pointSumMin, sumModeSetting.pointSumMax, sumModeSetting.paramMin, sumModeSetting.paramMax);
        TrySetFloat(sumParameterName, paramValue);
        if (enableDebugLog)
            Debug.Log($"[TagPointToAnimatorSync] (Force) 合算→{sumParameterName} 値:{paramValue:F2}");
    }
}
