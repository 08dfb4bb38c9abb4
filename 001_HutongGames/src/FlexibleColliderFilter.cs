/*
 * Logs, for each trigger entry or collision start, whether the other object lies under
 * commonParent or under any of the additional parents. It only logs the result and does not change
 * or block the physics contact.
 */
using UnityEngine;

public class FlexibleColliderFilter : MonoBehaviour
{
    [Header("共通の親（子と孫まで許可）")]
    public Transform commonParent;

    [Header("追加で許可する親オブジェクト（複数指定可）")]
    public Transform[] additionalAllowedParents;

    /// <summary>
    /// IsChildOf is true for the parent itself and for descendants at any depth, so the whole
    /// subtree passes. Checks run in order and stop at the first match.
    /// </summary>
    private bool IsAllowed(Transform target)
    {
        // 共通の親判定
        if (commonParent != null && target.IsChildOf(commonParent))
            return true;

        // 追加の親判定
        foreach (var parent in additionalAllowedParents)
        {
            if (parent != null && target.IsChildOf(parent))
                return true;
        }

        return false;
    }

    // OnTriggerEnter用
    void OnTriggerEnter(Collider other)
    {
        if (IsAllowed(other.transform))
        {
            Debug.Log($"[FlexibleFilter] 許可: {other.name}");
        }
        else
        {
            Debug.Log($"[FlexibleFilter] 無視: {other.name}");
        }
    }

    // OnCollisionEnter用
    void OnCollisionEnter(Collision collision)
    {
        // Collision contacts use the same allow check as triggers, applied to the transform the
        // Collision reports.
        if (IsAllowed(collision.transform))
        {
            Debug.Log($"[FlexibleFilter] 許可: {collision.gameObject.name}");
        }
        else
        {
            Debug.Log($"[FlexibleFilter] 無視: {collision.gameObject.name}");
        }
    }
}
