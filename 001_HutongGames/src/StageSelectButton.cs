/*
 * Compares this button's stage index with the manager's current progress index to class the stage
 * as locked, new or cleared, then invokes the matching event. Depending on the auto-load flags, it
 * also starts a delayed load. A load fires the transition-start event first; a coroutine then
 * waits out the delay and asks the manager to load the stage.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

/// <summary>
/// ステージ選択ボタンのロジック。
/// Managerへ通知し、新規ステージの場合は即ロード、
/// クリア済みステージの場合は設定に応じてロードする。
/// さらに演出用のUnityEventを発火させる。
/// </summary>
public class StageSelectButton : MonoBehaviour
{
    [Header("Stage Settings")]
    [Tooltip("このボタンが担当するステージ番号（0=ステージ1, 1=ステージ2...）")]
    [SerializeField] private int _stageIndex;

    [Tooltip("新規ステージ選択時に、自動でシーン遷移を行うか。\nFalseの場合、イベント発火のみ行います（別途「出撃」ボタン等で移動させる場合にOFFにします）。")]
    [SerializeField] private bool _autoLoadOnNew = false;

    [Tooltip("クリア済みステージ選択時に、自動でシーン遷移を行うか。")]
    [SerializeField] private bool _autoLoadOnCleared = true;

    [Header("Transition Settings")]
    [Tooltip("イベント発火からシーン遷移までの待ち時間（秒）")]
    [SerializeField] private float _transitionDelay = 2.0f;

    [Header("Common Events")]
    [Tooltip("自動ロード（遅延含む）が開始される直前に発火する共通イベント（フェードアウト開始、入力ブロックなど）。")]
    [SerializeField] private UnityEvent _onTransitionStart;

    [Header("Interaction Events")]
    [Tooltip("新規（現在の目標）ステージ選択時の演出")]
    [SerializeField] private UnityEvent _onSelectNew;

    [Tooltip("クリア済みステージ選択時の演出")]
    [SerializeField] private UnityEvent _onSelectCleared;

    [Tooltip("ロック中ステージ選択時の演出")]
    [SerializeField] private UnityEvent _onSelectLocked;

    /// <summary>
    /// UIボタンから呼ばれるメソッド。ステージ選択状態を確認し、対応する処理とイベントを実行する。
    /// </summary>
    public void OnSelect()
    {
        // Without the manager singleton the button does nothing, not even the locked event.
        if (AdventureGameManager.Instance == null) return;

        int currentMaxIndex = AdventureGameManager.Instance.GetCurrentIndex();

        // Example with current index 2: stage 3 is locked, stage 2 is new, and stages 0 and 1 are
        // cleared.
        if (_stageIndex > currentMaxIndex)
        {
            Debug.Log($"[StageSelectButton] Stage {_stageIndex} is Locked.");
            _onSelectLocked?.Invoke();
        }
        else if (_stageIndex == currentMaxIndex)
        {
            Debug.Log($"[StageSelectButton] Stage {_stageIndex} is New! (AutoLoad: {_autoLoadOnNew})");
            _onSelectNew?.Invoke();

            if (_autoLoadOnNew)
            {
                TriggerTransition();
            }
        }
        else
        {
            Debug.Log($"[StageSelectButton] Stage {_stageIndex} is Cleared. (AutoLoad: {_autoLoadOnCleared})");
            _onSelectCleared?.Invoke();

            if (_autoLoadOnCleared)
            {
                TriggerTransition();
            }
        }
    }

    /// <summary>
    /// 手動でのステージロード（別途UIの「出撃」ボタン等から呼び出す用）。
    /// UnityEventに登録して呼ぶことで、ディレイをかけてロードする。
    /// </summary>
    public void ManualLoadWithDelay()
    {
        // No lock check runs here, so this loads the stage whatever its progress state.
        TriggerTransition();
    }

    /// <summary>
    /// 共通イベント発火とディレイ処理を走らせるコルーチン開始プロセス
    /// </summary>
    private void TriggerTransition()
    {
        _onTransitionStart?.Invoke();
        StartCoroutine(LoadWithDelayRoutine());
    }

    /// <summary>
    /// ディレイを待ってからの無制限ロード処理
    /// </summary>
    private IEnumerator LoadWithDelayRoutine()
    {
        // With a delay of zero or less, the coroutine reaches the load call without yielding, so
        // the load runs inside StartCoroutine in the same frame.
        if (_transitionDelay > 0f)
        {
            yield return new WaitForSeconds(_transitionDelay);
        }

        // The manager is checked again after the wait; if it is gone, nothing loads.
        if (AdventureGameManager.Instance != null)
        {
            AdventureGameManager.Instance.LoadSpecificStage(_stageIndex);
        }
    }
}
