/*
 * While active, computes a hole point from the sheath's Transform plus a configurable local
 * direction and distance, then each physics step turns the sword's forward axis toward that point
 * and shifts its Rigidbody so the scaled tip offset moves toward it. SetAlignmentActive is the
 * only switch, and FixedUpdate skips while the sheath is unassigned; rotation and position are
 * corrected independently with their own smoothing factors.
 */
using UnityEngine;

/// <summary>
/// 剣先を穴に導き、鞘を押し開ける姿勢を補正する。
/// _rb.position / _rb.rotation から剣先を計算する。
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class SwordManualAlignment : MonoBehaviour
{
    [Header("Adjustment Strength")]
    [SerializeField, Range(0f, 30f)]
    [Tooltip("鞘の穴に向き直る速度")]
    private float _rotationSmoothness = 12.0f;

    [SerializeField, Range(0f, 20f)]
    [Tooltip("鞘の穴へ吸い寄せられる速度")]
    private float _positionSmoothness = 5.0f;

    [Header("Target Settings")]
    [SerializeField]
    [Tooltip("ターゲットとなる鞘のTransform")]
    private Transform _sheathTransform;

    [Header("Fine Tuning (Offsets)")]
    [SerializeField]
    [Tooltip("鞘の中心から見て、どの方向に穴があるか（通常は Vector3.forward 等）")]
    private Vector3 _sheathEntryDirection = Vector3.forward;

    [SerializeField, Range(-0.5f, 0.5f)]
    [Tooltip("鞘の中心から穴までの距離")]
    private float _sheathEntryDistance = 0.15f;

    [SerializeField]
    [Tooltip("剣の重心から先端（Tip）までのローカルオフセット")]
    private Vector3 _swordTipLocalOffset = new Vector3(0, 0, 0.3f);

    private Rigidbody _rb;
    private bool _isActive;

    private void Awake()
    {
        if (!TryGetComponent(out _rb))
        {
            Debug.LogError($"[{name}] Rigidbody missing.");
            enabled = false;
            return;
        }

        if (_sheathTransform == null)
        {
            Debug.LogWarning($"[{name}] Sheath Transform is not assigned yet.");
        }
    }

    public void SetAlignmentActive(bool active) => _isActive = active;

    private void FixedUpdate()
    {
        if (!_isActive || _sheathTransform == null) return;

        // The offset is rotated by the sheath but not scaled: with forward and 0.15 the hole sits
        // 0.15 m along the sheath's forward axis, and a negative distance puts it on the opposite
        // side.
        Vector3 targetHolePosition = _sheathTransform.position + (_sheathTransform.rotation * (_sheathEntryDirection * _sheathEntryDistance));

        Vector3 currentSwordTipPosition = _rb.position + (_rb.rotation * _swordTipOffsetCorrected());

        Vector3 direction = (targetHolePosition - _rb.position).normalized;

        // normalized returns zero when the body sits on the hole, and LookRotation needs a non-zero
        // direction.
        if (direction != Vector3.zero)
        {
            // The sword is turned to face the hole from its body, so the tip lies on the line to
            // the hole and the pull below brings it in.
            Quaternion targetRotation = Quaternion.LookRotation(direction, _sheathTransform.up);
            _rb.MoveRotation(Quaternion.Slerp(_rb.rotation, targetRotation, Time.fixedDeltaTime * _rotationSmoothness));
        }

        Vector3 positionError = targetHolePosition - currentSwordTipPosition;
        // The body moves by the tip's error times fixedDeltaTime × _positionSmoothness, e.g. 0.02
        // × 5 = 0.1 of the gap per step.
        Vector3 targetPosition = _rb.position + (positionError * (Time.fixedDeltaTime * _positionSmoothness));
        _rb.MovePosition(targetPosition);
    }

    private Vector3 _swordTipOffsetCorrected()
    {
        // Uses the object's own localScale, not its world scale: (0,0,0.3) with localScale (1,1,2)
        // gives (0,0,0.6).
        return Vector3.Scale(_swordTipLocalOffset, transform.localScale);
    }
}
