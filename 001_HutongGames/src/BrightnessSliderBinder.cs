/*
 * Keeps a 0–1 UI slider, an optional text label and optional reset and +/- buttons in step with
 * the exposure offset held by the BrightnessManager singleton. When the user drags, the value goes
 * from slider to offset to manager. When a button is pressed, the manager changes first and its
 * value is then pushed back into the slider. The _isSyncingFromManager flag is raised around every
 * programmatic slider write so the slider's change event does not send the value back to the
 * manager. If Start finds no manager, the component disables itself and wires no listeners.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 輝度調整専用 Slider と BrightnessManager を仲介するバインダー。
///
/// - Slider 値からオフセットへの変換および逆変換
/// - value label の更新
/// - リセットボタン連携
/// - +/- ステップボタン連携
/// </summary>
[AddComponentMenu("VR Helpers/Brightness Slider Binder")]
public class BrightnessSliderBinder : MonoBehaviour
{
    [Header("UI 参照 - スライダー")]
    [Tooltip("輝度調整用の Slider。minValue/maxValue は自動で 0〜1 に設定されます。")]
    [SerializeField]
    private Slider targetSlider;

    [Tooltip("現在値を表示する TextMeshProUGUI（任意）")]
    [SerializeField]
    private TextMeshProUGUI valueLabel;

    [Header("UI 参照 - ボタン")]
    [Tooltip("デフォルトに戻すリセットボタン（任意）")]
    [SerializeField]
    private Button resetButton;

    [Tooltip("明るさを増加させる + ボタン（任意）")]
    [SerializeField]
    private Button increaseButton;

    [Tooltip("明るさを減少させる - ボタン（任意）")]
    [SerializeField]
    private Button decreaseButton;

    [Header("+/- ボタン設定")]
    [Tooltip("+/- ボタン1回あたりの増減量。Inspectorで自由に調整できます。")]
    [SerializeField]
    private float stepAmount = 0.5f;

    [Header("デバッグ")]
    [SerializeField]
    private bool enableDebugLog = false;

    [Header("ラベル表示設定")]
    [Tooltip("ラベルのフォーマット。{0} が現在のオフセット値に置換されます。\n例: \"{0:+0.##;-0.##;0}\" → \"+1.5\" / \"-0.5\" / \"0\"")]
    [SerializeField]
    private string labelFormat = "{0:+0.##;-0.##;0}";

    /// <summary>
    /// True only while this script itself writes targetSlider.value; OnSliderChanged returns early
    /// while it is set.
    /// </summary>
    private bool _isSyncingFromManager = false;

    #region Unity Lifecycle

    private void Start()
    {
        BrightnessManager manager = BrightnessManager.Instance;
        if (manager == null)
        {
            Debug.LogWarning("[BrightnessSliderBinder] BrightnessManager が見つかりません。シーンに BrightnessManager を配置してください。", this);
            // Disabling here leaves every listener unregistered, so the slider and buttons do
            // nothing without a manager.
            enabled = false;
            return;
        }

        // Slider を設定
        if (targetSlider != null)
        {
            // Both mapping helpers assume a continuous 0–1 range, so any range set in the
            // Inspector is overwritten here.
            targetSlider.minValue = 0f;
            targetSlider.maxValue = 1f;
            targetSlider.wholeNumbers = false;

            _isSyncingFromManager = true;
            targetSlider.value = OffsetToSlider(manager.ExposureOffset, manager.MinOffset, manager.MaxOffset);
            _isSyncingFromManager = false;

            targetSlider.onValueChanged.AddListener(OnSliderChanged);
        }

        // ボタンのイベント設定
        if (resetButton != null)
        {
            resetButton.onClick.AddListener(OnResetClicked);
        }
        if (increaseButton != null)
        {
            increaseButton.onClick.AddListener(OnIncreaseClicked);
        }
        if (decreaseButton != null)
        {
            decreaseButton.onClick.AddListener(OnDecreaseClicked);
        }

        UpdateLabel(manager.ExposureOffset);

        if (enableDebugLog)
        {
            Debug.Log($"[BrightnessSliderBinder] 初期化完了。現在値 = {manager.ExposureOffset:F2}", this);
        }
    }

    private void OnDestroy()
    {
        if (targetSlider != null)
        {
            targetSlider.onValueChanged.RemoveListener(OnSliderChanged);
        }
        if (resetButton != null)
        {
            resetButton.onClick.RemoveListener(OnResetClicked);
        }
        if (increaseButton != null)
        {
            increaseButton.onClick.RemoveListener(OnIncreaseClicked);
        }
        if (decreaseButton != null)
        {
            decreaseButton.onClick.RemoveListener(OnDecreaseClicked);
        }
    }

    #endregion

    #region Slider Callback

    private void OnSliderChanged(float sliderValue)
    {
        if (_isSyncingFromManager)
        {
            return;
        }

        BrightnessManager manager = BrightnessManager.Instance;
        if (manager == null)
        {
            return;
        }

        // The offset sent to the manager and shown in the label is the mapped value, computed from
        // the manager's current limits on each call.
        float offset = SliderToOffset(sliderValue, manager.MinOffset, manager.MaxOffset);
        manager.SetExposureOffset(offset);

        UpdateLabel(offset);

        if (enableDebugLog)
        {
            Debug.Log($"[BrightnessSliderBinder] スライダー {sliderValue:F3} → offset {offset:F2}", this);
        }
    }

    #endregion

    #region Button Callbacks

    public void OnIncreaseClicked()
    {
        ApplyStep(stepAmount);
    }

    public void OnDecreaseClicked()
    {
        ApplyStep(-stepAmount);
    }

    public void OnResetClicked()
    {
        BrightnessManager manager = BrightnessManager.Instance;
        if (manager == null)
        {
            return;
        }

        manager.ResetToDefault();
        SyncSliderFromManager();
        UpdateLabel(manager.ExposureOffset);

        if (enableDebugLog)
        {
            Debug.Log("[BrightnessSliderBinder] リセットしました。", this);
        }
    }

    /// <summary>
    /// Asks the manager for the current offset plus delta, then reads ExposureOffset back, so the
    /// slider and label show whatever value the manager stored rather than the requested one.
    /// </summary>
    private void ApplyStep(float delta)
    {
        BrightnessManager manager = BrightnessManager.Instance;
        if (manager == null)
        {
            return;
        }

        manager.SetExposureOffset(manager.ExposureOffset + delta);
        SyncSliderFromManager();
        UpdateLabel(manager.ExposureOffset);

        if (enableDebugLog)
        {
            Debug.Log($"[BrightnessSliderBinder] ステップ {delta:+0.##;-0.##;0} → {manager.ExposureOffset:F2}", this);
        }
    }

    #endregion

    #region Helpers

    private void SyncSliderFromManager()
    {
        if (targetSlider == null)
        {
            return;
        }

        BrightnessManager manager = BrightnessManager.Instance;
        if (manager == null)
        {
            return;
        }

        // The guard keeps this programmatic change from re-entering OnSliderChanged and calling
        // SetExposureOffset a second time.
        _isSyncingFromManager = true;
        targetSlider.value = OffsetToSlider(manager.ExposureOffset, manager.MinOffset, manager.MaxOffset);
        _isSyncingFromManager = false;
    }

    private void UpdateLabel(float offset)
    {
        if (valueLabel == null)
        {
            return;
        }

        valueLabel.SetText(string.Format(labelFormat, offset), true);
    }

    /// <summary>
    /// Maps the slider piecewise so its midpoint always means offset 0, even when the limits are
    /// uneven: the lower half spans minOffset..0 and the upper half spans 0..maxOffset. With min -2
    /// and max 4, slider 0.25 gives Lerp(-2, 0, 0.5) = -1 and slider 0.75 gives Lerp(0, 4, 0.5) =
    /// 2.
    /// </summary>
    private static float SliderToOffset(float sliderValue, float minOffset, float maxOffset)
    {
        if (sliderValue <= 0.5f)
        {
            return Mathf.Lerp(minOffset, 0f, sliderValue / 0.5f);
        }

        return Mathf.Lerp(0f, maxOffset, (sliderValue - 0.5f) / 0.5f);
    }

    /// <summary>
    /// Inverse of SliderToOffset: with min -2 and max 4, offset -1 gives InverseLerp(-2, 0, -1) *
    /// 0.5 = 0.25, and offset 2 gives 0.5 + 0.5 * 0.5 = 0.75. InverseLerp clamps to 0..1, so
    /// offsets outside the limits pin the slider to an end.
    /// </summary>
    private static float OffsetToSlider(float offset, float minOffset, float maxOffset)
    {
        if (offset <= 0f)
        {
            return Mathf.InverseLerp(minOffset, 0f, offset) * 0.5f;
        }

        return 0.5f + Mathf.InverseLerp(0f, maxOffset, offset) * 0.5f;
    }

    #endregion
}
