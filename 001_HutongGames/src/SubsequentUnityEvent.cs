/*
 * Dispatch invokes one event on its first call and another on every later call, until
 * ResetFirstTimeFlag re-arms the first.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 初回実行時と2回目以降で発火するイベントを切り替えるコンポーネント。
/// </summary>
public sealed class SubsequentUnityEvent : MonoBehaviour
{
    [Header("Event Groups")]
    [Tooltip("【1回目のみ】実行されるイベント")]
    [SerializeField] private UnityEvent onFirstTime = new UnityEvent();

    [Tooltip("【2回目以降】ずっと実行されるイベント")]
    [SerializeField] private UnityEvent onSubsequent = new UnityEvent();
    
    [Header("Status")]
    [Tooltip("初回実行が完了しているかどうか")]
    [SerializeField] private bool _isFirstTimeDone = false;

    private void Awake()
    {
        // イベントが設定されていない場合のエラーチェック
        if (onFirstTime == null || onSubsequent == null)
        {
            Debug.LogError($"[SubsequentUnityEvent] UnityEvent is missing on {gameObject.name}");
            enabled = false;
        }
    }

    /// <summary>
    /// 外部からイベントを発火させるメソッド
    /// </summary>
    public void Dispatch()
    {
        if (!_isFirstTimeDone)
        {
            // 初回実行
            _isFirstTimeDone = true;
            onFirstTime.Invoke();
        }
        else
        {
            // 2回目以降実行
            onSubsequent.Invoke();
        }
    }

    /// <summary>
    /// 1回目判定を強制的にリセットし、次の呼び出しを「初回」として扱いたい時に使用
    /// </summary>
    public void ResetFirstTimeFlag()
    {
        _isFirstTimeDone = false;
    }
}
