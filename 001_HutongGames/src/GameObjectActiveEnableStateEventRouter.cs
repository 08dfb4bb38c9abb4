/*
 * Routes a one-shot check of another GameObject's active state to one of two UnityEvents. Each
 * ExecuteCheck call reads the target's activeInHierarchy at that moment and invokes onActiveEvents
 * or onInactiveEvents, with nothing polled in between. SetTarget swaps the object that later
 * checks read.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameObjectActiveEnableStateEventRouter : MonoBehaviour
{
    [Header("判定対象")]
    [Tooltip("ON/OFFを判定したいターゲットGameObject")]
    [SerializeField] private GameObject targetObject;

    [Header("イベント設定")]
    [Tooltip("ターゲットが アクティブ(ON) の時に実行されるイベント")]
    public UnityEvent onActiveEvents;
    
    [Tooltip("ターゲットが 非アクティブ(OFF) の時に実行されるイベント")]
    public UnityEvent onInactiveEvents;

    [Header("デバッグ")]
    [Tooltip("実行時にログを出力するか")]
    public bool enableDebugLog = false;

    /// <summary>
    /// 現在の状態を判定し、対応するイベントを実行します
    /// 別のオブジェクトのイベント等からこのメソッドを呼ぶことで「判定タイム」が始まります
    /// </summary>
    public void ExecuteCheck()
    {
        // ターゲットが設定されていない場合の安全対策
        if (targetObject == null)
        {
            if (enableDebugLog)
            {
                Debug.LogWarning($"[ActiveStateRouter] ターゲットGameObjectが未設定です ({gameObject.name})", this);
            }
            return;
        }

        // 実行時にその瞬間の状態を取得（遅延・常時監視なし）
        bool isActive = targetObject.activeInHierarchy;

        if (enableDebugLog)
        {
            Debug.Log($"[ActiveStateRouter] Check: '{targetObject.name}' is {(isActive ? "<color=green>ACTIVE</color>" : "<color=red>INACTIVE</color>")}", this);
        }

        // 判定結果に応じて分岐実行
        if (isActive)
        {
            onActiveEvents?.Invoke();
        }
        else
        {
            // Also reached when the target's own flag is on but a parent is off, because the check
            // reads activeInHierarchy rather than activeSelf.
            onInactiveEvents?.Invoke();
        }
    }

    /// <summary>
    /// Inspectorまたは他のイベントからターゲットを動的に変更する場合の予備メソッド
    /// </summary>
    public void SetTarget(GameObject newTarget)
    {
        // Null is accepted here; the next ExecuteCheck then returns early with the optional
        // warning and fires neither event.
        targetObject = newTarget;
    }
}
