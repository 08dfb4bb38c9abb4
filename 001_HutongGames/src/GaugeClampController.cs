/*
 * Caps how far a Slider can be moved, in stages that are raised one at a time. While enabled it
 * listens to the slider's onValueChanged and pushes any value above the current stage's limit back
 * down to that limit. currentStage moves forward through the Unlock methods (LimitA, LimitB,
 * optionally LimitC, then Unlocked, where the slider's own maxValue applies) and moves back only
 * through ResetToLimitA, which also clamps at once.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UIスライダーの上限値を段階的に解除・制限するコントローラー
/// </summary>
[RequireComponent(typeof(Slider))]
public class GaugeClampController : MonoBehaviour
{
    public enum ClampStage
    {
        LimitA,   // 段階A: Limit A まで操作可能
        LimitB,   // 段階B: Limit B まで操作可能
        LimitC,   // 段階C: Limit C まで操作可能（useLimitC == true の場合）
        Unlocked  // 完全開放（Slider上限値まで操作可能）
    }

    [Header("■ UI Components")]
    [Tooltip("対象のスライダー。未指定の場合は自身のアタッチ先から取得します。")]
    [SerializeField] private Slider targetSlider;

    [Header("■ Limit Settings")]
    [Tooltip("段階Aの上限値（コンポーネントON時のデフォルト）")]
    [SerializeField, Range(0f, 100f)] private float limitA = 30f;
    [Tooltip("段階Bの上限値（Aをアンロックした後の上限）")]
    [SerializeField, Range(0f, 100f)] private float limitB = 60f;

    [Header("■ Limit C Settings")]
    [Tooltip("段階Cを使用するかどうか。オフの場合、Bをアンロックすると完全解放になります。")]
    [SerializeField] private bool useLimitC = true;
    [Tooltip("段階Cの上限値（Bをアンロックした後の上限）")]
    [SerializeField, Range(0f, 100f)] private float limitC = 90f;

    [Header("■ Runtime Status")]
    [Tooltip("現在のクランプ制限状態")]
    [SerializeField] private ClampStage currentStage = ClampStage.LimitA;

    /// <summary>
    /// Writing targetSlider.value inside the handler raises onValueChanged again; this flag makes
    /// that nested call return at once.
    /// </summary>
    private bool isClamping = false;

    private void Awake()
    {
        if (targetSlider == null)
        {
            if (!TryGetComponent<Slider>(out targetSlider))
            {
                Debug.LogError($"[{name}] Slider component is missing.");
                // Disabling here in Awake keeps OnEnable from running, so no listener is
                // registered without a slider.
                enabled = false;
                return;
            }
        }
    }

    /// <summary>
    /// Runs after Awake and on each re-enable; the direct call clamps any value that was set while
    /// the component was off.
    /// </summary>
    private void OnEnable()
    {
        if (targetSlider != null)
        {
            targetSlider.onValueChanged.AddListener(OnSliderValueChanged);
            // コンポーネントON時に現在値の安全確認を行う
            OnSliderValueChanged(targetSlider.value);
        }
    }

    private void OnDisable()
    {
        if (targetSlider != null)
        {
            targetSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
        }
    }

    private void OnSliderValueChanged(float value)
    {
        if (isClamping) return;

        float allowedLimit = GetCurrentLimit();
        // Only the upper side is clamped. With stage LimitA and limitA 30, dragging to 45 snaps
        // the value back to 30, while 0 to 30 pass untouched.
        if (value > allowedLimit)
        {
            isClamping = true;
            targetSlider.value = allowedLimit;
            isClamping = false;
        }
    }

    private float GetCurrentLimit()
    {
        switch (currentStage)
        {
            case ClampStage.LimitA:
                return limitA;
            case ClampStage.LimitB:
                return limitB;
            case ClampStage.LimitC:
                // UnlockB never enters LimitC when useLimitC is off, but the serialized field can
                // still hold it, and it then acts like Unlocked.
                return useLimitC ? limitC : targetSlider.maxValue;
            case ClampStage.Unlocked:
                return targetSlider.maxValue;
            default:
                return targetSlider.maxValue;
        }
    }

    /// <summary>
    /// 現在のステージに応じて、次のステージ（A → B → C → 解放）を解除します。
    /// 日常操作時はこのメソッドを使用してください。
    /// </summary>
    public void UnlockNext()
    {
        // Unlocked matches no branch, so calling this at the last stage does nothing.
        if (currentStage == ClampStage.LimitA)
        {
            UnlockA();
        }
        else if (currentStage == ClampStage.LimitB)
        {
            UnlockB();
        }
        else if (currentStage == ClampStage.LimitC)
        {
            UnlockC();
        }
    }

    /// <summary>
    /// A → B めくり
    /// </summary>
    public void UnlockA()
    {
        // Raising the limit never needs a clamp, so the Unlock methods leave the slider value
        // alone.
        currentStage = ClampStage.LimitB;
    }

    /// <summary>
    /// B → C めくり
    /// </summary>
    public void UnlockB()
    {
        currentStage = useLimitC ? ClampStage.LimitC : ClampStage.Unlocked;
    }

    /// <summary>
    /// C → 解放 めくり
    /// </summary>
    public void UnlockC()
    {
        currentStage = ClampStage.Unlocked;
    }

    /// <summary>
    /// 外部から一括で演出解除したい場合（デバッグ用）
    /// </summary>
    public void UnlockAll()
    {
        currentStage = ClampStage.Unlocked;
    }

    /// <summary>
    /// 初期状態（段階Aの制限）に戻します。
    /// </summary>
    public void ResetToLimitA()
    {
        currentStage = ClampStage.LimitA;
        // 段階を戻した瞬間に、現在の値が上限値を超えていたらクランプする安全処理
        if (enabled && targetSlider != null)
        {
            OnSliderValueChanged(targetSlider.value);
        }
    }
}
