/*
 * Swaps the RuntimeAnimatorController of one Animator for an entry of controllerList, picked by
 * index or by asset name, and can later put back the controller it saw first. That original is
 * captured in Awake, or at the first switch if Awake found no Animator. Later switches never
 * overwrite it. Each switch or restore raises its own optional UnityEvent. Every failed
 * precondition returns silently unless debugLog is on.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Animatorの切り替えと復元をUnityイベント経由で行うヘルパー（AnimatorControllerと指定する形）
/// </summary>
public class AnimatorControllerSwitcher : MonoBehaviour
{
    [Header("制御するAnimator")]
    public Animator targetAnimator; // 操作対象のAnimatorコンポーネント

    [Header("切り替え先のAnimatorController")]
    public RuntimeAnimatorController[] controllerList; // 切り替え先Animatorの配列

    [Header("デバッグログ出力")]
    public bool debugLog;

    // 切り替え時の通知イベント（任意アサイン）
    public UnityEvent OnControllerSwitched;
    // 復元時の通知イベント（任意アサイン）
    public UnityEvent OnControllerRestored;

    /// <summary>
    /// Stays set after a restore, so RestoreOriginalController can be called repeatedly.
    /// </summary>
    private RuntimeAnimatorController originalController;

    void Awake()
    {
        // Animator未設定なら何もしない
        if (targetAnimator != null)
            originalController = targetAnimator.runtimeAnimatorController;
            // 現在のAnimatorControllerを保存
    }

    /// <summary>
    /// AnimatorControllerを指定インデックスで切り替える
    /// </summary>
    public void SwitchController(int controllerIndex)
    {
        if (targetAnimator == null)
        {
            if (debugLog) Debug.LogWarning("Animatorが未設定です。");
            return;
        }
        if (controllerList == null || controllerList.Length == 0)
        {
            if (debugLog) Debug.LogWarning("切り替え先AnimatorControllerリストが未設定です。");
            return;
        }
        // Valid indices run from 0 to Length - 1; with three controllers, 3 is rejected.
        if (controllerIndex < 0 || controllerIndex >= controllerList.Length)
        {
            if (debugLog) Debug.LogWarning($"controllerIndex({controllerIndex})が不正です。");
            return;
        }
        // Covers a targetAnimator assigned after Awake; once set, this value is kept across every
        // later switch.
        if (originalController == null)
            originalController = targetAnimator.runtimeAnimatorController;
            // 初回のみ現在のControllerを保存

        targetAnimator.runtimeAnimatorController = controllerList[controllerIndex];
        // Animator本体のControllerを切り替え

        if (debugLog) Debug.Log($"AnimatorControllerを[{controllerIndex}]({controllerList[controllerIndex].name})に切り替えました。");

        // Raised after each successful switch, including a switch to the controller already in
        // place.
        if (OnControllerSwitched != null)
            OnControllerSwitched.Invoke();
            // 切り替え通知イベント発火
    }

    /// <summary>
    /// AnimatorControllerを名前で切り替える
    /// </summary>
    public void SwitchControllerByName(string controllerName)
    {
        if (targetAnimator == null)
        {
            if (debugLog) Debug.LogWarning("Animatorが未設定です。");
            return;
        }
        if (controllerList == null || controllerList.Length == 0)
        {
            if (debugLog) Debug.LogWarning("切り替え先AnimatorControllerリストが未設定です。");
            return;
        }
        // An empty name is rejected before the original is captured.
        if (string.IsNullOrEmpty(controllerName))
        {
            if (debugLog) Debug.LogWarning("controllerNameが空です。");
            return;
        }
        if (originalController == null)
            originalController = targetAnimator.runtimeAnimatorController;

        // Linear scan in array order: null entries are skipped, and the first asset whose name
        // matches exactly is used.
        foreach (var c in controllerList)
        {
            if (c != null && c.name == controllerName)
            {
                targetAnimator.runtimeAnimatorController = c;
                if (debugLog) Debug.Log("AnimatorControllerを[" + controllerName + "]に切り替えました。");
                if (OnControllerSwitched != null)
                    OnControllerSwitched.Invoke();
                return;
            }
        }
        // No match changes nothing and raises no event.
        if (debugLog) Debug.LogWarning("指定された名前のAnimatorControllerが見つかりません: " + controllerName);
    }

    /// <summary>
    /// AnimatorControllerを元に戻す
    /// </summary>
    public void RestoreOriginalController()
    {
        if (targetAnimator == null)
        {
            if (debugLog) Debug.LogWarning("Animatorが未設定です。");
            return;
        }
        // Without a captured original there is nothing to restore, so the Animator keeps its
        // current controller.
        if (originalController == null)
        {
            if (debugLog) Debug.LogWarning("元のAnimatorControllerが保存されていません。");
            return;
        }
        targetAnimator.runtimeAnimatorController = originalController;
        if (debugLog) Debug.Log("AnimatorControllerを元に戻しました。");

        if (OnControllerRestored != null)
            OnControllerRestored.Invoke();
    }
}
