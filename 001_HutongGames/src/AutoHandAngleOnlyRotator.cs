/*
 * Turns a pivot Transform about one axis to follow the hand holding a Grabbable, within angle
 * limits. Listeners registered in Awake set or clear the holding hand on grab and release. On
 * grab, it stores the pivot's rotation and the hand's direction from the pivot, flattened onto the
 * plane across the axis. Update measures the signed angle from that direction to the hand's
 * current one and rotates the pivot by it.
 */
using UnityEngine;
using Autohand;

/// <summary>
/// AutoHand把持は継続しつつ、指定軸の回転のみ適用する
/// Position移動は完全無効化
/// </summary>
[RequireComponent(typeof(Grabbable))]
public class AutoHandAngleOnlyRotator : MonoBehaviour
{
    [Header("回転設定")]
    [SerializeField] private Vector3 rotationAxis = Vector3.up;
    [SerializeField] private Transform pivotTransform;

    [Header("角度制限（度）")]
    [SerializeField] private float minAngle = -90f;
    [SerializeField] private float maxAngle = 90f;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    private Grabbable grabbable;
    private Hand grabbingHand;

    private Quaternion initialRotation;
    /// <summary>
    /// Unit vector across the axis, fixed at grab time, from which each frame's angle is measured.
    /// </summary>
    private Vector3 initialHandDirection;

    private float currentAngle;
    private bool isGrabbed;

    private void Awake()
    {
        grabbable = GetComponent<Grabbable>();

        if (pivotTransform == null)
        {
            pivotTransform = transform;
            DebugLog("Pivot未設定のため自身を使用");
        }

        grabbable.onGrab.AddListener(OnGrab);
        grabbable.onRelease.AddListener(OnRelease);
    }

    private void OnDestroy()
    {
        grabbable.onGrab.RemoveListener(OnGrab);
        grabbable.onRelease.RemoveListener(OnRelease);
    }

    private void OnGrab(Hand hand, Grabbable grab)
    {
        grabbingHand = hand;
        isGrabbed = true;

        // Limits are relative to the orientation at grab time, so a second grab can turn the pivot
        // up to maxAngle beyond where the first left it.
        initialRotation = pivotTransform.rotation;

        // Pivot → Hand 方向
        Vector3 handDir = hand.transform.position - pivotTransform.position;

        // 回転軸に垂直な成分のみ利用
        initialHandDirection =
            Vector3.ProjectOnPlane(handDir, rotationAxis).normalized;

        currentAngle = 0f;

        DebugLog("Grab開始");
    }

    private void OnRelease(Hand hand, Grabbable grab)
    {
        grabbingHand = null;
        isGrabbed = false;

        DebugLog("Release");
    }

    private void Update()
    {
        if (!isGrabbed)
            return;

        if (grabbingHand == null)
            return;

        Vector3 currentHandDir =
            Vector3.ProjectOnPlane(
                grabbingHand.transform.position - pivotTransform.position,
                rotationAxis
            );

        // A hand within 0.01 units of the axis (0.0001 squared) gives no usable direction, so the
        // frame is skipped.
        if (currentHandDir.sqrMagnitude < 0.0001f)
            return;

        // SignedAngle yields -180 to 180. The clamp and the 0.01-degree skip below keep small
        // jitter from rewriting the pivot's rotation.
        currentHandDir.Normalize();

        // 回転角度演算
        float newAngle = Vector3.SignedAngle(
            initialHandDirection,
            currentHandDir,
            rotationAxis
        );

        // 角度制限
        newAngle = Mathf.Clamp(newAngle, minAngle, maxAngle);

        // 小数微細変化スキップ
        if (Mathf.Abs(newAngle - currentAngle) < 0.01f)
            return;

        // The angle is applied before initialRotation, which means about the world-space axis. For
        // example, +30 within limits of -90..90 turns the pivot 30 degrees about rotationAxis.
        currentAngle = newAngle;

        // 回転の適用
        pivotTransform.rotation =
            Quaternion.AngleAxis(currentAngle, rotationAxis) *
            initialRotation;

        DebugLog($"Angle : {currentAngle:F1}");
    }

    private void DebugLog(string message)
    {
        if (!enableDebugLog)
            return;

        Debug.Log($"[AutoHandAngleOnlyRotator] {message}", this);
    }
}
