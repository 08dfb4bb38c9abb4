/*
 * Raises an event when the value passed to Evaluate crosses a threshold in the chosen direction,
 * comparing each value with the one from the previous call.
 */
using UnityEngine;
using UnityEngine.Events;

public class PistonEventTrigger : MonoBehaviour
{
    public enum TriggerDirection
    {
        Both,
        Positive, // 0 -> 1 への進行で発火
        Negative  // 1 -> 0 への戻りで発火
    }

    [Header("Detection Settings")]
    [SerializeField, Range(0f, 1f), Tooltip("発火の基準となる閾値")]
    private float threshold = 0.95f;

    [SerializeField, Tooltip("検知する値の変化方向")]
    private TriggerDirection direction = TriggerDirection.Positive;

    [Tooltip("ONの場合、一度発火するとリセットされるまで再発火しません")]
    [SerializeField]private bool fireOnlyOnce = false;

    [Header("Events")]
    public UnityEvent onTriggerFired;

    private bool _hasFired = false;
    /// <summary>
    /// Starts at 0, so in Positive mode a first value at or above the threshold fires.
    /// </summary>
    private float _previousValue = 0f;

    /// <summary>
    /// 検知処理を実行する。
    /// </summary>
    public void Evaluate(float currentValue)
    {
        // 既に発火済みで、1回限りの設定ならここで終了
        if (fireOnlyOnce && _hasFired) return;

        bool trigger = false;
        // Comparisons are strict, so a previous value exactly at the threshold counts as neither
        // side. With threshold 0.95, 0.9 then 0.96 fires for Positive, and a following 0.97 does
        // not.
        bool prevBelow = _previousValue < threshold;
        bool prevAbove = _previousValue > threshold;

        switch (direction)
        {
            case TriggerDirection.Positive:
                if (prevBelow && currentValue >= threshold) trigger = true;
                break;
            case TriggerDirection.Negative:
                if (prevAbove && currentValue <= threshold) trigger = true;
                break;
            case TriggerDirection.Both:
                if ((prevBelow && currentValue >= threshold) || (prevAbove && currentValue <= threshold)) 
                    trigger = true;
                break;
        }

        if (trigger)
        {
            ExecuteTrigger();
        }

        // Skipped while fireOnlyOnce blocks, so after ResetTrigger the comparison starts from the
        // value that caused the last firing.
        _previousValue = currentValue;
    }

    private void ExecuteTrigger()
    {
        _hasFired = true;
        onTriggerFired?.Invoke();
    }

    public void ResetTrigger() => _hasFired = false;
}
