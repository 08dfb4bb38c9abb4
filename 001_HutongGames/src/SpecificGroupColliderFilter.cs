/*
 * Classifies each trigger or collision contact by whether the other object belongs to groupA or
 * groupB, and only logs the result; neither handler changes the physics outcome.
 */
using UnityEngine;

public class SpecificGroupColliderFilter : MonoBehaviour
{
    [Header("許可する親オブジェクトA")]
    public Transform groupA;

    [Header("許可する親オブジェクトB")]
    public Transform groupB;

    // 指定グループに属するか判定する関数
    private bool IsAllowed(Transform target)
    {
        // IsChildOf is also true when target is the group Transform itself; a null group is
        // skipped, so with both unset every contact is logged as ignored.
        if (groupA != null && target.IsChildOf(groupA))
            return true;
        if (groupB != null && target.IsChildOf(groupB))
            return true;

        return false;
    }

    // OnTriggerEnter で接触判定
    private void OnTriggerEnter(Collider other)
    {
        if (IsAllowed(other.transform))
        {
            // 指定グループなら許可
            Debug.Log("[Filter] 許可: " + other.name);
        }
        else
        {
            // 指定グループ以外は無視
            Debug.Log("[Filter] 無視: " + other.name);
        }
    }

    // OnCollisionEnter で接触判定（物理衝突の場合）
    private void OnCollisionEnter(Collision collision)
    {
        if (IsAllowed(collision.transform))
        {
            // 指定グループなら許可
            Debug.Log("[Filter] 許可: " + collision.gameObject.name);
        }
        else
        {
            // 指定グループ以外は無視
            Debug.Log("[Filter] 無視: " + collision.gameObject.name);
        }
    }
}
