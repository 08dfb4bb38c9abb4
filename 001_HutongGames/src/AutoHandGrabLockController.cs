/*
 * Lets a rigidbody move under physics only while its linked grabbable is held, and keeps it
 * kinematic otherwise. Awake locks the body and subscribes to the grabbable's grab and release
 * events. Grabbing unlocks the body, and a release relocks it only when no other hand still holds
 * the object. SetLocked is the one place that flips the kinematic flag and clears motion.
 */
using UnityEngine;
using Autohand;

/// <summary>
/// AutoHandのGrabbableが掴まれている間のみ、
/// 同じオブジェクトのRigidbodyをIsKinematic=falseに切り替えるコントローラー。
/// 未掴み時は自動的にIsKinematic=trueへ戻す。
///
/// 【使用方法】
/// 1. 制御したいオブジェクトにこのスクリプトをAdd
/// 2. 同オブジェクトにRigidbodyとAutoHand Grabbableを設定済みであること
/// 3. Linked Grabbableにオブジェクト自身のGrabbableをInspectorで指定
///
/// 【Inspector設定】
/// - Lock When Not Grabbed：未掴み時にKinematicへ戻す（デフォルトで有効）
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class AutoHandGrabLockController : MonoBehaviour
{
    [Header("Linked AutoHand Grabbable")]
    [SerializeField] private Grabbable linkedGrabbable;

    [Header("Settings")]
    [SerializeField] private bool lockWhenNotGrabbed = true;

    [Header("Debug")]
    [SerializeField] private bool enableDebugLog = false;

    private Rigidbody _rb;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();

        if (linkedGrabbable == null)
        {
            Debug.LogError("[AutoHandGrabLockController] Linked Grabbable is not assigned.", this);
            // Disabling and returning here skips the event subscriptions, so nothing is left to
            // undo in OnDestroy.
            enabled = false;
            return;
        }

        if (lockWhenNotGrabbed)
        {
            // With lockWhenNotGrabbed off, the body keeps its kinematic state from the scene until
            // the first grab.
            SetLocked(true);
        }

        // HandGrabEventを使用（Hand情報を含む）
        linkedGrabbable.OnGrabEvent += OnGrabbed;
        linkedGrabbable.OnReleaseEvent += OnReleased;
    }

    private void OnDestroy()
    {
        if (linkedGrabbable != null)
        {
            linkedGrabbable.OnGrabEvent -= OnGrabbed;
            linkedGrabbable.OnReleaseEvent -= OnReleased;
        }
    }

    /// <summary>
    /// 掴まれた時に呼ばれる
    /// </summary>
    private void OnGrabbed(Hand hand, Grabbable grabbable)
    {
        if (grabbable != linkedGrabbable)
        {
            return;
        }

        SetLocked(false);

        if (enableDebugLog)
        {
            Debug.Log($"[AutoHandGrabLockController] Grabbed: {grabbable.name}", this);
        }
    }

    /// <summary>
    /// 掴みの解除時に呼ばれる
    /// </summary>
    private void OnReleased(Hand hand, Grabbable grabbable)
    {
        if (grabbable != linkedGrabbable)
        {
            return;
        }

        // The releasing hand is skipped when scanning the holders, so with two hands on the
        // object, releasing one leaves it unlocked; only the last release relocks it.
        if (lockWhenNotGrabbed && !IsHeldByOtherHand(hand))
        {
            SetLocked(true);
        }

        if (enableDebugLog)
        {
            Debug.Log($"[AutoHandGrabLockController] Released: {grabbable.name}", this);
        }
    }

    private bool IsHeldByOtherHand(Hand releasingHand)
    {
        foreach (var h in linkedGrabbable.GetHeldBy())
        {
            if (h != null && h != releasingHand)
            {
                return true;
            }
        }
        return false;
    }

    private void SetLocked(bool locked)
    {
        _rb.isKinematic = locked;

        if (locked)
        {
            // Velocities are cleared only when locking, so motion from before the lock is not
            // carried into the next grab.
            _rb.velocity = Vector3.zero;
            _rb.angularVelocity = Vector3.zero;
        }
    }
}
