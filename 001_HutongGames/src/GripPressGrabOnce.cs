/*
 * Turns each performed event of an Input System action into at most one Hand.Grab() call on an
 * Auto Hand hand, and skips the call while the hand already holds something. The callback is
 * attached in OnEnable and detached in OnDisable, so it fires only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Autohand;

/// <summary>
/// Gripボタンを押した瞬間だけHand.Grab()を1回呼ぶ。
/// 手が掴んでいる物がある場合は何もしない。
/// </summary>
public class GripPressGrabOnce : MonoBehaviour
{
    [Header("Auto Hand")]
    public Hand hand; // HandRight / HandLeft

    [Header("Input")]
    public InputActionReference gripPressAction;

    [Header("Debug")]
    public bool debugLog = false;

    void OnEnable()
    {
        if (gripPressAction?.action != null)
        {
            gripPressAction.action.performed += OnGripPerformed;
            // The action is switched on here if nothing else has enabled it, since performed never
            // fires on a disabled action; OnDisable leaves it enabled.
            if (!gripPressAction.action.enabled)
                gripPressAction.action.Enable();
        }
    }

    void OnDisable()
    {
        if (gripPressAction?.action != null)
            gripPressAction.action.performed -= OnGripPerformed;
    }

    void OnGripPerformed(InputAction.CallbackContext ctx)
    {
        if (hand == null) return;

        // すでに掴んでいる物がある場合は止める
        if (hand.GetHeld() != null)
            return;

        hand.Grab();

        if (debugLog)
            Debug.Log($"[GripPressGrabOnce] Grab() called on {hand.name}", this);
    }
}
