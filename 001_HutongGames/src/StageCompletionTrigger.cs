/*
 * Runs a local event and reports this stage's index to the AdventureGameManager singleton,
 * optionally only on the first call.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// ステージ専用クリアトリガー。
/// このスクリプトの対象となるステージ番号を Inspector で設定し、
/// UnityEvent から CompleteStage() を呼ぶだけでクリア処理が完結します。
/// </summary>
public class StageCompletionTrigger : MonoBehaviour
{
    [Header("Stage Definition")]
    [Tooltip("このステージの攻略順番号（0=ステージ1, 1=ステージ2...）\nManagerのリストと必ず一致させること！")]
    [SerializeField] private int _thisStageIndex;

    [Header("Local Feedback")]
    [SerializeField] private UnityEvent _onCompleteLocal;
    [Header("Execution Policy")]
    [SerializeField] private bool _oneShot = true;
    private bool _alreadyProcessed = false;

    /// <summary>
    /// UnityEvent（FirstTimeAction等）からこの引数なしメソッドを呼び出す。
    /// ステージ番号を内部保持しているため渡す必要なし。
    /// </summary>
    public void CompleteStage()
    {
        if (_oneShot && _alreadyProcessed) return;
        // The flag is set on every call, even with _oneShot off, so turning _oneShot on later
        // blocks all calls once any call has run.
        _alreadyProcessed = true;

        Debug.Log($"<color=yellow>[StageCompletionTrigger]</color> CompleteStage() が呼ばれました。通知Index: {_thisStageIndex}");

        // ローカルFX（花火など）
        _onCompleteLocal?.Invoke();

        // Managerへ通知（自身が持つ番号で通知）
        if (AdventureGameManager.Instance != null)
        {
            AdventureGameManager.Instance.CompleteStageAndReturn(_thisStageIndex);
            return;
        }
        Debug.LogError("[StageCompletionTrigger] AdventureGameManager が見つかりません！");
    }
}
