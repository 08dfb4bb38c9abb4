/*
 * Shakes an upper-body bone, by default the humanoid Chest or else Spine, using one of a list of
 * named presets that set duration, frequency, peak angle and axis. A shock starts when a caller
 * picks a preset by index or name, or when Update's random timer fires after an interval drawn
 * between the min and max settings. ApplyPreset copies the preset's values into the active fields
 * and restarts the clock. LateUpdate then advances that clock and multiplies a signed, damped
 * oscillation onto the bone's local rotation until the active duration ends.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VR.Optimization.Samples
{
    /// <summary>
    /// VRM上半身（Chest または Spine）に対して、複数のプリセットを指定して振動を加えるスクリプト。
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class UpperBodyShockReactor : MonoBehaviour
    {
        /// <summary>
        /// Preset values are copied when a shock starts, so editing a preset mid-shock does not
        /// affect the running one.
        /// </summary>
        [System.Serializable]
        public class ShockPreset
        {
            public string Name = "New Shock";
            
            [Range(0.1f, 2f), Tooltip("振動が収まるまでの時間（秒）")]
            public float Duration = 0.4f;

            [Range(10f, 50f), Tooltip("振動の速さ（周波数）")]
            public float Frequency = 25f;
            
            [Range(0f, 45f), Tooltip("最大振幅（角度）")]
            public float Magnitude = 15f;

            [Tooltip("振動させる回転軸（ローカル空間）。(1, 0, 0)で前後、(0, 1, 0)で捻り")]
            public Vector3 ShakeAxis = new Vector3(1.2f, 0.2f, 0.5f);
        }

        [Header("Target Settings")]
        [SerializeField, Tooltip("振動させる対象のボーン（未設定の場合はAnimatorのChestを自動取得）")]
        private Transform _targetBone;

        [Header("Shock Presets")]
        [SerializeField]
        private List<ShockPreset> _presets = new List<ShockPreset>();

        [Header("Random Trigger Settings")]
        [SerializeField, Tooltip("ランダムに衝撃を発生させるかどうか（デフォルトON）")]
        private bool _autoRandomTrigger = true;

        [SerializeField, Range(1f, 60f), Tooltip("ランダム発火の最小間隔（秒）")]
        private float _minRandomInterval = 5f;
        
        [SerializeField, Range(1f, 120f), Tooltip("ランダム発火の最大間隔（秒）")]
        private float _maxRandomInterval = 15f;

        private Animator _animator;
        private float _currentTime = 0f;
        private bool _isShocking = false;

        // 現在実行中のプリセットパラメータ
        private float _activeDuration;
        private float _activeFrequency;
        private float _activeMagnitude;
        private Vector3 _activeAxisNormalized;

        // ランダム発火用
        private float _randomTimer = 0f;
        /// <summary>
        /// Drawn anew by ResetRandomTimer each time the random timer fires or is restarted.
        /// </summary>
        private float _nextRandomInterval;
        
        // 外部からのメソッド指定用インデックス（-1の場合はランダム）
        private int _fixedRandomIndex = -1;

        private void Awake()
        {
            if (!TryGetComponent(out _animator))
            {
                Debug.LogError($"[{nameof(UpperBodyShockReactor)}] Animator component missing on {gameObject.name}.");
                enabled = false;
                return;
            }

            // Chestを自動取得
            if (_targetBone == null && _animator.isHuman)
            {
                _targetBone = _animator.GetBoneTransform(HumanBodyBones.Chest);
                
                if (_targetBone == null)
                {
                    // Chestがなければ一つ下のSpineにフォールバック
                    _targetBone = _animator.GetBoneTransform(HumanBodyBones.Spine);
                }
            }

            // An explicitly assigned bone is kept as it is. Lookup only happens for a humanoid
            // with no bone set, and if both the lookup and the assignment are missing, the
            // component disables itself.
            if (_targetBone == null)
            {
                Debug.LogError($"[{nameof(UpperBodyShockReactor)}] Target Bone is not assigned and could not be found automatically on {gameObject.name}.");
                enabled = false;
                return;
            }
        }

        private void OnEnable()
        {
            _isShocking = false;
            _currentTime = 0f;
            // Drawing a fresh interval here means that re-enabling the component restarts the
            // random countdown from zero.
            ResetRandomTimer();
        }

        /// <summary>
        /// Random triggers fire here in Update, so LateUpdate in the same frame already advances
        /// the new shock by one deltaTime before its first rotation.
        /// </summary>
        private void Update()
        {
            UpdateRandomTrigger();
        }

        private void LateUpdate()
        {
            if (!_isShocking)
            {
                return;
            }

            _currentTime += Time.deltaTime;

            if (_currentTime >= _activeDuration)
            {
                _isShocking = false;
                _currentTime = 0f;
                return;
            }

            ApplyShockRotation();
        }

        /// <summary>
        /// ランダム発火のON/OFFを切り替えます
        /// </summary>
        public void SetAutoRandomTrigger(bool enabled)
        {
            // Turning it on always restarts the countdown with a new interval. Turning it off
            // leaves the timer where it was, though the next enable resets it anyway.
            _autoRandomTrigger = enabled;
            if (enabled)
            {
                ResetRandomTimer();
            }
        }

        /// <summary>
        /// ランダム発火をONにします
        /// </summary>
        public void EnableAutoRandomTrigger()
        {
            SetAutoRandomTrigger(true);
        }

        /// <summary>
        /// ランダム発火をOFFにします
        /// </summary>
        public void DisableAutoRandomTrigger()
        {
            SetAutoRandomTrigger(false);
        }

        /// <summary>
        /// ランダム発火モードを発動（インデックス指定なし。完全ランダム）
        /// </summary>
        public void PlayRandomMode()
        {
            _fixedRandomIndex = -1;
            EnableAutoRandomTrigger();
        }

        /// <summary>
        /// ランダム発火モードを発動（指定したプリセットのみをランダムな間隔で発火）
        /// </summary>
        /// <param name="index">使用するプリセットのインデックス（-1の場合は完全ランダム）</param>
        public void PlayRandomMode(int index)
        {
            // Any index outside the preset list, not just -1, ends up as a random pick in
            // TriggerRandomShock.
            _fixedRandomIndex = index;
            EnableAutoRandomTrigger();
        }

        /// <summary>
        /// ランダム発火モードを停止します（Unity Timelineやイベントからの呼び出し用）
        /// </summary>
        public void StopRandomMode()
        {
            DisableAutoRandomTrigger();
        }

        /// <summary>
        /// ショックの発動を強制停止し、デフォルトの状態に戻します
        /// </summary>
        public void ForceStopShock()
        {
            // Only stops further rotation; the offset applied in the last frame is not undone
            // here.
            _isShocking = false;
            _currentTime = 0f;
        }

        /// <summary>
        /// 1回だけ指定したインデックスのプリセットを発動します（ランダムにはしません）
        /// </summary>
        public void PlayOnce(int index)
        {
            TriggerShock(index);
        }

        /// <summary>
        /// 1回だけ指定した名前のプリセットを発動します（ランダムにはしません）
        /// </summary>
        public void PlayOnce(string presetName)
        {
            TriggerShock(presetName);
        }

        /// <summary>
        /// デフォルトのプリセット（0番）を1回だけ発動します
        /// </summary>
        public void PlayOnce()
        {
            TriggerShock(0);
        }

        /// <summary>
        /// 外部（イベント等）からショックを手動発火させるメソッド
        /// </summary>
        public void TriggerShock()
        {
            // 引数なしの場合のデフォルトプリセット（0番）を呼び出す
            TriggerShock(0);
        }

        /// <summary>
        /// 外部から指定したインデックスのプリセットでショックを発火させます
        /// </summary>
        public void TriggerShock(int index)
        {
            // Out-of-range or missing-list requests log a warning and leave any running shock
            // untouched.
            if (_presets == null || index < 0 || index >= _presets.Count)
            {
                Debug.LogWarning($"[{nameof(UpperBodyShockReactor)}] Invalid preset index: {index}");
                return;
            }

            ApplyPreset(_presets[index]);
        }

        /// <summary>
        /// 外部から指定した名前のプリセットでショックを発火させます
        /// </summary>
        public void TriggerShock(string presetName)
        {
            // List.Find returns the first preset whose Name matches exactly, so when names are
            // duplicated, the later presets cannot be reached by name.
            ShockPreset targetPreset = _presets.Find(p => p.Name == presetName);
            if (targetPreset == null)
            {
                Debug.LogWarning($"[{nameof(UpperBodyShockReactor)}] Preset not found: {presetName}");
                return;
            }

            ApplyPreset(targetPreset);
        }

        private void UpdateRandomTrigger()
        {
            if (!_autoRandomTrigger)
            {
                return;
            }

            _randomTimer += Time.deltaTime;
            // Resetting to zero drops any overshoot, so the next interval is measured from this
            // frame.
            if (_randomTimer >= _nextRandomInterval)
            {
                TriggerRandomShock();
                ResetRandomTimer();
            }
        }

        private void TriggerRandomShock()
        {
            if (_presets == null || _presets.Count == 0)
            {
                return;
            }

            int randomIndex;
            // Random.Range with ints excludes the upper bound, so randomIndex runs from 0 to
            // Count-1.
            if (_fixedRandomIndex >= 0 && _fixedRandomIndex < _presets.Count)
            {
                randomIndex = _fixedRandomIndex;
            }
            else
            {
                randomIndex = Random.Range(0, _presets.Count);
            }
            
            TriggerShock(randomIndex);
        }

        private void ResetRandomTimer()
        {
            _randomTimer = 0f;
            _nextRandomInterval = Random.Range(_minRandomInterval, _maxRandomInterval);
        }

        /// <summary>
        /// A new preset replaces the active values and restarts the clock even if a shock is
        /// running, cutting the old one short.
        /// </summary>
        private void ApplyPreset(ShockPreset preset)
        {
            _activeDuration = preset.Duration;
            _activeFrequency = preset.Frequency;
            _activeMagnitude = preset.Magnitude;
            _activeAxisNormalized = preset.ShakeAxis.normalized;

            _currentTime = 0f;
            _isShocking = true;
        }

        /// <summary>
        /// Unlike the lower-body wave, the sign is kept here, so the bone swings both ways. With
        /// the default preset (0.4 s, 25, 15°) at 0.1 s, the damping is 0.75² = 0.5625 and sin(2.5
        /// rad) ≈ 0.60, giving about +5.05°. At 0.2 s it is 0.25 × sin(5 rad) ≈ -0.96, giving about
        /// -3.6°.
        /// </summary>
        private void ApplyShockRotation()
        {
            // 減衰度 (1から0へ)
            float dampFactor = 1f - (_currentTime / _activeDuration);
            dampFactor *= dampFactor; // より滑らかな減衰カーブ

            // 距離と反発の波形計算
            float wave = Mathf.Sin(_currentTime * _activeFrequency) * _activeMagnitude * dampFactor;
            Quaternion shockRot = Quaternion.AngleAxis(wave, _activeAxisNormalized);

            // The axis was normalized in ApplyPreset, so the default (1.2, 0.2, 0.5) turns mostly
            // about local X. The rotation stacks onto whatever the bone holds at LateUpdate and is
            // not removed here.
            _targetBone.localRotation *= shockRot;
        }
    }
}
