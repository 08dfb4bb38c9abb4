/*
 * Counts IncrementAndCheck calls and fires _onTargetReached when the count reaches a target, then
 * resets the count and sets a new target. In Fixed mode the target is always _requiredCount. In
 * RandomRange mode it is drawn again in Awake, after each firing and on every ResetCounter call.
 */
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class SequentialEventTrigger : MonoBehaviour
{
    private enum TriggerMode 
    { 
        Fixed,
        RandomRange
    }
    
    [Header("Settings")]
    [Tooltip("実行モードを選択: Fixed(固定回数), RandomRange(範囲内ランダム)")]
    [SerializeField] 
    private TriggerMode _mode;
    
    [Tooltip("Fixedモードで使用する発火までの回数")]
    [SerializeField, Range(1, 100)] 
    private int _requiredCount = 3;
    
    [Tooltip("RandomRangeモードで使用する最小回数(Inclusive)")]
    [SerializeField] 
    private int _minRandomCount = 3;
    
    [Tooltip("RandomRangeモードで使用する最大回数(Exclusive)")]
    [SerializeField] 
    private int _maxRandomCount = 7;

    [Header("Events")]
    [Tooltip("カウントが目標値に到達した際に発火するイベント")]
    [SerializeField]
    private UnityEvent _onTargetReached;

    private int _currentCounter;
    /// <summary>
    /// Re-rolled after every firing, so in RandomRange mode each round can need a different number
    /// of calls.
    /// </summary>
    private int _currentTarget;

    private void Awake()
    {
        if (_onTargetReached == null)
        {
            Debug.LogError($"_onTargetReached is null on {gameObject.name}.");
            enabled = false;
            return;
        }

        InitializeTarget();
    }

    public void IncrementAndCheck()
    {
        _currentCounter++;

        // For example, with a target of 3, the third call fires the event and resets, and the next
        // round counts from zero.
        if (_currentCounter >= _currentTarget)
        {
            _onTargetReached.Invoke();
            // ResetCounter also picks a new target; calling it from outside discards progress in
            // the current round.
            ResetCounter();
        }
    }

    public void ResetCounter()
    {
        _currentCounter = 0;
        InitializeTarget();
    }

    private void InitializeTarget()
    {
        if (_mode == TriggerMode.Fixed)
        {
            _currentTarget = _requiredCount;
        }
        else
        {
            // Random.Range(min, max) は intの場合 max を含まない(maxExclusive)ため、
            // Tooltipの記載(Inclusive/Exclusive)どおりに下限・上限がそのまま使用可能
            _currentTarget = Random.Range(_minRandomCount, _maxRandomCount);
        }
    }
}
