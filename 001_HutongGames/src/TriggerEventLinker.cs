/*
 * Lets other code raise fake enter and exit events on a TriggerUnityEvent for a given GameObject,
 * with no physics contact needed. ForceTriggerEnter and ForceTriggerExit both pass the initiator
 * through IsValidExecution. They then raise this component's own UnityEvent and hand the
 * initiator's Collider to the target's ForceTriggerEnterByCollider or ForceTriggerExitByCollider.
 * Awake has to find the target first.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 任意のオブジェクトから「指定したGameObjectが入った」「はなれた」というダミーイベントを強制発火させるコンポーネント。
/// 引数として渡された GameObject が targetComponent の管理リストに含まれているか判定し、
/// 擬似的にコライダーのイベントを発生させます。
/// </summary>
public class TriggerEventLinker : MonoBehaviour
{
    [Header("■ 連携対象")]
    [SerializeField]
    [Tooltip("制御対象とする TriggerUnityEvent コンポーネント")]
    private TriggerUnityEvent targetComponent;

    [Header("■ 設定")]
    [SerializeField]
    [Tooltip("強制実行時、targetColliders のリストに含まれているかチェックするか")]
    private bool checkTargetValidity = true;

    [Header("■ Linker 独自のイベント (GameObject = 実行主体)")]
    /// <summary>
    /// 強制突入が行われたときに呼ばれるイベント。引数に ForceTriggerEnter が呼ばれた GameObject が渡されます。
    /// </summary>
    public UnityEvent<GameObject> onForceEntered;

    /// <summary>
    /// 強制退出が行われたときに呼ばれるイベント。引数に ForceTriggerExit が呼ばれた GameObject が渡されます。
    /// </summary>
    public UnityEvent<GameObject> onForceExited;

    /// <summary>
    /// When no target is assigned, falls back to a TriggerUnityEvent on the same GameObject. If
    /// none is found the component is disabled, but public methods can still be called;
    /// IsValidExecution's null check then rejects them.
    /// </summary>
    private void Awake()
    {
        if (targetComponent == null)
        {
            if (!TryGetComponent(out targetComponent))
            {
                Debug.LogError($"[{name}] TriggerUnityEvent が見つかりません。");
                enabled = false;
                return;
            }
        }
    }

    /// <summary>
    /// 指定したGameObjectが入ったことを強制発火させます。
    /// </summary>
    /// <param name="initiator">擬似的に入ってきたとみなすGameObject</param>
    public void ForceTriggerEnter(GameObject initiator)
    {
        if (!IsValidExecution(initiator)) 
        {
            return;
        }

        Debug.Log($"[TriggerEventLinker] ({name}) ForceTriggerEnter: {initiator.name}");
        // The linker's own event fires before the Collider check. Listeners therefore hear about
        // the initiator even when it has no Collider and the target receives nothing.
        onForceEntered?.Invoke(initiator);

        // The target only accepts a Collider, so an initiator without one gets just the warning
        // below.
        if (initiator.TryGetComponent(out Collider collider))
        {
            Debug.Log($"[TriggerEventLinker] ({name}) -> ForceTriggerEnterByCollider: {collider.name}");
            targetComponent.ForceTriggerEnterByCollider(collider);
        }
        else
        {
            Debug.LogWarning($"[TriggerEventLinker] ({name}) ForceTriggerEnter: {initiator.name} に Collider がありません");
        }
    }

    /// <summary>
    /// 指定したGameObjectがはなれたことを強制発火させます。
    /// </summary>
    /// <param name="initiator">擬似的にはなれたとみなすGameObject</param>
    public void ForceTriggerExit(GameObject initiator)
    {
        if (!IsValidExecution(initiator)) 
        {
            return;
        }

        Debug.Log($"[TriggerEventLinker] ({name}) ForceTriggerExit: {initiator.name}");
        onForceExited?.Invoke(initiator);

        // As in ForceTriggerEnter, onForceExited has already fired by the time a missing Collider
        // is found.
        if (initiator.TryGetComponent(out Collider collider))
        {
            Debug.Log($"[TriggerEventLinker] ({name}) -> ForceTriggerExitByCollider: {collider.name}");
            targetComponent.ForceTriggerExitByCollider(collider);
        }
        else
        {
            Debug.LogWarning($"[TriggerEventLinker] ({name}) ForceTriggerExit: {initiator.name} に Collider がありません");
        }
    }

    /// <summary>
    /// Returns false when the target is missing or disabled, or when the initiator is null. With
    /// checkTargetValidity on, the initiator must also equal one entry of targetColliders. A null
    /// or empty list skips that check, so any initiator passes.
    /// </summary>
    private bool IsValidExecution(GameObject initiator)
    {
        if (targetComponent == null || !targetComponent.enabled)
        {
            return false;
        }

        if (initiator == null)
        {
            return false;
        }

        if (checkTargetValidity && targetComponent.targetColliders != null && targetComponent.targetColliders.Count > 0)
        {
            bool isValid = false;
            // Linear scan that stops at the first match. Duplicate entries make no difference.
            for (int i = 0; i < targetComponent.targetColliders.Count; i++)
            {
                if (targetComponent.targetColliders[i] == initiator)
                {
                    isValid = true;
                    break;
                }
            }

            if (!isValid)
            {
                return false;
            }
        }

        return true;
    }
}
