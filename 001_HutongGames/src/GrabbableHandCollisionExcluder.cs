/*
 * Switches ignored collisions between this object's collider and every assigned collider, such as
 * hand colliders, but only when ToggleCollision is called; nothing is applied on enable or
 * disable.
 */
using UnityEngine;

/// <summary>
/// 指定したコライダー配列と自身のコライダーの衝突判定を無効化
/// </summary>
[RequireComponent(typeof(Collider))]
public class GrabbableHandCollisionExcluder : MonoBehaviour
{
    [Header("Collision Settings")]
    [SerializeField]
    [Tooltip("衝突を無視させる対象（左手・右手など）のコライダー配列")]
    private Collider[] targetColliders;

    /// <summary>
    /// 自身が持つコライダー
    /// </summary>
    private Collider _selfCollider;

    private void Awake()
    {
        if (!TryGetComponent(out _selfCollider))
        {
            Debug.LogError($"[{name}] self Collider not found.");
            enabled = false;
            return;
        }

        if (targetColliders == null || targetColliders.Length == 0)
        {
            // Missing targets only warn: the component stays enabled, and ToggleCollision then
            // does nothing.
            Debug.LogWarning($"[{name}] Target Colliders are not assigned.");
        }
    }

    /// <summary>
    /// 特定のタイミング(ソケットを掴んだ時など)で衝突を切り替える場合のメソッド
    /// </summary>
    /// <param name="ignore">trueで無視, falseで無視を解除</param>
    public void ToggleCollision(bool ignore)
    {
        if (_selfCollider == null || targetColliders == null) return;

        foreach (var col in targetColliders)
        {
            // Null entries in the array are skipped.
            if (col != null)
            {
                Physics.IgnoreCollision(_selfCollider, col, ignore);
            }
        }
    }
}
