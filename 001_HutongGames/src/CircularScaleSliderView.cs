/*
 * Maps a slider's value onto the uniform local scale of a circle image: the raw value is
 * normalized against the slider's range, then interpolated between minScale and maxScale. Awake
 * applies the current value once and subscribes, OnDestroy unsubscribes, and callers can push a
 * normalized value directly or set the raw slider value, which returns through the listener.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// 0.0~1.0正規化スライダー値で
/// 内側負グラデーション画像をスケール変化させることに特化。
/// スライダー以外のOnValueChangedは一切使用しない。
/// </summary>
[DisallowMultipleComponent]
public class CircularScaleSliderView : MonoBehaviour
{
    [Header("必須UI参照")]
    [SerializeField] private Slider targetSlider;
    [SerializeField] private RectTransform circleImageRect;

    [Header("スケール設定")]
    [SerializeField] private float minScale = 0f;
    [SerializeField] private float maxScale = 1f;

    [Header("イベント")]
    public UnityEvent<float> OnNormalizedValueApplied;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    private float sliderMin;
    private float sliderMax;

    private void Awake()
    {
        if (targetSlider == null || circleImageRect == null)
        {
            Debug.LogError("[CircularScaleSliderView] 必須参照が未設定です");
            enabled = false;
            return;
        }

        // The range is cached once, so later changes to the slider's min or max are not picked up.
        sliderMin = targetSlider.minValue;
        sliderMax = targetSlider.maxValue;

        ApplyFromSliderValue(targetSlider.value);

        targetSlider.onValueChanged.AddListener(ApplyFromSliderValue);
    }

    private void OnDestroy()
    {
        if (targetSlider != null)
        {
            targetSlider.onValueChanged.RemoveListener(ApplyFromSliderValue);
        }
    }

    private void ApplyFromSliderValue(float rawValue)
    {
        // With a 0–100 slider, raw 25 gives 0.25 and, with scale 0 to 1, a circle scale of 0.25;
        // if min equals max InverseLerp returns 0.
        float normalized = Mathf.InverseLerp(sliderMin, sliderMax, rawValue);
        ApplyNormalizedValue(normalized);
    }

    /// <summary>
    /// 外部からのプロパティ反映メソッド
    /// value01は0.0~1.0範囲が保証されていることを期待
    /// </summary>
    public void ApplyNormalizedValue(float value01)
    {
        // 基本値補正 (小数点誤差・不正値対策)
        float inputScale = Mathf.Lerp(minScale, maxScale, Mathf.Clamp01(value01));

        circleImageRect.localScale = Vector3.one * inputScale;
        // Listeners receive value01 as passed in, unclamped, while the scale uses the clamped
        // value.
        OnNormalizedValueApplied?.Invoke(value01);

        if (enableDebugLog)
        {
            Debug.Log($"[CircularScaleSliderView] Raw:{targetSlider.value} Normalized:{value01}");
        }
    }

    /// <summary>
    /// 外部値変更時にSlider値へ反映
    /// </summary>
    public void SetSliderRawValue(float rawValue)
    {
        // Assigning the slider value raises onValueChanged when it differs, which drives
        // ApplyFromSliderValue.
        targetSlider.value = Mathf.Clamp(rawValue, sliderMin, sliderMax);
    }
}
