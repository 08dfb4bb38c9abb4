/*
 * Makes a kinematic, interpolated Rigidbody follow a bone's position and rotation by calling
 * MovePosition and MoveRotation on each physics tick.
 */
using UnityEngine;

/// <summary>
/// ターゲットとなるアバターのボーンの位置と回転に対し、
/// 自身のKinematicなRigidbodyを物理演算のタイミングで追従させるコンポーネント。
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class KinematicAnchorFollower : MonoBehaviour
{
    [Header("Sync Settings")]
    [SerializeField]
    [Tooltip("追従対象のアバターボーン")]
    private Transform targetBone;

    private Rigidbody _rb;

    private void Awake()
    {
        if (!TryGetComponent(out _rb))
        {
            Debug.LogError($"[{name}] Rigidbody missing.");
            enabled = false;
            return;
        }
        // If either reference is missing, the component disables itself, so FixedUpdate never
        // reads a null.
        if (targetBone == null)
        {
            Debug.LogError($"[{name}] Target Bone is not assigned.");
            enabled = false;
            return;
        }

        // The body is kinematic so only these moves drive it; interpolation smooths rendering
        // between physics ticks.
        _rb.isKinematic = true;
        _rb.interpolation = RigidbodyInterpolation.Interpolate;
    }

    private void FixedUpdate()
    {
        // 物理演算のタイミングで、アバターのボーンの位置・回転を確実にRigidbodyへ伝達させる
        _rb.MovePosition(targetBone.position);
        _rb.MoveRotation(targetBone.rotation);
    }
}
