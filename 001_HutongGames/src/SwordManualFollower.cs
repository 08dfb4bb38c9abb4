/*
 * While sheathing is on, the Rigidbody is made kinematic and each physics step eases its position
 * and rotation toward the sheath anchor's, so the pivot, not a tip point, ends on the anchor.
 * SetSheathingState both sets the flag and toggles isKinematic, so it is the one call that starts
 * and ends following.
 */
using UnityEngine;

/// <summary>
/// 鞘の挿入状態を管理し、挿入中のみ剣を鞘のアンカーに追従させるアタッチメント。
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class SwordManualFollower : MonoBehaviour
{
    [Header("References")]
    [SerializeField, Tooltip("追従対象となる鞘の差し込み口アンカー")] 
    private Transform _sheathAnchor;

    [Header("Settings")]
    [SerializeField, Range(0f, 20f), Tooltip("鞘に吸い込まれる速度 (m/s)")] 
    private float _followSpeed = 10.0f;

    [SerializeField, Range(0f, 20f), Tooltip("鞘の回転に同期する速度")] 
    private float _rotationSpeed = 15.0f;

    private Rigidbody _rb;
    private bool _isSheathing;

    private void Awake()
    {
        if (!TryGetComponent(out _rb))
        {
            Debug.LogError($"[{name}] Rigidbody is missing.");
            enabled = false;
            return;
        }

        if (_sheathAnchor == null)
        {
            Debug.LogError($"[{name}] Sheath Anchor is not assigned.");
            enabled = false;
            return;
        }
    }

    /// <summary>
    /// 挿入（追従）の開始/終了を外部から命令するメソッド
    /// </summary>
    public void SetSheathingState(bool active)
    {
        // Turning off sets isKinematic to false regardless of its value before sheathing began.
        _isSheathing = active;
        
        // 重要な考慮点：物理エンジン（重力・摩擦・当たり判定）の介入を停止し、
        // Lerpによる座標制御を主導権とする
        _rb.isKinematic = active; 
    }

    private void FixedUpdate()
    {
        if (!_isSheathing) return;

        Vector3 targetPos = _sheathAnchor.position;
        Quaternion targetRot = _sheathAnchor.rotation;

        // Rigidbody.MovePositionを用いて、Unityの「Interpolate」設定による滑らかな補間と整合させる
        Vector3 nextPos = Vector3.Lerp(_rb.position, targetPos, Time.fixedDeltaTime * _followSpeed);
        Quaternion nextRot = Quaternion.Slerp(_rb.rotation, targetRot, Time.fixedDeltaTime * _rotationSpeed);

        _rb.MovePosition(nextPos);
        _rb.MoveRotation(nextRot);
    }
}
