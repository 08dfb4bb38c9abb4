/*
 * Constrains this body to slide along one axis of a ConfigurableJoint and reports when it reaches
 * either end. Awake records the starting local position and sets up the joint once. FixedUpdate
 * then compares the local x offset from that start against the limit on every physics step. Each
 * end event fires once when the end is reached and can fire again only after the body has moved
 * back inside.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// An actuator utilizing joint functions to move an object idealistically in a 1-dimensional direction with constraints.
/// </summary>
[RequireComponent(typeof(ConfigurableJoint))]
[RequireComponent(typeof(Rigidbody))]
public class ConstrainedLinearActuator : MonoBehaviour
{
    [Header("Movement Settings")]
    [SerializeField, Range(0.01f, 2.0f), Tooltip("中心からの移動可能距離（片道 / メートル）")]
    private float _limitDistance = 0.20f;

    [Header("Stability (Anti-Break)")]
    [SerializeField, Range(0f, 10000f), Tooltip("限界点でのバネの強さ")]
    private float _limitSpring = 8000f;
    /// <summary>
    /// The spring and damper make the limit soft, so the body can press slightly past the limit
    /// distance and is pushed back, rather than stopping dead.
    /// </summary>
    [SerializeField, Range(0f, 100f)] private float _limitDamper = 150f;

    [Header("Event Settings")]
    [SerializeField, Range(0.001f, 0.05f), Tooltip("端に到達したと判定する遊びの距離（メートル）")]
    private float _eventThreshold = 0.005f;

    [Header("Visual Debug")]
    [SerializeField] private Color _gizmoColor = Color.cyan;
    [SerializeField] private bool _showGizmos = true;

    [Header("Events: Point A (Negative X)")]
    public UnityEvent OnReachedLimitA;

    [Header("Events: Point B (Positive X)")]
    public UnityEvent OnReachedLimitB;

    private ConfigurableJoint _joint;
    private Rigidbody _rb;
    /// <summary>
    /// Captured once in Awake and used as the zero point for the limit checks and for the gizmo
    /// centre.
    /// </summary>
    private Vector3 _initialLocalPos;
    private bool _isAtA, _isAtB;

    private void Awake()
    {
        if (!TryGetComponent(out _joint))
        {
            Debug.LogError($"[{name}] ConfigurableJoint is missing.");
            // Disabling the component stops FixedUpdate, so no limit events fire without a joint.
            enabled = false;
            return;
        }
        _rb = GetComponent<Rigidbody>();
        // This must be recorded before the body moves, because every offset in CheckLimits is
        // measured from it.
        _initialLocalPos = transform.localPosition;
        ConfigureActuator();
    }

    private void FixedUpdate() => CheckLimits();

    /// <summary>
    /// 0.2m幅のアクチュエーター設定（一体化準備）
    /// </summary>
    public void ConfigureActuator()
    {
        // With infinite break force and torque the joint is never removed by the limit spring
        // pushing back.
        _joint.breakForce = float.PositiveInfinity;
        _joint.breakTorque = float.PositiveInfinity;

        // ヌルヌル補正
        _joint.projectionMode = JointProjectionMode.PositionAndRotation;
        // If the body drifts more than this distance or angle from what the joint allows, the
        // physics engine moves it back onto the constraint.
        _joint.projectionDistance = 0.0001f;
        _joint.projectionAngle = 0.0001f;

        // Only linear motion on the joint's x axis stays free, up to the limit distance, and every
        // other axis is locked.
        _joint.xMotion = ConfigurableJointMotion.Limited;
        _joint.yMotion = ConfigurableJointMotion.Locked;
        _joint.zMotion = ConfigurableJointMotion.Locked;
        _joint.angularXMotion = ConfigurableJointMotion.Locked;
        _joint.angularYMotion = ConfigurableJointMotion.Locked;
        _joint.angularZMotion = ConfigurableJointMotion.Locked;

        SoftJointLimit limit = new SoftJointLimit { limit = _limitDistance };
        _joint.linearLimit = limit;

        SoftJointLimitSpring spring = new SoftJointLimitSpring { spring = _limitSpring, damper = _limitDamper };
        _joint.linearLimitSpring = spring;

        _rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        _rb.interpolation = RigidbodyInterpolation.Interpolate;
    }

    private void CheckLimits()
    {
        float currentOffset = transform.localPosition.x - _initialLocalPos.x;
        // With the defaults, a limit of 0.20 and a threshold of 0.005, B counts as reached at an
        // offset of 0.195 or more, and A at -0.195 or less.
        if (currentOffset >= _limitDistance - _eventThreshold)
        {
            // The flag makes the event fire once on arrival; the else branch clears it as soon as
            // the body moves back inside.
            if (!_isAtB) { OnReachedLimitB?.Invoke(); _isAtB = true; }
        }
        else _isAtB = false;

        if (currentOffset <= -(_limitDistance - _eventThreshold))
        {
            if (!_isAtA) { OnReachedLimitA?.Invoke(); _isAtA = true; }
        }
        else _isAtA = false;
    }

    private void OnDrawGizmosSelected()
    {
        if (!_showGizmos) return;
        // Without a parent, the saved local position already is a world position.
        Vector3 center = transform.parent != null ? transform.parent.TransformPoint(_initialLocalPos) : _initialLocalPos;
        Vector3 u = transform.right;
        Vector3 pA = center - (u * _limitDistance), pB = center + (u * _limitDistance);

        Gizmos.color = _gizmoColor;
        Gizmos.DrawLine(pA, pB);
        Gizmos.color = Color.red; Gizmos.DrawWireSphere(pA, 0.015f);
        Gizmos.color = Color.green; Gizmos.DrawWireSphere(pB, 0.015f);
    }
}
