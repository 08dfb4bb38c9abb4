/*
 * Counts calls to Execute and, from the threshold-th call on, invokes onTriggered on every call
 * until ResetState clears the count. With threshold 3, calls one and two only count, call three
 * fires and latches, and every later call fires without counting further.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Execute の累積呼び出し回数が閾値に達した後、ResetState が呼ばれない限り
/// 呼び出されるたびにイベントを実行し続けるカウンター。
/// </summary>
[DisallowMultipleComponent]
public class ThresholdEventRepeater : MonoBehaviour
{
    [Header("Threshold Settings")]
    [Tooltip("イベントの繰り返し実行が解禁されるまでの累積呼び出し回数です")]
    [Range(1, 100)]
    [SerializeField] private int threshold = 3;

    [Header("Events")]
    [Tooltip("累積回数が閾値に達した後、実行されるたびに発火します")]
    [SerializeField] private UnityEvent onTriggered;

    [Header("Debug State")]
    [Tooltip("現在の累積カウント数")]
    [SerializeField] private int currentCount = 0;
    
    /// <summary>
    /// Once true, currentCount stops increasing and stays at the threshold value.
    /// </summary>
    [Tooltip("閾値に到達し、実行可能状態かどうか")]
    [SerializeField] private bool isThresholdReached = false;

    private void Awake()
    {
        if (onTriggered == null)
        {
            Debug.LogError($"[ThresholdEventRepeater] onTriggered is not assigned on {gameObject.name}", this);
            enabled = false;
        }
    }

    /// <summary>
    /// イベントを処理するメインの呼び出しメソッド。
    /// </summary>
    public void Execute()
    {
        // A component left disabled by Awake, or switched off elsewhere, ignores calls until
        // ResetState re-enables it.
        if (!enabled) return;

        // 閾値到達済みの場合は、呼び出しのたびに繰り返し実行する
        if (isThresholdReached)
        {
            onTriggered.Invoke();
            return;
        }

        // 閾値到達前は1回ごとにカウントアップし、条件を満たしたらイベントを発火させる
        currentCount++;
        if (currentCount >= threshold)
        {
            isThresholdReached = true;
            onTriggered.Invoke();
        }
    }

    /// <summary>
    /// 状態を初期化し、無効化されたスクリプトコンポーネントを再度有効化します。
    /// </summary>
    public void ResetState()
    {
        currentCount = 0;
        isThresholdReached = false;
        enabled = true;
    }
}
