/*
 * Counts calls to Increment and fires a UnityEvent once the count reaches the threshold, then
 * disables itself. Further increments are ignored until ResetCounter clears the count and flag and
 * enables the component again.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 指定回数カウントされたら一度だけUnityEventを実行する（その後は停止）
/// </summary>
[DisallowMultipleComponent]
public class CounterUnityEventInvoker : MonoBehaviour
{
    [Header("Event Settings")]
    [Tooltip("実行条件となるカウント数です")]
    [SerializeField, Range(1, 100)] private int threshold = 1;

    [Tooltip("閾値に達した時に一度だけ実行されます")]
    [SerializeField] private UnityEvent onThresholdReached;

    [Header("Debug State")]
    [Tooltip("現在のカウント数")]
    [SerializeField] private int currentCount;
    [Tooltip("既に実行されたかどうか")]
    [SerializeField] private bool hasInvoked;

    private void Awake()
    {
        if (onThresholdReached == null)
        {
            Debug.LogError($"[{nameof(CounterUnityEventInvoker)}] onThresholdReached is not assigned on {gameObject.name}", this);
            // A disabled component also blocks Increment, because of the enabled check there.
            enabled = false;
        }
    }

    /// <summary>
    /// 外部からカウントを増やすメソッドです。
    /// </summary>
    public void Increment()
    {
        if (hasInvoked || !enabled)
        {
            return;
        }

        currentCount++;

        // With a threshold of 3, the third call fires the event.
        if (currentCount >= threshold)
        {
            InvokeEvent();
        }
    }

    private void InvokeEvent()
    {
        hasInvoked = true;
        onThresholdReached.Invoke();

        // 実行したらこのスクリプトを無効化して停止させる
        enabled = false;
    }
    
    /// <summary>
    /// リセットしたい場合はこれを呼びます
    /// </summary>
    public void ResetCounter()
    {
        currentCount = 0;
        hasInvoked = false;
        // Re-enabling is needed because InvokeEvent switched the component off.
        enabled = true;
    }
}
