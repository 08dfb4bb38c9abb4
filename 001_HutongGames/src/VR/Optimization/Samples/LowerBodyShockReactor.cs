/*
 * Rocks a bone, by default the humanoid Hips, about a fixed axis for a short damped interval after
 * TriggerShock is called. LateUpdate advances the timer and, until the duration elapses,
 * multiplies a one-sided damped rotation onto the bone's current local rotation. Nothing here
 * removes that rotation afterwards.
 */
using UnityEngine;

namespace VR.Optimization.Samples
{
    /// <summary>
    /// VRM下半身（Hips）に対して、トリガーを引いた際などに振動を加えるスクリプト。
    /// 銃の反動などの表現に使用します。
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class LowerBodyShockReactor : MonoBehaviour
    {
        [Header("Target Settings")]
        [SerializeField, Tooltip("振動させる対象のボーン（通常はHips）")]
        private Transform _targetBone;

        [Header("Shock Parameters")]
        [SerializeField, Range(0.1f, 2.0f), Tooltip("振動が収まるまでの時間（秒）")]
        private float _duration = 0.3f;

        [SerializeField, Range(10f, 60f), Tooltip("振動の速さ（周波数）")]
        private float _frequency = 35.0f;

        [SerializeField, Range(0f, 45f), Tooltip("最大振幅（角度）")]
        private float _magnitude = 10.0f;

        [SerializeField, Tooltip("振動させる回転軸。下半身の場合(1, 0, 0)で前後の跳ね返り")]
        private Vector3 _shakeAxis = new Vector3(1f, 0f, 0f);

        private Animator _animator;
        private float _currentTime = 0f;
        private bool _isShocking = false;
        private Vector3 _axisNormalized;

        private void Awake()
        {
            // A missing Animator or bone disables the component, so LateUpdate never runs against
            // a null bone.
            if (!TryGetComponent(out _animator))
            {
                Debug.LogError($"[{nameof(LowerBodyShockReactor)}] Animator component missing on {gameObject.name}.");
                enabled = false;
                return;
            }

            // Hipsを自動取得
            if (_targetBone == null && _animator.isHuman)
            {
                _targetBone = _animator.GetBoneTransform(HumanBodyBones.Hips);
            }

            if (_targetBone == null)
            {
                Debug.LogError($"[{nameof(LowerBodyShockReactor)}] Hips Bone not found on {gameObject.name}.");
                enabled = false;
                return;
            }

            // 回転軸を正規化
            _axisNormalized = _shakeAxis.normalized;
        }

        private void OnEnable()
        {
            _isShocking = false;
            _currentTime = 0f;
        }

        private void LateUpdate()
        {
            if (!_isShocking)
            {
                return;
            }

            _currentTime += Time.deltaTime;

            if (_currentTime >= _duration)
            {
                _isShocking = false;
                _currentTime = 0f;
                return;
            }

            ApplyShock();
        }

        /// <summary>
        /// 外部（コントローラースクリプト等）からショックを手動で発火させるメソッド
        /// </summary>
        public void TriggerShock()
        {
            // Calling this mid-shock restarts the timer, so the damping begins again from full
            // strength.
            _currentTime = 0f;
            _isShocking = true;
        }

        /// <summary>
        /// The angle is |sin(t·frequency)|·magnitude·(1 − t/duration)², so it stays non-negative
        /// and dies away. For example, the defaults at 0.1 s give (2/3)² ≈ 0.44 and sin(3.5 rad) ≈
        /// -0.35, for about 1.56°.
        /// </summary>
        private void ApplyShock()
        {
            // 減衰度 (1から0へ)
            float dampFactor = 1f - (_currentTime / _duration);
            dampFactor *= dampFactor;

            // 距離と反発の波形計算
            float wave = Mathf.Abs(Mathf.Sin(_currentTime * _frequency) * _magnitude * dampFactor);
            Quaternion shockRot = Quaternion.AngleAxis(wave, _axisNormalized);

            // The rotation is applied on the right, so it turns about the axis in the bone's own
            // local frame. It is applied even when the angle is zero.
            _targetBone.localRotation *= shockRot;
        }
    }
}
