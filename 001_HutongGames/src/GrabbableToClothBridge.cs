/*
 * Subscribes to a Grabbable's grab and release events while enabled and forwards the hand to a
 * ClothGrabManager's OnGrab and OnRelease, dropping the Grabbable argument.
 */
using UnityEngine;
using Autohand;

/// <summary>
/// Autohand の Grabbable イベントを ClothGrabManager に流す専用ブリッジ。
/// 本体 Grabbable / Manager には一切依存せず、結合度を最小に保つ。
/// </summary>
public class GrabbableToClothBridge : MonoBehaviour
{
    [SerializeField] private Grabbable grabbable;
    [SerializeField] private ClothGrabManager manager;

    private void OnEnable()
    {
        // If either reference is missing, nothing is subscribed, and OnDisable skips unsubscribing
        // by the same check.
        if (!grabbable || !manager) return;

        grabbable.OnGrabEvent += OnGrab;
        grabbable.OnReleaseEvent += OnRelease;
    }

    private void OnDisable()
    {
        if (!grabbable || !manager) return;

        grabbable.OnGrabEvent -= OnGrab;
        grabbable.OnReleaseEvent -= OnRelease;
    }

    private void OnGrab(Hand hand, Grabbable grab)
    {
        manager.OnGrab(hand);
    }

    private void OnRelease(Hand hand, Grabbable grab)
    {
        manager.OnRelease(hand);
    }
}
