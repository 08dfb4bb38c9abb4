/*
 * Starts a game-clear sequence by reusing GameOverController. TriggerGameClear can swap in a
 * temporary fade duration, calls TriggerGameOver with the clear message, and adds a one-shot
 * listener to onFadeComplete. When the fade completes, OnFadeCompletedInternal runs the extra
 * Inspector event, restores the saved fade duration and removes its own listener. A flag that is
 * never cleared makes the sequence start at most once per component instance.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// GameOverController を利用して「ゲームクリア」演出を起動するユーティリティ。
/// ワープ（WarpController.onWarpComplete）に接続するだけで、
/// 暗転・UI表示（Retry/Quit）・ユーザー待ちはすべて GameOverController が実行します。
/// </summary>
public class GameClearFlowStarter : MonoBehaviour
{
    [Header("必須参照")]
    [Tooltip("既存の GameOverController を指定。暗転とUI表示、遷移はこの中が担当")]
    public GameOverController gameOverController;

    [Header("クリア時だけフェード秒を一時的に上書き（0以下なら上書きしない）")]
    public float overrideFadeDuration = 0f;

    [Header("ボタン無効化→有効化など、暗転完了後に差し込みたい追加処理（任意）")]
    public UnityEvent onFadeCompletedExtra;

    [Header("デバッグ出力（Inspectorで切替）")]
    public bool enableDebugLog = false;

    [Header("表示メッセージ（未指定なら GameOverController の defaultMessage を使用）")]
    public string clearMessage = "ゲームクリア！";

    private bool _isTriggered = false;
    /// <summary>
    /// The value -1 means nothing is saved. Any value of 0 or more is a saved duration waiting to
    /// be restored.
    /// </summary>
    private float _cachedFadeDuration = -1f;

    /// <summary>
    /// WarpController.onWarpComplete などから呼び出す処理。クリア演出を開始します。
    /// </summary>
    public void TriggerGameClear()
    {
        // The flag is set before the null check on the controller, so a call made while the
        // controller is missing also blocks every later call.
        if (_isTriggered)
        {
            // 同一実行中の多重起動を避ける
            return;
        }
        _isTriggered = true;

        if (gameOverController == null)
        {
            Debug.LogWarning("[GameClearFlowStarter] GameOverController が未割り当てです。処理を中断します。");
            return;
        }

        // フェード秒を一時的に上書き（元の値を退避して、完了後に元に戻す）
        if (overrideFadeDuration > 0f)
        {
            // The original duration is saved only when an override is set. For example, an
            // override of 2 over an original of 1 fades over 2 seconds, and the duration is set
            // back to 1 once the fade completes.
            _cachedFadeDuration = gameOverController.fadeDuration;
            gameOverController.fadeDuration = overrideFadeDuration;
            if (enableDebugLog)
            {
                Debug.Log($"[GameClearFlowStarter] フェード秒を一時的に {(_cachedFadeDuration)} → {overrideFadeDuration} に変更");
            }
        }

        // クリア演出（= TriggerGameOver）を起動
        string msg = string.IsNullOrEmpty(clearMessage) ? "" : clearMessage;
        // A null clearMessage is passed on as an empty string.
        gameOverController.TriggerGameOver(msg);

        // 暗転完了のタイミングに差し込み（=Retry/Quitボタンが有効化される瞬間）
        gameOverController.onFadeComplete.AddListener(OnFadeCompletedInternal);

        if (enableDebugLog)
        {
            Debug.Log("[GameClearFlowStarter] クリア処理を開始しました");
        }
    }

    /// <summary>
    /// 暗転完了タイミングで呼ばれる。ここで差し込み追加処理と後片付けを行う。
    /// </summary>
    private void OnFadeCompletedInternal()
    {
        // 任意の追加処理（Inspector 登録）
        onFadeCompletedExtra?.Invoke();

        if (enableDebugLog)
        {
            Debug.Log("[GameClearFlowStarter] 暗転完了の追加処理を実行しました");
        }

        // フェード秒を元に戻す
        if (_cachedFadeDuration >= 0f)
        {
            // The duration is restored only when one was saved, and the sentinel is then reset so
            // a second completion cannot restore it again.
            gameOverController.fadeDuration = _cachedFadeDuration;
            if (enableDebugLog)
            {
                Debug.Log($"[GameClearFlowStarter] フェード秒を {_cachedFadeDuration} に戻しました");
            }
            _cachedFadeDuration = -1f;
        }

        // 二重登録を避けるため、自分の二回目以降実行を無効化
        gameOverController.onFadeComplete.RemoveListener(OnFadeCompletedInternal);
    }
}
