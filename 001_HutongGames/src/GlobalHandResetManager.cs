/*
 * Central hub that fans out hand-release requests to whatever listeners are wired up in the
 * Inspector, optionally followed by a second event that carries a TeleportTarget. Both public
 * methods invoke the release event first, and only ExecuteResetAndTeleport then passes its
 * argument on to the post-reset event, so listeners there run after the release listeners have
 * returned.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// AutoHand のハンドをリセットするためのイベントを一元管理するクラス。
/// インスペクターから UnityEvent を通じて任意のハンドリリース処理（左右ハンドの手放しなど）を登録できます。
/// </summary>
[DisallowMultipleComponent]
public class GlobalHandResetManager : MonoBehaviour
{
    [Header("Hand Reset Configuration")]
    [Tooltip("手の状態をリセットするためのイベント。AutoHand の Hand.Release() または Unsqueeze() を左右登録してください。")]
    [SerializeField] private UnityEvent _onHandResetRequested = new UnityEvent();

    /// <summary>
    /// Listeners here run only from ExecuteResetAndTeleport, after the release event.
    /// </summary>
    [Header("Chained Actions (e.g., Teleport)")]
    [Tooltip("手放し処理の直後に実行される後続イベント。テレポート処理を行うメソッドなどを登録します。")]
    [SerializeField] private UnityEvent<TeleportTarget> _onPostResetTeleport = new UnityEvent<TeleportTarget>();

    private void Awake()
    {
        // Disabling the component doesn't stop the public methods from being called.
        if (_onHandResetRequested == null)
        {
            Debug.LogError("[GlobalHandResetManager] _onHandResetRequested is null.", this);
            enabled = false;
        }
    }

    /// <summary>
    /// 手放し処理のみを単独実行します。
    /// UnityEvent から呼び出す場合は、この引数なし関数を呼び出してください。
    /// </summary>
    public void ExecuteResetOnly()
    {
        _onHandResetRequested?.Invoke();
    }

    /// <summary>
    /// 手放し処理を実行した直後に、テレポート関数を呼び出すチェーン関数です。
    /// 引数に渡された targetData を後続イベント（_onPostResetTeleport）へ受け渡します。
    /// </summary>
    /// <param name="targetData">テレポート移動の指示データ</param>
    public void ExecuteResetAndTeleport(TeleportTarget targetData)
    {
        // 1. まず手放し処理を実行
        _onHandResetRequested?.Invoke();

        // 2. 手放し直後にテレポートイベントをチェーンして呼び出す
        _onPostResetTeleport?.Invoke(targetData);
    }
}
