/*
 * Counts calls to Trigger and fires a UnityEvent the first time the count reaches _targetCount.
 * After that, calls do nothing until ResetCounter clears both the count and the flag.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 指定した回数のトリガーが入力されたら、一度だけイベントを発火するスクリプト
/// </summary>
public class EventCounterTrigger : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField, Range(1, 100)] 
    [Tooltip("イベント発動に必要なトリガー回数")]
    private int _targetCount = 3;

    [Header("Events")]
    [SerializeField]
    [Tooltip("指定回数トリガーされた際に1回だけ発動するイベント")]
    private UnityEvent _onTargetCountReached;

    private int _currentCount = 0;
    private bool _hasTriggered = false;

    /// <summary>
    /// 外部（UnityEvent等）からこのメソッドを呼び出してカウントを加算します
    /// </summary>
    public void Trigger()
    {
        // すでにイベントが発火済みの場合は何もしない
        if (_hasTriggered) return;

        _currentCount++;

        // 目標回数に達したかチェック
        if (_currentCount >= _targetCount)
        {
            _hasTriggered = true; // フラグを立てて再発火を防止
            _onTargetCountReached?.Invoke();
        }
    }

    /// <summary>
    /// カウンターをリセットしたい場合は必要に応じて呼び出してください
    /// </summary>
    public void ResetCounter()
    {
        _currentCount = 0;
        _hasTriggered = false;
    }
}
