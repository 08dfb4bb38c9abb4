/*
 * Makes physics ignore contact between this object's collider and one assigned collider for as
 * long as this component is enabled. OnEnable turns the ignore on and OnDisable turns it off
 * through ToggleCollision, which can also be called directly. Awake disables the component if
 * either collider is missing.
 */
using UnityEngine;

/// <summary>
/// 指定した対象のコライダーと、自身のコライダーの衝突判定を無効化
/// </summary>
[RequireComponent(typeof(Collider))]
public class GrabbableCollisionExcluder : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    [Tooltip("衝突を無視させる対象のコライダー")]
    private Collider targetCollider;

    /// <summary>
    /// 自身のコライダーを格納
    /// </summary>
    private Collider _selfCollider;

    private void Awake()
    {
        if (!TryGetComponent(out _selfCollider))
        {
            Debug.LogError($"[{name}] Collider not found.");
            enabled = false;
            return;
        }

        if (targetCollider == null)
        {
            Debug.LogError($"[{name}] Target Collider is not assigned.");
            enabled = false;
            return;
        }
    }

    /// <summary>
    /// Pairing this with OnDisable ties the ignored state to whether the component is enabled.
    /// </summary>
    private void OnEnable()
    {
        // 有効化時に衝突を無視
        ToggleCollision(true);
    }

    private void OnDisable()
    {
        // 無効化時にコライダー衝突判定を有効にする
        ToggleCollision(false);
    }

    /// <summary>
    /// 衝突判定の有効・無効を切り替え
    /// </summary>
    /// <param name="ignore">trueで無視するfalseで無視しない</param>
    public void ToggleCollision(bool ignore)
    {
        if (_selfCollider != null && targetCollider != null)
        {
            // Affects only this one pair of colliders, independent of layer collision settings.
            Physics.IgnoreCollision(_selfCollider, targetCollider, ignore);
        }
    }
}
