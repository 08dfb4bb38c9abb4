/*
 * Mirrors one float into a set of display targets. Each target's slider is set without firing its
 * own listeners, and its TextMeshPro label shows the value as a rounded integer or to two
 * decimals, with an optional prefix and suffix. The value comes from the source slider's
 * onValueChanged, which is subscribed in OnEnable and removed in OnDisable with a cached delegate,
 * or from ApplyValue and SyncFromSource. After every target is updated, OnMirroredValueChanged
 * carries the raw value outward. Awake applies each target's interactable setting and, optionally,
 * the source's wholeNumbers once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// 任意の複数のスライダーへ、ソーススライダーの値をミラー表示する汎用スクリプト
/// - 他ExampleのIncrementer/Decrementer等の「ボタン押下でSlider.valueを加減算する仕組み」を完全保持
/// - ミラー先はデフォルト非操作（Interactable=false）
/// - OnValueChangedのリスナーは増やさない（本スクリプトを介して更新）
/// - TextMeshPro対応（任意でInt丸め、任意でPrefix/Suffix付与）
/// </summary>
[DisallowMultipleComponent]
public sealed class SliderMirrorDisplay : MonoBehaviour
{
    [Header("★ オリジナル（操作する側）のSlider")]
    [SerializeField] private Slider sourceSlider;

    [Header("★ ミラー表示ターゲット（複数可）")]
    [SerializeField] private MirrorTarget[] targets = Array.Empty<MirrorTarget>();

    [Header("イベント（外部制御向け）")]
    [Tooltip("ミラー値が更新された際に通知されます（外部のUIや処理へ連携したい場合に使用）。")]
    public FloatEvent OnMirroredValueChanged = new FloatEvent();

    [Header("デバッグ")]
    [SerializeField, Tooltip("デバッグログ出力を有効化（初期OFF）")] private bool enableDebugLogs = false;

    // インスタンスごとの登録・解除を確実に行うため、メソッド参照を保持
    private UnityAction<float> _cachedOnSourceChanged;

    #region Unity Lifecycle

    private void Awake()
    {
        if (sourceSlider == null)
        {
            LogWarn("sourceSlider が未設定です。必ず割り当ててください。");
        }

        // targets側の初期化
        var len = targets != null ? targets.Length : 0;
        for (int i = 0; i < len; i++)
        {
            var t = targets[i];
            if (t != null && t.slider != null)
            {
                // デフォルトは操作不可
                t.slider.interactable = t.interactable;

                // wholeNumbersをソースに合わせる場合は反映（明示上書き）
                if (t.matchWholeNumbersToSource && sourceSlider != null)
                {
                    t.slider.wholeNumbers = sourceSlider.wholeNumbers;
                }
            }
        }

        // Awake runs before OnEnable, so this delegate exists before the first AddListener, and
        // RemoveListener gets the same instance.
        _cachedOnSourceChanged = OnSourceValueChanged;
    }

    private void OnEnable()
    {
        // ソース Slider の値変更イベントにリスナー登録
        if (sourceSlider != null)
        {
            sourceSlider.onValueChanged.AddListener(_cachedOnSourceChanged);
            // 現在値で同期
            OnSourceValueChanged(sourceSlider.value);
        }
        else
        {
            LogInfo("sourceSlider 未設定。外部のUnityEvent(ApplyValue/SyncFromSource)で駆動可能です。");
        }
    }

    private void OnDisable()
    {
        if (sourceSlider != null)
        {
            sourceSlider.onValueChanged.RemoveListener(_cachedOnSourceChanged);
        }
    }

    #endregion

    #region Event Handlers / API

    /// <summary>
    /// ソーススライダーの値更新時の処理
    /// </summary>
    private void OnSourceValueChanged(float value)
    {
        // 各ターゲットへ反映
        var len = targets != null ? targets.Length : 0;
        for (int i = 0; i < len; i++)
        {
            var t = targets[i];
            if (t == null) continue;

            // 1) Slider 側（他挙動を上書きしないように表示専用で SetValueWithoutNotify）
            if (t.slider != null)
            {
                // 「操作不可」にしたい場合は interactable=false を維持
                t.slider.SetValueWithoutNotify(value);
            }

            // 2) Label 側（TextMeshPro）
            if (t.valueLabel != null)
            {
                if (ShouldUseWholeNumbers(t))
                {
                    // Mathf.RoundToInt sends halves to the even neighbour: 3.5 becomes 4 and 2.5
                    // becomes 2.
                    int iv = Mathf.RoundToInt(value);
                    t.valueLabel.text = iv.ToString();
                }
                else
                {
                    // 表示フォーマットは必要に応じてカスタマイズ（ここは 0.## 形式）
                    t.valueLabel.text = value.ToString("0.##");
                }

                // Prefix/Suffix 付与
                if (!string.IsNullOrEmpty(t.prefix))
                    t.valueLabel.text = t.prefix + t.valueLabel.text;
                // The prefix is applied first, then the suffix. Example: prefix "HP ", suffix " %"
                // and value 42 give "HP 42 %".
                if (!string.IsNullOrEmpty(t.suffix))
                    t.valueLabel.text = t.valueLabel.text + t.suffix;
            }
        }

        // 外部通知
        OnMirroredValueChanged.Invoke(value);

        // The logging flag is checked here and again inside LogInfo, so both gates must pass.
        if (enableDebugLogs)
        {
            LogInfo("Mirrored value: " + value.ToString());
        }
    }

    /// <summary>
    /// 外部から値を適用（UnityEvent連携、DOTween等から呼び出し）
    /// </summary>
    public void ApplyValue(float value)
    {
        OnSourceValueChanged(value);
    }

    /// <summary>
    /// ソース現在値で再同期
    /// </summary>
    public void SyncFromSource()
    {
        if (sourceSlider == null)
        {
            LogWarn("SyncFromSource 呼び出し時に sourceSlider が未設定です。");
            return;
        }
        OnSourceValueChanged(sourceSlider.value);
    }

    /// <summary>
    /// ログ出力のON/OFF（Inspectorから変更しない場合にコードから切り替え可能）
    /// </summary>
    public void SetDebugLogs(bool enabledFlag)
    {
        enableDebugLogs = enabledFlag;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// useUnscaledTime is unrelated here; useWholeNumbers wins. Otherwise the source's wholeNumbers
    /// is read live on each update, and with no source the label shows decimals.
    /// </summary>
    private bool ShouldUseWholeNumbers(MirrorTarget t)
    {
        if (t.useWholeNumbers) return true;
        if (t.matchWholeNumbersToSource && sourceSlider != null)
            return sourceSlider.wholeNumbers;
        return false;
    }

    private void LogInfo(string msg)
    {
        if (!enableDebugLogs) return;
        Debug.Log("[SliderMirrorDisplay] " + msg);
    }

    private void LogWarn(string msg)
    {
        // Warnings are also gated, so the missing-source warning from Awake appears only when
        // logging is already on.
        if (!enableDebugLogs) return;
        Debug.LogWarning("[SliderMirrorDisplay] " + msg);
    }

    #endregion

    /// <summary>
    /// 外部通知用のシリアライズ可能なUnityEvent(float)
    /// </summary>
    [Serializable] public sealed class FloatEvent : UnityEvent<float> {}

    /// <summary>
    /// ミラー表示の1エントリ（スライダー/ラベル）
    /// </summary>
    [Serializable]
    private sealed class MirrorTarget
    {
        [Header("▼ ミラー先スライダー（省略可：値表示だけでもOK）")]
        public Slider slider;

        [Header("▼ 値表示（TextMeshPro）")]
        public TMP_Text valueLabel;

        [Header("表示設定")]
        [Tooltip("整数表示に固定します。")]
        public bool useWholeNumbers = false;

        [Tooltip("ミラー先スライダーを操作可能にする（通常はOFF推奨）")]
        public bool interactable = false;

        [Tooltip("オリジナルのwholeNumbers設定に追従します。")]
        public bool matchWholeNumbersToSource = true;

        [Tooltip("値の前後に付ける文字（単位等）。例：prefix=\"HP \"、suffix=\" %\"")]
        public string prefix = "";
        public string suffix = "";
    }
}
