/*
 * Copies per-tag point values from a MultiTagOverlapPointAccumulatorSimple into Sliders and
 * TextMeshPro labels, one TagBinding per tag. Update and ForceRefreshNow share RefreshInternal,
 * which reads each tag's value either as a percent of its max or as the raw point. It skips
 * bindings whose value moved by no more than 0.01 unless forced, then writes the slider and the
 * text. DefaultExecutionOrder 220 runs this Update after scripts at the default order.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 複数タグ版：MultiTagOverlapPointAccumulatorSimple からタグ名で値を取り、
/// 指定したタグの Slider へ反映。値変化時のみ更新（負荷低減）。
/// </summary>
[DisallowMultipleComponent]
[AddComponentMenu("Game/UI/Tag Points Slider Binder")]
[DefaultExecutionOrder(220)]
public class TagPointsSliderBinder : MonoBehaviour
{
    [Serializable]
    public class TagBinding
    {
        [Tooltip("対象のタグ名（AccumulatorのTagPointConfig.targetTag と一致させてください）")]
        public string tagName = "Target";

        [Header("表示設定")]
        [Tooltip("ON=正規化(0..100%)、OFF=実値(currentPoint)を表示")]
        public bool normalizedPercent = true;

        [Tooltip("0..100% 入力値を Slider の min/max に線形マップ（ON推奨）")]
        public bool mapPercentToSliderRange = true;

        [Tooltip("入力値を 0..100 にクランプ")]
        public bool clampPercent01to100 = true;

        [Header("UI")]
        public Slider slider;
        public TextMeshProUGUI valueText;

        [Tooltip("小数点以下の桁。-1で表示そのまま")]
        [Range(-1, 4)] public int decimalDigits = 0;

        /// <summary>
        /// Starts far from any shown value so the first refresh always writes the UI.
        /// </summary>
        [HideInInspector] public float lastShown = -999f;
    }

    [Header("参照元")]
    [SerializeField] private MultiTagOverlapPointAccumulatorSimple accumulator;

    [Header("タグUIリスト")]
    [SerializeField] private TagBinding[] bindings = new TagBinding[0];

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    void Reset()
    {
        if (!accumulator)
        {
            accumulator = UnityEngine.Object.FindObjectOfType<MultiTagOverlapPointAccumulatorSimple>(true);
        }
    }

    void Update()
    {
        RefreshInternal(force: false);
    }

    public void ForceRefreshNow()
    {
        RefreshInternal(force: true);
    }

    private void RefreshInternal(bool force)
    {
        if (!accumulator || bindings == null) return;

        for (int i = 0; i < bindings.Length; i++)
        {
            var b = bindings[i];
            if (b == null) continue;

            float shown;

            if (b.normalizedPercent)
            {
                float max = accumulator.GetMaxPoint(b.tagName);
                // A max of zero or less shows 0% instead of dividing; for example, 30 points of
                // 120 gives 0.25, shown as 25%.
                float ratio = max > 0f ? accumulator.GetCurrentPoint(b.tagName) / max : 0f; // 0..1
                float percent = ratio * 100f;

                if (b.clampPercent01to100)
                {
                    if (percent < 0f) percent = 0f;
                    else if (percent > 100f) percent = 100f;
                }

                shown = percent;
            }
            else
            {
                shown = accumulator.GetCurrentPoint(b.tagName);
            }

            // Changes of 0.01 or less are skipped, so 25.004 after 25 leaves the UI as it is.
            if (!force && Mathf.Abs(shown - b.lastShown) <= 0.01f)
                continue;

            b.lastShown = shown;

            // 1) Slider
            if (b.slider)
            {
                if (b.normalizedPercent && b.mapPercentToSliderRange)
                {
                    float sliderMin = b.slider.minValue;
                    float sliderMax = b.slider.maxValue;
                    float range = sliderMax - sliderMin;

                    float t = shown; // 0..100
                    // With clamping off the percent can pass 100, but the mapped slider value is
                    // still held to the slider's range; 25% on a 10..20 slider gives 12.5.
                    float tNorm = t <= 0f ? 0f : (t >= 100f ? 1f : t / 100f);
                    // A slider whose min equals max gets its min.
                    float mapped = Mathf.Approximately(range, 0f) ? sliderMin : sliderMin + range * tNorm;
                    b.slider.value = mapped;
                }
                else
                {
                    b.slider.value = shown;
                }
            }

            // 2) Text
            if (b.valueText)
            {
                if (b.decimalDigits < 0)
                {
                    // -1 writes the float's default ToString form with no rounding.
                    b.valueText.text = shown.ToString();
                }
                else
                {
                    // For example, 2 digits turn 12.3456 into 1234.56, which rounds to 1235 and
                    // divides back to 12.35, formatted as "12.35"; 0 digits round to a whole
                    // number and print it without decimals.
                    float f = b.decimalDigits == 0 ? 1f : Mathf.Pow(10f, b.decimalDigits);
                    float rounded = Mathf.Round(shown * f) / f;

                    if (b.decimalDigits == 0)
                        b.valueText.text = Mathf.FloorToInt(rounded).ToString();
                    else
                        b.valueText.text = rounded.ToString("F" + b.decimalDigits.ToString());
                }
            }

            if (enableDebugLog)
            {
                Debug.Log($"[TagPointsSliderBinder] tag='{b.tagName}' val={shown}", this);
            }
        }
    }

    public void SetAccumulator(MultiTagOverlapPointAccumulatorSimple acc) => accumulator = acc;
    public void SetEnableDebugLog(bool on) => enableDebugLog = on;
}
