/*
 * Connects an optional 0..1 slider, optional reset and +/- buttons and an optional label to the
 * vertical offset held by the DialogPositionSettingsManager instance. Start registers the UI
 * listeners, subscribes to VerticalOffsetChanged and then calls SyncFromSettings to show the
 * current offset; OnDestroy removes every listener it added. User input only writes to the
 * manager, and the manager's change event flows back through SyncFromSettings, so the manager
 * alone holds the value. The _isSyncingFromSettings flag keeps the slider write made during a sync
 * from being sent back as a new offset.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI スライダーと DialogPositionSettingsManager を接続するコンポーネント。
/// 
/// 【使い方】
/// 1. Canvas内に UI Slider を配置（min: 0、max: 1）
/// 2. このコンポーネントを下記のいずれかに追加：
///    - BrightnessManager プレハブの子要素
///    - Canvas のアタッチ先
///    - シーン上に配置した独立 GameObject
/// 3. Inspector でスライダーと他のUI要素（任意）を割り当て
/// 
/// 【ボタンモード】
/// - スライダーがない場合：±ボタンのみで操作可能
/// - スライダー + ボタン：スライダーが主要UI、ボタンは補助
/// - リセットボタンで初期値に戻す
/// </summary>
[AddComponentMenu("VR Helpers/Dialog Position Slider Binder")]
public class DialogPositionSliderBinder : MonoBehaviour
{
    // ====== スライダー参照 ======
    [Header("UI 参照 - スライダー")]
    [SerializeField] private Slider targetSlider;

    [Tooltip("現在の追加オフセットを表示するTextMeshProUGUI（任意）")]
    [SerializeField] private TextMeshProUGUI valueLabel;

    // ====== ボタン参照（+/- モード） ======
    [Header("UI 参照 - ボタン")]
    [Tooltip("デフォルト（追加オフセット0）に戻すリセットボタン（任意）")]
    [SerializeField] private Button resetButton;

    [Tooltip("位置を上げる + ボタン（任意）")]
    [SerializeField] private Button increaseButton;

    [Tooltip("位置を下げる - ボタン（任意）")]
    [SerializeField] private Button decreaseButton;

    // ====== +/- モード設定 ======
    [Header("+/- ボタン設定")]
    [Tooltip("+/- ボタン1回あたりの増減量（m）。Inspectorで自由に調整できます。")]
    [SerializeField] private float stepAmount = 0.05f;

    // ====== デバッグ ======
    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    /// <summary>
    /// The default uses a three-section numeric format: positive values get a plus sign, negative
    /// values a minus sign, and zero shows plain, all with two decimals; for example 0.05 becomes
    /// "+0.05 m" and -0.1 becomes "-0.10 m".
    /// </summary>
    [Header("ラベル表示")]
    [Tooltip("{0} がm単位の追加オフセットに置換されます。")]
    [SerializeField] private string labelFormat = "{0:+0.00;-0.00;0.00} m";

    private DialogPositionSettingsManager _settings;
    /// <summary>
    /// True only while SyncFromSettings writes to the slider. Setting Slider.value fires
    /// onValueChanged at once, and OnSliderChanged checks this flag to drop that echo.
    /// </summary>
    private bool _isSyncingFromSettings;

    private void Start()
    {
        _settings = DialogPositionSettingsManager.Instance;
        // With no manager instance, the component disables itself before subscribing to anything,
        // and OnDestroy's null check on _settings covers this case.
        if (_settings == null)
        {
            Debug.LogWarning("[DialogPositionSliderBinder] DialogPositionSettingsManager が見つかりません。BrightnessManager Prefab に追加してください。", this);
            enabled = false;
            return;
        }

        // スライダー初期化
        if (targetSlider != null)
        {
            // The slider always works in a normalized 0..1 range, which SliderToOffset maps onto
            // the manager's MinOffset..MaxOffset whatever the Inspector range was.
            targetSlider.minValue = 0f;
            targetSlider.maxValue = 1f;
            targetSlider.wholeNumbers = false;
            targetSlider.onValueChanged.AddListener(OnSliderChanged);
        }

        // ボタン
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

        // Subscribing before the first sync means later changes from any other caller also refresh
        // this UI.
        _settings.VerticalOffsetChanged += OnVerticalOffsetChanged;
        SyncFromSettings();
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

        if (_settings != null)
        {
            _settings.VerticalOffsetChanged -= OnVerticalOffsetChanged;
        }
    }

    private void OnSliderChanged(float sliderValue)
    {
        if (_isSyncingFromSettings || _settings == null)
        {
            return;
        }

        // For example, with MinOffset -0.5 and MaxOffset 0.5, a slider value of 0.25 gives an
        // offset of -0.25.
        float offset = SliderToOffset(sliderValue, _settings.MinOffset, _settings.MaxOffset);
        _settings.SetVerticalOffset(offset);

        if (enableDebugLog)
        {
            Debug.Log($"[DialogPositionSliderBinder] Slider {sliderValue:F3} -> Offset {offset:F3}", this);
        }
    }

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
        if (_settings == null)
        {
            return;
        }

        // The slider and label are not touched here; they are expected to refresh through
        // VerticalOffsetChanged.
        _settings.ResetToDefault();

        if (enableDebugLog)
        {
            Debug.Log($"[DialogPositionSliderBinder] リセットしました。", this);
        }
    }

    private void OnVerticalOffsetChanged(float offset)
    {
        SyncFromSettings();
    }

    private void ApplyStep(float delta)
    {
        if (_settings == null)
        {
            return;
        }

        // The step is added to the current offset with no clamp in this method, so any limit is up
        // to SetVerticalOffset. For example, 0.10 plus the default step gives 0.15.
        _settings.SetVerticalOffset(_settings.VerticalOffset + delta);

        if (enableDebugLog)
        {
            // VerticalOffset is read after the set, so the log shows the value as the manager
            // stored it.
            Debug.Log($"[DialogPositionSliderBinder] ステップ {delta:+0.00;-0.00;0.00} -> {_settings.VerticalOffset:F3}", this);
        }
    }

    private void SyncFromSettings()
    {
        if (_settings == null)
        {
            return;
        }

        _isSyncingFromSettings = true;

        if (targetSlider != null)
        {
            // InverseLerp clamps to 0..1, so an offset outside the range pins the slider to one
            // end. An offset of 0 in the range -0.5..0.5 gives 0.5.
            targetSlider.value = OffsetToSlider(_settings.VerticalOffset, _settings.MinOffset, _settings.MaxOffset);
        }

        if (valueLabel != null)
        {
            // 常にm単位を表示
            valueLabel.SetText(string.Format(labelFormat, _settings.VerticalOffset));
        }

        // The flag is cleared only after both UI writes, so any slider callback raised during them
        // is ignored.
        _isSyncingFromSettings = false;
    }

    // ユーティリティ
    private static float SliderToOffset(float sliderValue, float minOffset, float maxOffset)
    {
        // Mathf.Lerp clamps its third argument to 0..1, so slider values outside that range cannot
        // push the offset past MinOffset or MaxOffset.
        return Mathf.Lerp(minOffset, maxOffset, sliderValue);
    }

    private static float OffsetToSlider(float offset, float minOffset, float maxOffset)
    {
        return Mathf.InverseLerp(minOffset, maxOffset, offset);
    }
}
