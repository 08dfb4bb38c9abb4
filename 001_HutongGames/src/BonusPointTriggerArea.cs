/*
 * A diagnostic trigger that only writes logs. It reports its colliders on Awake, then logs each
 * enter and exit, including whether the entering object is targetCollider's GameObject. It changes
 * no game state.
 */
using UnityEngine;

public class BonusPointTriggerArea : MonoBehaviour
{
    [Header("接触判定")]
    public Collider triggerCollider;
    public Collider targetCollider;

    [Header("ログ出力")]
    public bool enableDebugLog = true;

    void Awake()
    {
        // Only when no collider is assigned does it fall back to one on this GameObject and force
        // it into trigger mode; an assigned collider keeps its own isTrigger setting.
        if (triggerCollider == null)
        {
            triggerCollider = GetComponent<Collider>();
            if (triggerCollider != null)
                triggerCollider.isTrigger = true;
        }

        if (enableDebugLog)
        {
            Debug.Log("[Debug] Awake: triggerCollider = " + (triggerCollider ? triggerCollider.name : "NULL"));
            Debug.Log("[Debug] Awake: targetCollider = " + (targetCollider ? targetCollider.name : "NULL"));
        }

        if (triggerCollider == null || targetCollider == null)
        {
            Debug.LogError("[BonusPointTriggerArea] ❌ Colliderの設定が不完全です！");
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (enableDebugLog)
        {
            Debug.Log("[Debug] OnTriggerEnter 発生: other = " + other.name);
            Debug.Log($"[Debug] 比較: other.gameObject == targetCollider.gameObject : {(other.gameObject == targetCollider.gameObject)}");
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (enableDebugLog)
        {
            Debug.Log("[Debug] OnTriggerExit 発生: other = " + other.name);
        }
    }
}
