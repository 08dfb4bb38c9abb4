/*
 * Sets up the ConfigurableJoint on the same GameObject once, in Awake. It applies tight
 * projection, a spring and damper on the linear limit, and infinite break force and torque.
 */
using UnityEngine;

/// <summary>
/// ConfigurableJointの挙動を安定させ、謎の挙動を抑制するユーティリティコンポーネント。
/// </summary>
[RequireComponent(typeof(ConfigurableJoint))]
public class JointLimitStabilizer : MonoBehaviour
{
    [Header("Stability Settings")]
    [SerializeField]
    [Range(0f, 10000f)]
    [Tooltip("限界値に達した時の反発力（壊れにくくなります）")]
    private float _limitSpring = 5000f;

    [SerializeField]
    [Range(0f, 100f)]
    [Tooltip("限界値でのダンピング（跳ね返りを抑えます）")]
    private float _limitDamper = 50f;

    private ConfigurableJoint _joint;

    private void Awake()
    {
        if (!TryGetComponent(out _joint))
        {
            // Without a joint the component disables itself and logs nothing.
            enabled = false;
            return;
        }

        // The settings are applied only here, so inspector changes made at runtime do not reach
        // the joint.
        ApplyStabilitySettings();
    }

    /// <summary>
    /// ジョイントの安定化設定を適用します。
    /// </summary>
    private void ApplyStabilitySettings()
    {
        // 1. 投影(Projection)の設定
        // 物理エンジンの計算誤差による謎の解放を防ぐため、
        // 投影を有効にし、閾値を非常に小さく設定します。
        _joint.projectionMode = JointProjectionMode.PositionAndRotation;
        _joint.projectionDistance = 0.001f;
        _joint.projectionAngle = 0.001f;

        // 2. ソフトリミット(Linear Limit Spring)の設定
        // バネ係数と減衰係数を調整して、限界に達した時の挙動を安定化させます。
        SoftJointLimitSpring spring = new SoftJointLimitSpring()
        {
            spring = _limitSpring,
            damper = _limitDamper
        };
        _joint.linearLimitSpring = spring;

        // 3. 破断設定の無効化
        _joint.breakForce = float.PositiveInfinity;
        // With both values set to infinity, force or torque never breaks the joint.
        _joint.breakTorque = float.PositiveInfinity;
    }
}
