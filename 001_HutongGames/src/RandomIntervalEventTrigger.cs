/*
 * Counts calls to TriggerEvent in cycles of callsPerCycle and invokes onFireEvent on one randomly
 * chosen call in each full cycle. At the first call of each cycle, GenerateNextTargetIndex draws
 * the firing position. It raises the lower bound so that, counting across the cycle boundary, at
 * least minIntervalBetweenFires non-firing calls follow the previous fire.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 指定した NthからM回目以内のランダムなタイミングで1度だけイベントを発火させるクラス。
/// </summary>
public class RandomIntervalEventTrigger : MonoBehaviour
{
    [Header("Trigger Settings")]
    [Tooltip("1サイクルあたりの総呼び出し回数。この回数のうち、どこか1回だけイベントが発火します。")]
    [SerializeField, Range(1, 100)] private int callsPerCycle = 5;

    [Tooltip("発火と発火の間に挟む最低限の非発火回数（例: 1 を指定すると、2回連続での発火を防ぎます）。\n※callsPerCycle より小さい値である必要があります。")]
    [SerializeField, Range(0, 100)] private int minIntervalBetweenFires = 1;

    [Header("Events")]
    [Tooltip("条件を満たした際に発火するイベント。")]
    [SerializeField] private UnityEvent onFireEvent;

    private int callCountInCycle = 0;
    private int targetFireIndex = 0;
    private int callsSinceLastFire = 0;
    private bool hasFiredBefore = false;

    private void Awake()
    {
        // 間隔設定の整合性チェック
        if (minIntervalBetweenFires >= callsPerCycle)
        {
            Debug.LogError($"[RandomIntervalEventTrigger] minIntervalBetweenFires ({minIntervalBetweenFires}) は callsPerCycle ({callsPerCycle}) より小さくする必要があります。安全のためコンポーネントを停止します。", this);
            enabled = false;
            return;
        }

        ResetCycleState();
        hasFiredBefore = false;
    }

    /// <summary>
    /// 外部からのイベント等で呼ばれる想定のメソッド。
    /// </summary>
    public void TriggerEvent()
    {
        if (!enabled)
        {
            return;
        }

        if (callCountInCycle == 0)
        {
            GenerateNextTargetIndex();
        }

        if (callCountInCycle == targetFireIndex)
        {
            onFireEvent?.Invoke();
            callsSinceLastFire = 0;
            hasFiredBefore = true;
        }
        else
        {
            // Only non-firing calls after a first fire are counted, and the int.MaxValue cap keeps
            // the counter from overflowing.
            if (hasFiredBefore && callsSinceLastFire < int.MaxValue)
            {
                callsSinceLastFire++;
            }
        }

        callCountInCycle++;

        // Wrapping to 0 makes the next call draw a new target.
        if (callCountInCycle >= callsPerCycle)
        {
            callCountInCycle = 0;
        }
    }

    private void GenerateNextTargetIndex()
    {
        int minIndex = 0;

        // 制約条件：残り回数によるインターバルチェック
        if (hasFiredBefore && callsSinceLastFire < minIntervalBetweenFires)
        {
            // Example: with 5 calls per cycle, an interval of 2 and the previous fire on the
            // cycle's last call (callsSinceLastFire is 0), minIndex is 2. The target is then drawn
            // from 2 to 4, so calls 0 and 1 stay silent.
            minIndex = minIntervalBetweenFires - callsSinceLastFire;
            
            // インデックスが上限（callsPerCycle - 1）をオーバーしないように補正
            if (minIndex >= callsPerCycle)
            {
                minIndex = callsPerCycle - 1;
            }
        }

        // 範囲指定のランダム抽選
        targetFireIndex = Random.Range(minIndex, callsPerCycle);
    }

    private void ResetCycleState()
    {
        callCountInCycle = 0;
        callsSinceLastFire = 0;
        targetFireIndex = 0;
    }
}
