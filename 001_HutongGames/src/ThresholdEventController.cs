/*
 * Detects when a value crosses a threshold and fires a UnityEvent. ThresholdEvent is a
 * serializable entry that VRMassageGaugeController drives for each threshold it holds.
 * ThresholdEventController is a standalone component with the same logic plus logging, fed by
 * whoever calls CheckAndTrigger. Both compare each value with the one from the previous call, so
 * detection depends on the order and spacing of calls.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class ThresholdEvent
{
    public float threshold = 30f;
    public bool triggerOnlyOnIncrease = false;
    public bool triggerOnlyOnce = true;
    public UnityEvent onThresholdReached;
    [HideInInspector] public bool hasTriggered;
    [HideInInspector] public float previousValue = 0f;

    public void CheckAndTrigger(float currentValue)
    {
        // An upward crossing needs the previous value strictly below and the current at or above;
        // a downward crossing is the mirror image. Example with threshold 30: 25 to 30 fires; 30
        // to 35 does not; 35 to 30 fires unless the entry is increase-only.
        bool crossed = triggerOnlyOnIncrease
            ? (previousValue < threshold && currentValue >= threshold)
            : (previousValue < threshold && currentValue >= threshold) ||
              (previousValue > threshold && currentValue <= threshold);

        // With triggerOnlyOnce set, hasTriggered blocks every later crossing until Reset.
        if (crossed && (!triggerOnlyOnce || !hasTriggered))
        {
            onThresholdReached?.Invoke();
            hasTriggered = true;
        }

        previousValue = currentValue;
    }

    public void Reset()
    {
        hasTriggered = false;
        // Because previousValue returns to 0, a first value at or above a positive threshold
        // counts as an upward crossing.
        previousValue = 0f;
    }
}

public class ThresholdEventController : MonoBehaviour
{
    [Header("しきい値設定")]
    public float threshold = 30f;

    [Header("増加時のみ検知")]
    public bool triggerOnlyOnIncrease = false;

    [Header("1回限り発火")]
    public bool triggerOnlyOnce = true;

    [Header("しきい値到達時のイベント")]
    public UnityEvent onThresholdReached;

    [Header("デバッグ用ログ")]
    public bool enableDebugLog = true;

    private float previousValue = 0f;
    private bool hasTriggered = false;

    public void CheckAndTrigger(float currentValue)
    {
        bool crossed = triggerOnlyOnIncrease
            ? (previousValue < threshold && currentValue >= threshold)
            : (previousValue < threshold && currentValue >= threshold) ||
              (previousValue > threshold && currentValue <= threshold);

        if (crossed && (!triggerOnlyOnce || !hasTriggered))
        {
            if (enableDebugLog)
                Debug.Log($"[ThresholdEventController] しきい値 {threshold} 到達!");

            onThresholdReached?.Invoke();
            hasTriggered = true;
        }

        previousValue = currentValue;
    }

    public void ResetThreshold()
    {
        hasTriggered = false;
        previousValue = 0f;
        if (enableDebugLog) Debug.Log("[ThresholdEventController] リセット実行");
    }
}
