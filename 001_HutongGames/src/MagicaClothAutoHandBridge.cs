/*
 * Turns the listed MagicaCloth components off while either hand holds the given Autohand
 * Grabbable, and back on once both hands are empty. Grab and release events are mapped to left or
 * right through a HandIdentity component on the hand, and hands without one are ignored. Disabling
 * this component unsubscribes from the events, clears both hand flags and re-enables the cloths.
 */
using UnityEngine;
using MagicaCloth2;

public class MagicaClothAutoHandBridge : MonoBehaviour
{
    [Header("Target")]
    [SerializeField, Tooltip("この Grabbable が掴まれたら Cloth を制御する")]
    Autohand.Grabbable grabbable;

    [SerializeField, Tooltip("ON / OFF したい MagicaCloth を明示的に指定（階層は自由）")]
    MagicaCloth[] magicaCloths;

    [Header("Hand State")]
    bool leftGrabbing;
    bool rightGrabbing;

    void OnEnable()
    {
        // Without a Grabbable, nothing is subscribed, so the cloths keep whatever state they have.
        if (!grabbable)
        {
            Debug.LogError($"{name}: Grabbable が設定されていません");
            return;
        }

        grabbable.OnGrabEvent += OnGrab;
        grabbable.OnReleaseEvent += OnRelease;
    }

    void OnDisable()
    {
        if (grabbable)
        {
            grabbable.OnGrabEvent -= OnGrab;
            grabbable.OnReleaseEvent -= OnRelease;
        }

        leftGrabbing = false;
        rightGrabbing = false;

        SetMagica(true);
    }

    void OnGrab(Autohand.Hand hand, Autohand.Grabbable grabbed)
    {
        var identity = hand.GetComponent<HandIdentity>();
        if (!identity) return;

        SetHandState(identity.handType, true);
    }

    void OnRelease(Autohand.Hand hand, Autohand.Grabbable grabbed)
    {
        var identity = hand.GetComponent<HandIdentity>();
        if (!identity) return;

        SetHandState(identity.handType, false);
    }

    /// <summary>
    /// Any hand type other than Left is recorded as right.
    /// </summary>
    void SetHandState(HandIdentity.HandType type, bool grabbing)
    {
        if (type == HandIdentity.HandType.Left)
            leftGrabbing = grabbing;
        else
            rightGrabbing = grabbing;

        UpdateMagicaState();
    }

    void UpdateMagicaState()
    {
        // Example: if the left hand releases while the right still holds, bothEmpty is false and
        // the cloths stay off.
        bool bothEmpty = !leftGrabbing && !rightGrabbing;
        SetMagica(bothEmpty);
    }

    void SetMagica(bool enable)
    {
        foreach (var cloth in magicaCloths)
        {
            if (cloth) cloth.enabled = enable;
        }
    }
}
