/*
 * Raises a slider's value by a fixed step within an inspector-set range. The range is pushed onto
 * the slider in Awake, before every step and from each setter. Each step writes the new value to
 * an optional text with two decimals, and onMaxReached fires only on the step that reaches the
 * maximum from below.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// スライダーの現在値を指定量増やすコンポーネント
/// – minValue/maxValueをインスペクターで設定できます
/// – 値が最大値になったときにUnityEventを発火します
/// – デバッグログ出力可能
/// </summary>
public class SliderValueIncrementer : MonoBehaviour
{
    [Header("対象のSlider (必須)")]
    [SerializeField] private Slider targetSlider;

    [Header("インスペクターで設定する最小値")]
    [SerializeField] private float minValue = 0f;

    [Header("インスペクターで設定する最大値")]
    [SerializeField] private float maxValue = 100f;

    [Header("インクリメント値(加算量)")]
    [SerializeField] private float incrementValue = 1f;

    [Header("TextMeshPro用テキスト (任意)")]
    [SerializeField] private TextMeshProUGUI valueText;

    [Header("スライダー最大値に到達した時のUnityEvent")]
    public UnityEvent onMaxReached;

    [Header("デバッグログ出力 (初期値:OFF)")]
    [SerializeField] private bool debugLog = false;

    private void Awake()
    {
        ApplySliderRange();
    }

    private void ApplySliderRange()
    {
        if (targetSlider != null)
        {
            // Assigning the range to a Slider re-clamps its current value, so narrowing the range
            // can move the value.
            targetSlider.minValue = minValue;
            targetSlider.maxValue = maxValue;
        }
    }

    public void IncrementSliderValue()
    {
        if (targetSlider == null)
        {
            if (debugLog) Debug.LogWarning("[SliderValueIncrementer] targetSliderが設定されていません。");
            return;
        }

        // Re-applying the range before each step overwrites any range set directly on the slider
        // elsewhere.
        ApplySliderRange();

        float prevValue = targetSlider.value;
        // Example: range 0–100, step 30, previous 90 gives 120, clamped to 100. A negative step
        // counts down and stops at the minimum.
        float nextValue = Mathf.Clamp(prevValue + incrementValue, targetSlider.minValue, targetSlider.maxValue);
        // Unlike SetValueWithoutNotify, this assignment raises onValueChanged, so a
        // SliderMirrorDisplay using this slider as its source updates too.
        targetSlider.value = nextValue;

        // The text shows the clamped value formatted with "F2", so 42 appears as "42.00".
        if (valueText != null)
            valueText.text = nextValue.ToString("F2");

        if (debugLog)
            Debug.Log($"[SliderValueIncrementer] スライダー値を{incrementValue}増加: {nextValue}");

        // 最大値ぴったりに到達した時のみイベント発火
        if (prevValue < targetSlider.maxValue && Mathf.Approximately(nextValue, targetSlider.maxValue))
        {
            if (debugLog)
                Debug.Log("[SliderValueIncrementer] スライダーが最大値に到達: UnityEvent発火");
            onMaxReached?.Invoke();
        }
    }

    /// <summary>
    /// 外部から対象Sliderを差し替えたい場合
    /// </summary>
    public void SetTargetSlider(Slider slider)
    {
        targetSlider = slider;
        ApplySliderRange();
    }

    /// <summary>
    /// 外部から加算値を設定したい場合
    /// </summary>
    public void SetIncrementValue(float value)
    {
        incrementValue = value;
    }

    public void SetMinValue(float min)
    {
        minValue = min;
        ApplySliderRange();
    }

    public void SetMaxValue(float max)
    {
        maxValue = max;
        ApplySliderRange();
    }

    /// <summary>
    /// 外部からデバッグログを切り替え
    /// </summary>
    public void SetDebugLog(bool flag)
    {
        debugLog = flag;
    }
}
