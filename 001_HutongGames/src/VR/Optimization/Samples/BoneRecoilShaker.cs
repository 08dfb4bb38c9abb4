/*
 * Adds a brief one-sided rotational kick to a bone, by default the humanoid Hips, on top of
 * whatever pose the Animator sets. A caller starts it with TriggerShock. Each LateUpdate first
 * removes the previous frame's offset, then advances the timer, and while time remains multiplies
 * a fresh damped offset onto the bone's local rotation. The offset and the rotation it produced
 * are both kept, so the removal only happens when nothing has rewritten the bone in between.
 * Disabling the component removes any offset still in place.
 */
using UnityEngine;

namespace VR.Optimization.Samples
{
    /// <summary>
    /// 指定したボーンに対して、叩かれた時の反発のような軽い振動（シェイク）を加えるスクリプト。
    /// 銃の反動やゲーム内での衝撃（ダメージ）などで使用します。
    /// 原点からの絶対回転としてではなく、Animatorの回転に「差分（加算）」する形で反映するため、アニメーションが上書きされません。
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class BoneRecoilShaker : MonoBehaviour
    {
        [Header("Target Settings")]
        [SerializeField, Tooltip("振動させる対象のボーン（通常はHipsやSpine）")]
        private Transform _targetBone;

        [Header("Shock Parameters")]
        [SerializeField, Range(0.1f, 2.0f), Tooltip("振動が収まるまでの時間（秒）")]
        private float _duration = 0.3f;

        [SerializeField, Range(10f, 60f), Tooltip("振動の速さ（周波数）")]
        private float _frequency = 35.0f;

        [SerializeField, Range(0f, 45f), Tooltip("最大振幅（角度）")]
        private float _magnitude = 10.0f;

        [SerializeField, Tooltip("振動させる回転軸。前後の跳ね返りなら(1, 0, 0)など")]
        private Vector3 _shakeAxis = new Vector3(1f, 0f, 0f);

        private Animator _animator;
        private float _currentTime = 0f;
        private bool _isShocking = false;
        private Vector3 _axisNormalized;

        private Quaternion _lastAppliedOffset = Quaternion.identity;
        private bool _hasOffset = false;

        /// <summary>
        /// The bone's rotation as this component left it, to tell whether anything wrote the bone
        /// since.
        /// </summary>
        private Quaternion _lastWrittenRotation = Quaternion.identity;

        private void Awake()
        {
            // Without an Animator or a target bone the component disables itself, so LateUpdate
            // never touches a null bone.
            if (!TryGetComponent(out _animator))
            {
                Debug.LogError($"[{nameof(BoneRecoilShaker)}] Animator component missing on {gameObject.name}.");
                enabled = false;
                return;
            }

            // Hipsを自動取得（未設定の場合）
            if (_targetBone == null && _animator.isHuman)
            {
                _targetBone = _animator.GetBoneTransform(HumanBodyBones.Hips);
            }

            if (_targetBone == null)
            {
                Debug.LogError($"[{nameof(BoneRecoilShaker)}] Target Bone not found on {gameObject.name}.");
                enabled = false;
                return;
            }

            // 回転軸を正規化
            _axisNormalized = _shakeAxis.normalized;
        }

        /// <summary>
        /// Clears the shock state. The axis normalized in Awake is reused, so changes to _shakeAxis
        /// after Awake have no effect.
        /// </summary>
        private void OnEnable()
        {
            _isShocking = false;
            _currentTime = 0f;
            _hasOffset = false;
            _lastAppliedOffset = Quaternion.identity;
        }

        private void OnDisable()
        {
            RevertLastOffset();
            _isShocking = false;
        }

        private void LateUpdate()
        {
            // 毎フレーム、まずはアニメーターの値にリセットしてから差分を加算する
            RevertLastOffset();

            if (!_isShocking)
            {
                return;
            }

            _currentTime += Time.deltaTime;

            // When the time runs out, the previous offset has already been removed above, so the
            // bone is left at the Animator's pose.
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
            if (_isShocking)
            {
                // 重複発火防止
                return;
            }

            // The first applied frame uses a time of one deltaTime, because LateUpdate adds it
            // before ApplyShock runs.
            _currentTime = 0f;
            _isShocking = true;
        }

        private void RevertLastOffset()
        {
            if (_hasOffset)
            {
                // Right-multiplying by the inverse undoes the right-multiplied offset. It is done
                // only while the bone still holds what was written here: a pose the Animator wrote
                // since has no offset in it.
                if (_targetBone.localRotation.Equals(_lastWrittenRotation))
                    _targetBone.localRotation *= Quaternion.Inverse(_lastAppliedOffset);
                _hasOffset = false;
            }
        }

        /// <summary>
        /// Example with the defaults (0.3 s, 35, 10°) at 0.15 s: the damping 0.5 squared is 0.25
        /// and sin(5.25 rad) is about -0.86, so after taking the absolute value the angle is about
        /// 2.15°; the angle falls toward 0 as time nears the duration.
        /// </summary>
        private void ApplyShock()
        {
            // 減衰度 (1から0へ)
            float dampFactor = 1f - (_currentTime / _duration);
            dampFactor *= dampFactor; // 急激に減衰させる

            // 距離と反発の波形計算
            float wave = Mathf.Sin(_currentTime * _frequency) * _magnitude * dampFactor;

            // 振幅方向の正負を廃し、後退方向のみの反発にするため正弦波の絶対値を使用
            wave = Mathf.Abs(wave);

            // 誤差対策（非常に微小な角度は回転させない）
            if (wave > Mathf.Epsilon)
            {
                // Angles at or below Mathf.Epsilon leave _hasOffset false, so the next revert does
                // nothing.
                _lastAppliedOffset = Quaternion.AngleAxis(wave, _axisNormalized);
                _targetBone.localRotation *= _lastAppliedOffset;
                _lastWrittenRotation = _targetBone.localRotation;
                _hasOffset = true;
            }
        }
    }
}
