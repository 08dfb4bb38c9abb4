/*
 * Each frame, reads the configured float parameters from the animator and raises each entry's
 * event once, when both its value test and its direction of change hold. After that the entry
 * re-arms only on a frame where either test fails. Each entry keeps its own baseline, initialized
 * and fired state. Update reads the value, EvaluateCondition decides and updates the fired latch,
 * and Update then stores the value as the next baseline. When an entry's required object is
 * inactive, the entry is reset, so its first frame back only records a baseline.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using System;
using UnityEngine.Events;

/// <summary>
/// AnimatorのFloatパラメーターの変化を監視し、
/// 条件を満たしたタイミングでUnityEventを発火するスクリプト
/// 例: Float1 == 1 のときに TargetObject をアクティブにする
/// </summary>
public class AnimatorMultiFloatWatcher : MonoBehaviour
{
    /// <summary>
    /// 比較モードの種類
    /// </summary>
    public enum CompareMode
    {
        Equal,       // 値が一致する（許容誤差付き）
        GreaterThan, // 値が指定より大きい
        LessThan     // 値が指定より小さい
    }

    /// <summary>
    /// トリガー方向（値が増加・減少どちらで起動するか）
    /// </summary>
    public enum TriggerDirection
    {
        Positive,   // 値が増加したとき
        Negative,   // 値が減少したとき
        Both        // どちらでもOK
    }

    /// <summary>
    /// Animatorを監視する対象
    /// </summary>
    public Animator targetAnimator;

    /// <summary>
    /// Floatパラメーターの監視設定リスト
    /// </summary>
    [Serializable]
    public class FloatParameterWatch
    {
        public string parameterName;

        [Tooltip("このオブジェクトがActiveの間のみ発火許可")]
        public GameObject requiredObjectState;

        [Tooltip("比較方法 (Equal, GreaterThan, LessThan)")]
        public CompareMode compareMode = CompareMode.Equal;

        [Tooltip("比較基準値")]
        public float triggerValue = 0.5f;

        [Tooltip("許容誤差 (Equal判定時のみ有効)")]
        public float tolerance = 0.05f;

        [Tooltip("トリガー方向 (Positive, Negative, Both)")]
        public TriggerDirection triggerDirection = TriggerDirection.Both;

        [Tooltip("発火イベント")]
        public UnityEvent onTriggered;

        /// <summary>
        /// Latch set when the event fires and cleared by EvaluateCondition on any frame where the
        /// value or direction test fails; without it the event would fire on every frame the
        /// condition held.
        /// </summary>
        [HideInInspector] public bool hasTriggered = false;     // 一度発火したか
        /// <summary>
        /// Baseline for the direction test; it holds the value from the last frame this entry was
        /// evaluated, not necessarily the previous rendered frame.
        /// </summary>
        [HideInInspector] public float previousValue;           // 前フレームの値
        [HideInInspector] public bool initialized = false;      // 初期化済みか
    }

    public List<FloatParameterWatch> parameterWatches = new();

    void Update()
    {
        // With no animator every entry is left untouched, baselines included.
        if (targetAnimator == null) return;

        foreach (var watch in parameterWatches)
        {
            // 必要なオブジェクトがActiveでなければ監視を止める
            if (watch.requiredObjectState != null && !watch.requiredObjectState.activeInHierarchy)
            {
                // Clearing initialized makes the first active frame record a fresh baseline, so a
                // change that happened while inactive is never read as an increase or decrease.
                watch.initialized = false;
                continue;
            }

            // Entries that fail this check are skipped without changing their stored state.
            if (!targetAnimator.HasParameterOfType(watch.parameterName, AnimatorControllerParameterType.Float))
                continue;

            float currentValue = targetAnimator.GetFloat(watch.parameterName);

            // 初期化時は現在値を保存して次フレームから比較を開始
            if (!watch.initialized)
            {
                watch.previousValue = currentValue;
                watch.initialized = true;
                continue;
            }

            // EvaluateCondition also updates hasTriggered, so it must run on every evaluated
            // frame, not only when firing is wanted.
            if (EvaluateCondition(watch, currentValue))
            {
                watch.onTriggered?.Invoke();
            }

            // Stored after evaluation so that the next frame's diff compares against this frame's
            // value.
            watch.previousValue = currentValue;
        }
    }

    /// <summary>
    /// 比較と条件判定を行う
    /// </summary>
    private bool EvaluateCondition(FloatParameterWatch watch, float currentValue)
    {
        bool valueConditionMet = false;
        // Example: previous 0.4, current 0.6 gives diff 0.2, which satisfies Positive and Both.
        float diff = currentValue - watch.previousValue;

        switch (watch.compareMode)
        {
            case CompareMode.Equal:
                // Inclusive band: triggerValue 1 with tolerance 0.05 accepts 0.95 to 1.05, so 0.96
                // passes and 0.94 fails.
                valueConditionMet = Mathf.Abs(currentValue - watch.triggerValue) <= watch.tolerance;
                break;
            case CompareMode.GreaterThan:
                valueConditionMet = currentValue > watch.triggerValue;
                break;
            case CompareMode.LessThan:
                valueConditionMet = currentValue < watch.triggerValue;
                break;
        }

        // A value that holds still gives diff 0, which fails Positive and Negative and so clears
        // the latch. Example with GreaterThan 0.5 and Positive: 0.4 to 0.6 fires; 0.6 to 0.7 is
        // blocked by the latch; 0.7 to 0.7 resets it; 0.7 to 0.8 fires again.
        bool directionMatch = watch.triggerDirection switch
        {
            TriggerDirection.Positive => diff > 0,
            TriggerDirection.Negative => diff < 0,
            TriggerDirection.Both => true,
            _ => false
        };

        // 条件成立かつ未発火なら発火
        if (valueConditionMet && directionMatch)
        {
            // Already fired: the condition still holds, so it falls through to return false
            // without firing again.
            if (!watch.hasTriggered)
            {
                watch.hasTriggered = true;
                return true;
            }
        }
        else
        {
            // 条件が崩れたらリセット
            watch.hasTriggered = false;
        }

        return false;
    }
}
