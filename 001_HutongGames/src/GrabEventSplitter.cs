/*
 * Splits one Grabbable's grab and release events into left and right UnityEvents, choosing the
 * side by which of two colliders' bounds centers the grabbing hand is closer to. ProcessGrab
 * records each new hand's side in _handTracker. ProcessRelease finds the tracked hand that has
 * left the held list, fires that side's release event and forgets the hand. Both methods must be
 * wired to the Grabbable's events, and disabling clears all tracked hands.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Autohand;

/// <summary>
/// 単一のGrabbableから発生するイベントを、持ち手のColliderに基づいて
/// 左手（Left）と右手（Right）の2つの独立したチャンネルに振り分けるSplitter
/// </summary>
[RequireComponent(typeof(Grabbable))]
public class GrabEventSplitter : MonoBehaviour
{
    [Header("L-Side Events")]
    [SerializeField] private UnityEvent onGrabLeft;
    [SerializeField] private UnityEvent onReleaseLeft;

    [Header("R-Side Events")]
    [SerializeField] private UnityEvent onGrabRight;
    [SerializeField] private UnityEvent onReleaseRight;

    [Header("Target Colliders")]
    [SerializeField] private Collider leftCollider;
    [SerializeField] private Collider rightCollider;

    private Grabbable _grabbable;
    
    // 1: Left, 2: Right
    private readonly Dictionary<Hand, int> _handTracker = new Dictionary<Hand, int>(2);

    private const int SIDE_LEFT = 1;
    private const int SIDE_RIGHT = 2;

    private void Awake()
    {
        if (!TryGetComponent(out _grabbable) || leftCollider == null || rightCollider == null)
        {
            // With no Grabbable or a missing collider, the component disables itself.
            enabled = false;
        }
    }

    /// <summary>
    /// このメソッドを Grabbable の Grab Event に登録する
    /// どちらの手で掴んだか判定し、専用のUnityEventを発火させます
    /// </summary>
    public void ProcessGrab()
    {
        var heldHands = _grabbable.GetHeldBy();
        if (heldHands == null || heldHands.Count == 0) return;

        // The last entry of GetHeldBy is taken as the hand that just grabbed.
        Hand grabbingHand = heldHands[heldHands.Count - 1];

        // A hand already tracked is skipped, so a repeated grab event does not fire a second side
        // event.
        if (_handTracker.ContainsKey(grabbingHand)) return;

        // Squared distances compare the same as real ones. A hand 0.1 from the left center and 0.3
        // from the right gives 0.01 against 0.09, so it counts as left; ties go right.
        float distLeft = (grabbingHand.transform.position - leftCollider.bounds.center).sqrMagnitude;
        float distRight = (grabbingHand.transform.position - rightCollider.bounds.center).sqrMagnitude;

        if (distLeft < distRight)
        {
            _handTracker[grabbingHand] = SIDE_LEFT;
            onGrabLeft?.Invoke();
        }
        else
        {
            _handTracker[grabbingHand] = SIDE_RIGHT;
            onGrabRight?.Invoke();
        }
    }

    /// <summary>
    /// このメソッドを Grabbable の Release Event に登録する
    /// ドロップされた側に合致する、離れたイベントを発火させます
    /// </summary>
    public void ProcessRelease()
    {
        var currentHands = _grabbable.GetHeldBy();

        Hand releasedHand = null;
        // The hand is found only if GetHeldBy no longer lists it when ProcessRelease runs;
        // otherwise nothing fires and it stays tracked.
        foreach (var hand in _handTracker.Keys)
        {
            if (!currentHands.Contains(hand))
            {
                releasedHand = hand;
                break;
            }
        }

        if (releasedHand != null)
        {
            int side = _handTracker[releasedHand];
            if (side == SIDE_LEFT) onReleaseLeft?.Invoke();
            else if (side == SIDE_RIGHT) onReleaseRight?.Invoke();

            _handTracker.Remove(releasedHand);
        }
    }

    private void OnDisable()
    {
        _handTracker.Clear();
    }
}
