/*
 * Pushes a 0..100 awaken value into a UI Slider and an optional TextMeshPro percent label. Awake
 * can set the slider's range to match the chosen scale. Each SetAwakenPercent call then clamps its
 * input and writes the slider value in that scale. It rewrites the label only when the shown
 * percent changes, unless that check is turned off.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 目覚めゲージ（Slider）をスクリプトから 0..100% で操作するだけの軽量バインダー。
/// - SetAwakenPercent(float) だけ叩けば Slider と％表示が更新されます。
/// - Slider の許容値が 0..100 の場合は「％＝値」で、0..1 運用の場合は自動で正規化します。
/// </summary>
public class AwakenGaugeSliderBinder : MonoBehaviour
{
    [Header("参照")]
    [SerializeField] private Slider targetSlider;                    // 直接アサイン
    [SerializeField] private TextMeshProUGUI percentLabelTMP;        // 任意：％表示用

    [Header("スライダー設定")]
    [SerializeField]
    [Tooltip("true: スライダーを0..100スケールで運用（推奨）/ false: 0..1に正規化して運用")]
    private bool sliderUses0to100 = true;

    [SerializeField]
    [Tooltip("Awake時にスライダーのmin/maxを自動で 0..100 または 0..1 に合わせます")]
    private bool autoConfigureSliderRange = true;

    [Header("表示設定（任意）")]
    [SerializeField, Tooltip("少数を丸める桁数（例：0なら整数％表示）")]
    private int percentageDecimalDigits = 0;

    [SerializeField, Tooltip("値が変化した時のみラベル更新（負荷削減）")]
    private bool updateLabelOnChangeOnly = true;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    /// <summary>
    /// Starts outside 0..100 so the first SetAwakenPercent call always rewrites the label.
    /// </summary>
    private float _lastShownPercent = -999f;

    private void Awake()
    {
        if (targetSlider && autoConfigureSliderRange)
        {
            // With autoConfigureSliderRange off, the slider's own min/max must already match
            // sliderUses0to100, since SetAwakenPercent writes raw 0..100 or 0..1 values.
            if (sliderUses0to100)
            {
                // 期待：0..100
                targetSlider.minValue = 0f;
                targetSlider.maxValue = 100f;
                // wholeNumbers は「整数％」を望む時だけ ON
                if (percentageDecimalDigits <= 0)
                    targetSlider.wholeNumbers = true;
                else
                    targetSlider.wholeNumbers = false;
            }
            else
            {
                // 期待：0..1 正規化
                targetSlider.minValue = 0f;
                targetSlider.maxValue = 1f;
                if (targetSlider.wholeNumbers)
                    targetSlider.wholeNumbers = false; // 0..1 では整数化は通常不向き
            }
        }
    }

    /// <summary>
    /// 0..100% で目覚めゲージを更新。
    /// Slider は 0..100（推奨）または 0..1（自動正規化）どちらにも対応。
    /// </summary>
    public void SetAwakenPercent(float percent0to100)
    {
        float clampedPercent = Mathf.Clamp(percent0to100, 0f, 100f);

        // 1) Slider 反映
        if (targetSlider)
        {
            if (sliderUses0to100)
            {
                targetSlider.value = clampedPercent;
            }
            else
            {
                targetSlider.value = clampedPercent / 100f; // 0..1 正規化で反映
            }
        }

        // 2) ％ラベル更新
        if (percentLabelTMP)
        {
            // With updateLabelOnChangeOnly on, repeated calls with the same clamped percent leave
            // the label untouched; turning it off rewrites the label on every call.
            if (!updateLabelOnChangeOnly || !Mathf.Approximately(_lastShownPercent, clampedPercent))
            {
                _lastShownPercent = clampedPercent;

                string text;
                if (percentageDecimalDigits <= 0)
                {
                    // Integer mode rounds to the nearest whole percent, e.g. 42.6 becomes "43%".
                    int asInt = Mathf.RoundToInt(clampedPercent);
                    text = asInt.ToString() + "%";
                }
                else
                {
                    // Digits are capped at 3, so a setting of 5 formats 42.56789 as "42.568%";
                    // with 2 it would read "42.57%".
                    int digits = Mathf.Clamp(percentageDecimalDigits, 0, 3);
                    text = clampedPercent.ToString("F" + digits.ToString()) + "%";
                }

                percentLabelTMP.SetText(text);
            }
        }

        if (enableDebugLog)
        {
            Debug.Log($"[AwakenGaugeSliderBinder] UI ← {clampedPercent:0.###}%", this);
        }
    }
}
