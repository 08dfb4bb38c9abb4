/*
 * Defers a transform reset from a Grabbable's release event to the next physics step. The release
 * handler only raises a flag, and only when the release belongs to the linked Grabbable and no
 * hand still holds it; the following FixedUpdate clears the flag and calls the reset component if
 * one is assigned.
 */
using UnityEngine;
using Autohand;

/// <summary>
/// Autohandの Grabbable のリリースイベントを検知し、
/// 次の FixedUpdate のタイミングでリセット処理を実行する。
///
/// AutoHandLinkedTransformReset.ResetToInitialTransform() をリリースイベント内で直接呼ぶと
/// タイミングの競合リスクがあるため、FixedUpdate まで遅延させて整流する。
/// </summary>
public class AutoHandReleaseDeferredController : MonoBehaviour
{
    [Header("Linked AutoHand Grabbable")]
    [SerializeField] private Grabbable linkedGrabbable = null;

    [Header("Optional Linked Components")]
    [SerializeField] private AutoHandLinkedTransformReset transformReset = null;
    [SerializeField] private AutoHandGrabLockController grabLockController = null;

    [Header("Debug")]
    [SerializeField] private bool enableDebugLog = false;

    private bool _pendingRelease = false;

    private void Awake()
    {
        if (linkedGrabbable == null)
        {
            Debug.LogError("[AutoHandReleaseDeferredController] Linked Grabbable is not assigned.", this);
            enabled = false;
            return;
        }

        // Subscribed in Awake and removed in OnDestroy, so releases while the component is
        // disabled still raise the flag, which then waits until FixedUpdate runs again.
        linkedGrabbable.OnReleaseEvent += OnReleased;
    }

    private void OnDestroy()
    {
        if (linkedGrabbable != null)
        {
            linkedGrabbable.OnReleaseEvent -= OnReleased;
        }
    }

    private void OnReleased(Hand hand, Grabbable grabbable)
    {
        if (grabbable != linkedGrabbable)
        {
            return;
        }

        if (linkedGrabbable.IsHeld())
        {
            return;
        }

        _pendingRelease = true;

        if (enableDebugLog)
        {
            Debug.Log("[AutoHandReleaseDeferredController] Release detected. Deferred processing.", this);
        }
    }

    private void FixedUpdate()
    {
        if (!_pendingRelease)
        {
            return;
        }

        // Cleared before the reset call, so several releases before one step cause a single reset.
        _pendingRelease = false;

        if (transformReset != null)
        {
            transformReset.ResetToInitialTransform();
        }

        if (enableDebugLog)
        {
            Debug.Log("[AutoHandReleaseDeferredController] Deferred Reset/Lock executed.", this);
        }
    }
}
