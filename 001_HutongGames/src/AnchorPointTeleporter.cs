/*
 * Moves a target Transform, or this GameObject when none is set, onto one of a list of anchor
 * Transforms chosen by index. Awake resolves and caches the target and its Rigidbody once.
 * TeleportToAnchor validates the index and the anchor. ApplyTeleport zeroes the velocities of a
 * non-kinematic body and then copies the anchor's position and rotation, optionally keeping the
 * target's own pitch and roll.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class AnchorPointTeleporter : MonoBehaviour
{
    /// <summary>
    /// Ordered so that Verbose also shows Error messages, and Off shows none.
    /// </summary>
    public enum LogLevel { Off, Error, Verbose }

    [Header("🐞 Debug")]
    [Tooltip("開発時のみVerboseへ。通常はOff推奨。")]
    [SerializeField] private LogLevel _logLevel = LogLevel.Off;

    [Header("🎯 Target")]
    [Tooltip("移動させる対象オブジェクト。Noneの場合はこのGameObject自身が移動します。")]
    [SerializeField] private Transform _targetObject;
    [Tooltip("回転適用時、Y軸(Yaw)のみを反映するか。VRやキャラの水平維持に有効。")]
    [SerializeField] private bool _useYawOnly = false;

    [Header("📍 Anchors")]
    [Tooltip("テレポート先の候補となるTransformリスト。")]
    [SerializeField] private List<Transform> _anchors = new List<Transform>();

    // Cached references
    private Transform _cachedTarget;
    /// <summary>
    /// Looked up on the target once in Awake, so a Rigidbody added later is not seen.
    /// </summary>
    private Rigidbody _cachedRb;

    private void Awake()
    {
        // Resolved once, so changing _targetObject after Awake has no effect.
        _cachedTarget = _targetObject == null ? transform : _targetObject;
        _cachedTarget.TryGetComponent(out _cachedRb);

        if (_anchors.Count == 0 && _logLevel >= LogLevel.Error)
        {
            Debug.LogError($"[AnchorPointTeleporter] アンカーリストが空です: {gameObject.name}", this);
        }
    }

    /// <summary>
    /// 指定されたインデックスのアンカーポイントへ対象を移動させます。
    /// </summary>
    public void TeleportToAnchor(int index)
    {
        // Calls while the component is disabled are ignored, including UnityEvent calls.
        if (!enabled || _cachedTarget == null) return;

        if (index < 0 || index >= _anchors.Count)
        {
            if (_logLevel >= LogLevel.Error)
                Debug.LogError($"[AnchorPointTeleporter] 無効なインデックス: {index} / Count: {_anchors.Count}", this);
            return;
        }

        var destination = _anchors[index];
        // Catches list entries that are empty or whose object was destroyed, since Unity's null
        // check treats destroyed objects as null.
        if (destination == null)
        {
            if (_logLevel >= LogLevel.Error)
                Debug.LogError($"[AnchorPointTeleporter] インデックス {index} のアンカーが削除されています。", this);
            return;
        }

        ApplyTeleport(destination);
    }

    private void ApplyTeleport(Transform destination)
    {
        var targetPosition = destination.position;
        var targetRotation = destination.rotation;

        if (_useYawOnly)
        {
            var currentEuler = _cachedTarget.eulerAngles;
            var destEuler = destination.eulerAngles;
            // Only the destination's yaw is used: a current rotation of (10, 30, 0) and a
            // destination of (0, 90, 5) give (10, 90, 0).
            targetRotation = Quaternion.Euler(currentEuler.x, destEuler.y, currentEuler.z);
        }

        // 物理挙動の速度をリセット
        if (_cachedRb != null && !_cachedRb.isKinematic)
        {
            // Cleared before the move so the body does not carry its old motion from the anchor;
            // kinematic bodies are skipped.
            _cachedRb.velocity = Vector3.zero;
            _cachedRb.angularVelocity = Vector3.zero;
        }

        // 位置と回転を同時に適用
        _cachedTarget.SetPositionAndRotation(targetPosition, targetRotation);

        if (_logLevel == LogLevel.Verbose)
        {
            Debug.Log($"[AnchorPointTeleporter] Moved '{_cachedTarget.name}' to '{destination.name}'", this);
        }
    }
}
