/*
 * Combines two grip inputs into one Animator float, driven only by calls to SetLeftGrip and
 * SetRightGrip, not by a frame loop. Each setter clamps its input to 0..1 and stores it only if it
 * moved past applyThreshold. The sum, capped at 1, is then pushed to the Animator and the event
 * once it differs enough from the last pushed value.
 */
using UnityEngine;

/// <summary>
/// 左右グリップ値を足し算し、BlendTree(1D)へSetFloatするシンプル版。
/// 合計値が1でClamp（↑掴み開始を各0.5にすると想定: 0.3+0.3=0.6 → 1Dで0.6付近）
/// Unity 2020.3以降 / Inspector設定のみ
/// </summary>
public class DualGripSimpleBlend1D : MonoBehaviour
{
    [Header("Animator設定")]
    [SerializeField] private Animator targetAnimator;          // SetFloat対象
    [SerializeField] private string blendParamName = "Grip";   // floatパラメータ名
    [Tooltip("出力の平滑化（0で無効）")]
    [SerializeField] private float smoothing = 0f;             // 0なら即時反映

    [Header("出力制御")]
    [Tooltip("差分がこの値以上変化した時のみSetFloatを呼ぶ（負荷軽減）")]
    [SerializeField] private float applyThreshold = 0.001f;    

    [Header("デバッグ設定")]
    [SerializeField] private bool enableDebugLog = false;

    [Header("UnityEvent（任意）")]
    public UnityEngine.Events.UnityEvent<float> OnBlendValueChanged; // 値変化通知

    /// <summary>
    /// -1 means no parameter name was given, which blocks every write in ApplyToAnimator.
    /// </summary>
    private int _blendParamHash = -1;

    private float _leftGrip = 0f;
    private float _rightGrip = 0f;
    private float _currentValue = 0f;

    private float _lastApplied = 0f;

    private void Awake()
    {
        if (targetAnimator == null && enableDebugLog)
        {
            Debug.LogWarning($"{nameof(DualGripSimpleBlend1D)}: targetAnimatorが未設定です。");
        }
        if (!string.IsNullOrEmpty(blendParamName))
        {
            _blendParamHash = Animator.StringToHash(blendParamName);
        }
    }

    public void SetLeftGrip(float value)
    {
        value = Clamp01NoAlloc(value);
        // Input within applyThreshold of the stored grip is ignored, and the old value stays until
        // the input moves further away.
        if (Mathf.Abs(_leftGrip - value) > applyThreshold)
        {
            _leftGrip = value;
            UpdateBlend();
        }
    }

    public void SetRightGrip(float value)
    {
        value = Clamp01NoAlloc(value);
        if (Mathf.Abs(_rightGrip - value) > applyThreshold)
        {
            _rightGrip = value;
            UpdateBlend();
        }
    }

    private void UpdateBlend()
    {
        float summed = _leftGrip + _rightGrip;
        // Each grip is already in 0..1, so for example 0.7 + 0.6 = 1.3 is capped to 1.
        if (summed > 1f) summed = 1f;

        // Smoothing takes one lerp step per setter call, not per frame. With smoothing 0.5, a
        // current value of 0 and a sum of 1, the output becomes 0.5 and moves again only on the
        // next grip change.
        float newValue = (smoothing > 0f) ? Mathf.Lerp(_currentValue, summed, smoothing) : summed;
        _currentValue = newValue;

        if (Mathf.Abs(_lastApplied - newValue) > applyThreshold)
        {
            _lastApplied = newValue;
            ApplyToAnimator(newValue);
        }
    }

    private void ApplyToAnimator(float value)
    {
        if (targetAnimator != null && _blendParamHash != -1)
        {
            targetAnimator.SetFloat(_blendParamHash, value);
            // Fires only after a SetFloat, so listeners hear nothing without an Animator or
            // parameter name.
            OnBlendValueChanged?.Invoke(value);

            if (enableDebugLog)
                Debug.Log($"{nameof(DualGripSimpleBlend1D)}: Grip={value:0.000} (L={_leftGrip:0.00}, R={_rightGrip:0.00})", this);
        }
    }

    private static float Clamp01NoAlloc(float v)
    {
        // Matches Mathf.Clamp01 for ordinary numbers, while NaN fails both tests and passes
        // through.
        if (v < 0f) return 0f;
        if (v > 1f) return 1f;
        return v;
    }
}
