/*
 * Switches one target GameObject on or off from UnityEvent-style calls. Toggle flips the target's
 * own active flag, while SetActiveOn and SetActiveOff both go through SetActiveInternal, which
 * skips a target already in the requested state. Every entry point does nothing but an optional
 * warning when no target is assigned.
 */
using UnityEngine;

public class GameObjectToggleByEvent : MonoBehaviour
{
    [Header("トグル対象のGameObject")]
    [SerializeField] private GameObject targetObject;

    [Header("デバッグ設定")]
    [SerializeField] private bool enableDebugLog = false;

    /// <summary>
    /// ExtendedEventTrigger / UnityEventから呼び出される用（現在の反転）
    /// </summary>
    public void Toggle()
    {
        if (targetObject == null)
        {
            if (enableDebugLog)
            {
                Debug.LogWarning("[GameObjectToggleByEvent] targetObject が未設定です。", this);
            }
            return;
        }

        // activeSelf is the object's own flag, so a target under an inactive parent still has its
        // flag flipped even though it stays hidden.
        bool isActive = targetObject.activeSelf;
        targetObject.SetActive(!isActive);

        if (enableDebugLog)
        {
            Debug.Log($"[GameObjectToggleByEvent] {targetObject.name} を {(!isActive ? "有効化" : "無効化")} しました。", this);
        }
    }

    /// <summary>
    /// ExtendedEventTrigger / UnityEventから呼び出す強制ON
    /// </summary>
    public void SetActiveOn()
    {
        SetActiveInternal(true);
    }

    /// <summary>
    /// ExtendedEventTrigger / UnityEventから呼び出す強制OFF
    /// </summary>
    public void SetActiveOff()
    {
        SetActiveInternal(false);
    }

    /// <summary>
    /// Unlike Toggle, this path logs only when the state really changes, because an unchanged
    /// target returns before SetActive and the log.
    /// </summary>
    private void SetActiveInternal(bool state)
    {
        if (targetObject == null)
        {
            if (enableDebugLog)
            {
                Debug.LogWarning("[GameObjectToggleByEvent] targetObject が未設定です。", this);
            }
            return;
        }

        if (targetObject.activeSelf == state)
        {
            // すでに目標状態なので処理を省略
            return;
        }

        targetObject.SetActive(state);
        if (enableDebugLog)
        {
            Debug.Log($"[GameObjectToggleByEvent] {targetObject.name} を {(state ? "有効化" : "無効化")} しました。", this);
        }
    }
}
