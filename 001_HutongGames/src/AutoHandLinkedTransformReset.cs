/*
 * Returns a grabbable object to the pose it had at startup when the last hand lets go of it. Awake
 * resolves the target transform and rigidbody, records the target's local pose under its starting
 * parent, and subscribes to the grabbable's release event. A release that leaves the object unheld
 * calls ResetToInitialTransform, which other scripts can also call directly. That method stops
 * motion, rebuilds the world pose from the saved parent and raises onResetExecuted.
 */
using UnityEngine;
using Autohand;
using UnityEngine.Events;

/// <summary>
/// AutoHandのGrabbableが離された時に、同じオブジェクトのTransformを初期位置に戻すスクリプト。
/// ポケットに入れたり、机の置物など「一定の場所に戻したい掴めるオブジェクト」に使用。
///
/// 【使用方法】
/// 1. 戻したいオブジェクトにこのスクリプトをAdd
/// 2. 同オブジェクトにAutoHand Grabbableが設定済みであること
/// 3. Linked Grabbableにオブジェクト自身のGrabbableをInspectorで指定
/// 4. 開始時の位置・回転に自動的に戻ります
///
/// 【Inspector設定】
/// - Reset Position：戻す際に初期位置に戻すか
/// - Reset Rotation：戻す際に初期回転に戻すか
///
/// 【物理計算リセット機能】
/// Kinematicを変更せずに、以下の機能を使用できます：
/// - Reset Velocity：速度と角速度をリセット
/// - Force Sleep：Reset Velocity有効時にRigidbody.Sleep()を呼んで物理計算を停止
///
/// 【他のスクリプトからの復元】
/// ResetToInitialTransform()メソッドを呼び出すことで、
/// 他のスクリプトからも復元できます。
/// </summary>
public class AutoHandLinkedTransformReset : MonoBehaviour
{
    [Header("Linked AutoHand Grabbable")]
    [Tooltip("連携する Grabbable を明示的に指定")]
    [SerializeField] private Grabbable linkedGrabbable;

    [Header("Reset Options")]
    [SerializeField] private bool resetPosition = true;
    [SerializeField] private bool resetRotation = true;

    [Header("Physics Reset (Kinematic変更なし)")]
    [SerializeField] private bool resetVelocity = true;
    [SerializeField] private bool forceSleep = true;

    [Header("Reset Target")]
    [SerializeField] private Transform resetTarget;
    [SerializeField] private Rigidbody targetRigidbody;

    [Header("Events")]
    [SerializeField] private UnityEvent onResetExecuted;

    [Header("Debug")]
    [SerializeField] private bool enableDebugLog = false;

    private Vector3 _initialPosition;
    private Quaternion _initialRotation;
    private Transform _initialParent;

    private void Awake()
    {
        if (linkedGrabbable == null)
        {
            Debug.LogError("[AutoHandLinkedTransformReset] Linked Grabbable is not assigned.", this);
            enabled = false;
            return;
        }

        if (resetTarget == null)
        {
            // Without an explicit target the component resets its own object, and the rigidbody is
            // looked up on that target; if none is found, the velocity and sleep steps are
            // skipped.
            resetTarget = transform;
        }

        if (targetRigidbody == null)
        {
            targetRigidbody = resetTarget.GetComponent<Rigidbody>();
        }

        // Position and rotation are captured once in Awake relative to the starting parent, so the
        // target returns to its spot on that parent even after the parent moves.
        _initialParent = resetTarget.parent;
        _initialPosition = resetTarget.localPosition;
        _initialRotation = resetTarget.localRotation;

        linkedGrabbable.OnReleaseEvent += OnGrabReleased;

        if (enableDebugLog)
        {
            Debug.Log($"[AutoHandLinkedTransformReset] Linked to Grabbable: {linkedGrabbable.name}");
        }
    }

    private void OnDestroy()
    {
        if (linkedGrabbable != null)
        {
            linkedGrabbable.OnReleaseEvent -= OnGrabReleased;
        }
    }

    private void OnGrabReleased(Hand hand, Grabbable grabbable)
    {
        if (enableDebugLog)
        {
            Debug.Log($"[AutoHandLinkedTransformReset] OnRelease fired from {grabbable.name}");
        }

        // A release by one hand while another still holds the object does nothing, so the reset
        // happens only on the final release.
        if (linkedGrabbable.IsHeld())
        {
            return;
        }

        ResetToInitialTransform();
    }

    /// <summary>
    /// このオブジェクト（resetTarget）のTransformを初期位置に即座に復元する。
    /// 外部スクリプトからの呼び出しにも対応。
    /// Kinematicは変更せず、Velocity リセットと Sleep のみ実行。
    /// </summary>
    public void ResetToInitialTransform()
    {
        if (targetRigidbody != null && resetVelocity)
        {
            // Motion is cleared before the pose is written, so the body does not keep drifting
            // away from the restored spot; Sleep then leaves it idle until something wakes it.
            targetRigidbody.velocity = Vector3.zero;
            targetRigidbody.angularVelocity = Vector3.zero;

            if (forceSleep)
            {
                targetRigidbody.Sleep();
            }
        }

        if (resetPosition)
        {
            // For example, a parent at (10,0,0) with no rotation or scale and a saved local
            // position of (1,0,0) gives (11,0,0), and after the parent moves to (20,0,0) it gives
            // (21,0,0). Only the world pose is set; the target is not reparented.
            resetTarget.position = _initialParent != null ? _initialParent.TransformPoint(_initialPosition) : _initialPosition;
        }

        if (resetRotation)
        {
            resetTarget.rotation = _initialParent != null ? _initialParent.rotation * _initialRotation : _initialRotation;
        }

        // The event fires on every call, even when both the position and rotation resets are
        // turned off.
        onResetExecuted?.Invoke();

        if (enableDebugLog)
        {
            Debug.Log($"[AutoHandLinkedTransformReset] Reset executed for {resetTarget.name}");
        }
    }
}
