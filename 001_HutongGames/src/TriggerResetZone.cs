/*
 * Resets the fire lock of each listed dispatcher when that dispatcher's object, or an object under
 * it in the hierarchy, enters this trigger. Awake forces the Collider to be a trigger so that
 * OnTriggerEnter is raised at all.
 */
using UnityEngine;

/// <summary>
/// z_Range (Reset Zone) に適用するコンポーネント
/// プレイヤーがこのゾーンに入ると、指定されたDispatcherのロック状態をリセットして
/// 再び実行できるようにします。
/// </summary>
[RequireComponent(typeof(Collider))]
public class TriggerResetZone : MonoBehaviour
{
    [Header("Reset Settings")]
    [SerializeField]
    [Tooltip("リセット対象のDispatcher（Grab_Colli_tri）をセットしてください")]
    private SpecificTriggerEventDispatcher[] targetDispatchers;

    private void Awake()
    {
        // Colliderがトリガーになっているか念のため確認
        if (TryGetComponent<Collider>(out var col))
        {
            col.isTrigger = true;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (targetDispatchers == null) return;

        foreach (var dispatcher in targetDispatchers)
        {
            // Null entries in the array are skipped rather than stopping the loop.
            if (dispatcher == null) continue;

            // 入ってきたオブジェクト（other）がDispatcher自身か、その子かを判定します
            if (other.gameObject == dispatcher.gameObject || other.transform.IsChildOf(dispatcher.transform))
            {
                dispatcher.ResetFireLock();
            }
        }
    }
}
