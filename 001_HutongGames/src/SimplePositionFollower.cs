/*
 * Runs its follow step in whichever of Update, LateUpdate or FixedUpdate is selected. The high
 * execution order makes it run after most other scripts in the same phase, so it picks up the
 * target's pose after they have moved it.
 */
using UnityEngine;

/// <summary>
/// このオブジェクト（Rigidbodyがあればそれも含む）の位置・回転をターゲットに完全同期させます。
/// </summary>
[DefaultExecutionOrder(9999)]
public class SimplePositionFollower : MonoBehaviour
{
    public enum UpdateMode { Update, LateUpdate, FixedUpdate }

    [Header("Sync Target")]
    [Tooltip("追従させたいターゲット（ボーンでもGameObjectでも可）")]
    [SerializeField] private Transform _target;

    [Header("Follow Controls")]
    [Tooltip("連動のON/OFF")]
    [SerializeField] private bool _isFollowing = true;
    [Tooltip("同期処理を行うタイミング。点滅する場合はインスペクターから切り替えてみてください。")]
    [SerializeField] private UpdateMode _updateMode = UpdateMode.LateUpdate;

    private Rigidbody _rb;

    private void Awake()
    {
        if (TryGetComponent(out _rb))
        {
            // Kinematic, so physics does not push the object off the target; interpolation smooths
            // its rendering between physics steps.
            _rb.isKinematic = true;
            _rb.interpolation = RigidbodyInterpolation.Interpolate;
        }
    }

    private void Update()
    {
        if (_updateMode == UpdateMode.Update)
        {
            DoFollow();
        }
    }

    private void LateUpdate()
    {
        if (_updateMode == UpdateMode.LateUpdate)
        {
            DoFollow();
        }
    }

    private void FixedUpdate()
    {
        if (_updateMode == UpdateMode.FixedUpdate)
        {
            DoFollow();
        }
    }

    private void DoFollow()
    {
        // With no target, or with following switched off, the object stays where it is.
        if (_target == null || !_isFollowing) return;

        if (_rb != null)
        {
            // Setting both the body and the transform keeps them in step within the frame, not
            // only at the next physics step.
            _rb.position = _target.position;
            _rb.rotation = _target.rotation;
        }

        transform.position = _target.position;
        transform.rotation = _target.rotation;
    }

    public void SetFollow(bool enable)
    {
        _isFollowing = enable;
    }
}
