/*
 * Recolours a slider's normal tint every frame from coordinator state. While the coordinator
 * reports IsIncreasing, the colour oscillates between initialColor and risingFlashColor; otherwise
 * it stays initialColor. OnDiscreteIncrease starts a short pulse that overlays discretePulseColor
 * and fades back to that base colour.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// スライダーの色を状態に応じて制御する。
/// 段階レベル加算時にハイライトし、通常成長中は点滅させる。
/// </summary>
public class BrushAwakenSliderColorController : MonoBehaviour
{
    [Header("参照")]
    [SerializeField] private Slider targetSlider;
    [SerializeField] private BrushLevelCoordinator3Way coordinator;

    [Header("通常時の点滅設定")]
    [SerializeField] private Color initialColor = Color.white;    // 潜在量0%の時の色
    [SerializeField] private Color risingFlashColor = Color.yellow; // 成長中に一瞬光る色
    [SerializeField] private float flashSpeed = 4f;               // 点滅速度

    [Header("段階加算時のパルス設定")]
    [SerializeField] private Color discretePulseColor = Color.cyan;  // 段階加算時に光る色（水色）
    [SerializeField] private float pulseDuration = 0.5f;             // パルスの維持時間（秒）

    private float pulseTimer = 0f;

    private void Start()
    {
        if (targetSlider == null) targetSlider = GetComponent<Slider>();
        
        // 初期状態
        SetSliderNormalColor(initialColor);
    }

    private void Update()
    {
        if (targetSlider == null || coordinator == null) return;

        if (pulseTimer > 0f)
        {
            // パルス再生中
            pulseTimer -= Time.deltaTime;
            // t runs from 1 down to 0, so the colour starts at the pulse colour and ends at the
            // base; with pulseDuration 0.5 and 0.25 s left, t is 0.5, halfway. A pulseDuration of
            // 0 never enters this branch because the timer is then set to 0.
            float t = Mathf.Clamp01(pulseTimer / pulseDuration);
            
            // 今の通常色からパルス色へ時間経過で戻していく
            Color baseColor = GetBaseColor();
            SetSliderNormalColor(Color.Lerp(baseColor, discretePulseColor, t));
        }
        else
        {
            // 通常状態
            Color currentColor = GetBaseColor();
            SetSliderNormalColor(currentColor);
        }
    }

    /// <summary>
    /// 潜在量が段階的に加算された瞬間に呼び出す
    /// </summary>
    public void OnDiscreteIncrease()
    {
        pulseTimer = pulseDuration;
    }

    private Color GetBaseColor()
    {
        if (coordinator.IsIncreasing)
        {
            // Sine shifted into 0..1; with flashSpeed 4, one full flash cycle lasts 2π/4 ≈ 1.57 s.
            float t = (Mathf.Sin(Time.time * flashSpeed) + 1f) * 0.5f;
            return Color.Lerp(initialColor, risingFlashColor, t);
        }
        return initialColor;
    }

    private void SetSliderNormalColor(Color color)
    {
        // ColorBlock is a struct, so the modified copy must be assigned back for the change to
        // take effect.
        var colors = targetSlider.colors;
        colors.normalColor = color;
        targetSlider.colors = colors;
    }
}
