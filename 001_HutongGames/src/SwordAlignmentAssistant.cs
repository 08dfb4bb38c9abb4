/*
 * While assist is switched on, pulls a Rigidbody's pivot toward a sheath-entry anchor and turns
 * its forward axis to point at that anchor, but only within an activation radius. SetAssistActive
 * is the only switch, and FixedUpdate does the work each physics step through MoveRotation and
 * MovePosition rather than by writing the Transform.
 */
using UnityEngine;

/// <summary>
/// 鞘の入り口（Anchor）に対して剣を精密にアライメントする支援スクリプト。
/// 移動・回転を物理的（Rigidbody）に補強し、剣先を鞘の軸に沿わせます。
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class SwordAlignmentAssistant : MonoBehaviour
{
    [Header("References")]
    [SerializeField, Tooltip("鞘の入り口（奥ではなく手前）に配置したアンカー")]
    private Transform _sheathEntryAnchor;

    [Header("Alignment Settings")]
    [SerializeField, Range(0f, 20f), Tooltip("剣先が鞘を向く回転速度")] 
    private float _alignRotationSpeed = 8.0f;

    [SerializeField, Range(0f, 20f), Tooltip("剣の中心が鞘の軸に寄る移動速度")] 
    private float _alignPositionSpeed = 5.0f;

    [SerializeField, Range(0f, 1f), Tooltip("この距離（メートル）以内なら微調整を開始する")] 
    private float _activationDistance = 0.3f;

    private Rigidbody _rb;
    private bool _isAssisting;
    /// <summary>
    /// Squared once in Awake so FixedUpdate can compare against sqrMagnitude without a square root,
    /// e.g. 0.3 m becomes 0.09; changing _activationDistance later has no effect until Awake runs
    /// again.
    /// </summary>
    private float _sqrActivationDistance;

    private void Awake()
    {
        if (!TryGetComponent(out _rb))
        {
            Debug.LogError($"[{name}] Rigidbody missing.");
            enabled = false;
            return;
        }
        if (_sheathEntryAnchor == null)
        {
            Debug.LogError($"[{name}] Sheath Entry Anchor is missing.");
            enabled = false;
            return;
        }
        _sqrActivationDistance = _activationDistance * _activationDistance;
    }

    /// <summary>
    /// 引き抜き時または共鳴時に呼び出し、アライメント支援のオン/オフを制御する
    /// </summary>
    public void SetAssistActive(bool active) => _isAssisting = active;

    private void FixedUpdate()
    {
        if (!_isAssisting) return;

        // 自身から鞘の入り口への方向ベクトルを取得
        Vector3 diff = _sheathEntryAnchor.position - _rb.position;
        if (diff.sqrMagnitude > _sqrActivationDistance) return;

        // 回転補正: 鞘の入り口の方向を向くように物理回転を補正
        Quaternion targetRot = Quaternion.LookRotation(diff.normalized, _sheathEntryAnchor.up);
        // Slerp covers a fraction fixedDeltaTime × speed of the remaining angle each step, e.g.
        // 0.02 × 8 = 0.16, so the sword eases round instead of snapping.
        _rb.MoveRotation(Quaternion.Slerp(_rb.rotation, targetRot, Time.fixedDeltaTime * _alignRotationSpeed));

        Vector3 targetPos = Vector3.Lerp(_rb.position, _sheathEntryAnchor.position, Time.fixedDeltaTime * _alignPositionSpeed);
        _rb.MovePosition(targetPos);
    }
}
