/*
 * Shows per-tag points from a MultiTagOverlapPointAccumulator. Each Update calls GetCurrentPoint
 * for every visible TagGaugeUI entry and writes the result into that entry's slider and optional
 * number text. Visibility can be switched per tag or for all entries at once, turning the slider,
 * label and value text GameObjects on or off together. The stored state makes Update skip hidden
 * entries. Context menu items log all values, or show and hide every gauge, from the editor.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MultiTagPointGaugeUI : MonoBehaviour
{
    [System.Serializable]
    public class TagGaugeUI
    {
        [Header("ポイント表示用Slider（Min=0, Max=100）")]
        public Slider slider;

        [Header("ラベル表示用（TMP/Text、Inspectorで自由に設定！）")]
        public TMP_Text label;

        [Header("数値表示用（TMP/Text・任意）")]
        public TMP_Text valueText;

        [Header("連動するタグ名（部位名・取得用）")]
        public string tagName = "Target";
        /// <summary>
        /// Hidden from the Inspector, starts as true, and is changed only by the visibility
        /// methods.
        /// </summary>
        [HideInInspector] public bool visible = true; // 表示状態の管理用（Inspector非表示）
    }

    [Header("ポイント取得元（必ず設定）")]
    public MultiTagOverlapPointAccumulator pointAccumulator;

    [Header("UIセット（部位/タグごとに1つずつ登録）")]
    public List<TagGaugeUI> gaugeUIs = new();

    [Header("デバッグログ")]
    public bool enableDebugLog = false;

    void Update()
    {
        if (pointAccumulator == null)
            return;

        foreach (var ui in gaugeUIs)
        {
            // Hidden entries keep their last shown value, then refresh on the first frame after
            // they are shown again.
            if (!ui.visible) continue; // 非表示なら更新しない

            float point = pointAccumulator.GetCurrentPoint(ui.tagName);

            // The Slider clamps the value to its own min and max, so its range should match the
            // 0–100 scale the header expects.
            if (ui.slider != null)
            {
                ui.slider.value = point;
            }

            if (ui.valueText != null)
            {
                // The cast truncates, so 57.9 is shown as "57".
                ui.valueText.text = ((int)point).ToString();
            }

            if (enableDebugLog)
            {
                Debug.Log($"[GaugeUI] {ui.tagName} : {point}");
            }
        }
    }

    /// <summary>
    /// 指定したタグのゲージUIの表示/非表示を切り替える
    /// </summary>
    public void SetGaugeVisible(string tag, bool visible)
    {
        foreach (var ui in gaugeUIs)
        {
            // Only the first entry with a matching tag changes; any duplicates keep their current
            // state.
            if (ui.tagName == tag)
            {
                ui.visible = visible;

                // Slider / Label / ValueText をまとめて ON/OFF
                if (ui.slider != null)
                    ui.slider.gameObject.SetActive(visible);
                if (ui.label != null)
                    ui.label.gameObject.SetActive(visible);
                if (ui.valueText != null)
                    ui.valueText.gameObject.SetActive(visible);

                if (enableDebugLog)
                    Debug.Log($"[GaugeUI] UI表示切替: {tag} → {(visible ? "ON" : "OFF")}");
                return;
            }
        }
        // The not-found warning appears only when debug logging is on.
        if (enableDebugLog)
            Debug.LogWarning($"[GaugeUI] タグ名 '{tag}' が見つかりませんでした。");
    }

    // 便利ショートカット
    public void ShowGauge(string tag) => SetGaugeVisible(tag, true);
    public void HideGauge(string tag) => SetGaugeVisible(tag, false);

    public void SetAllGaugesVisible(bool visible)
    {
        foreach (var ui in gaugeUIs)
        {
            ui.visible = visible;

            if (ui.slider != null)
                ui.slider.gameObject.SetActive(visible);
            if (ui.label != null)
                ui.label.gameObject.SetActive(visible);
            if (ui.valueText != null)
                ui.valueText.gameObject.SetActive(visible);
        }

        if (enableDebugLog)
            Debug.Log($"[GaugeUI] 全UI表示切替 → {(visible ? "ON" : "OFF")}");
    }

    [ContextMenu("Debug/Log All Gauge Values")]
    private void DebugLogAllValues()
    {
        if (pointAccumulator == null)
        {
            Debug.LogWarning("[GaugeUI] pointAccumulator が未設定です。");
            return;
        }

        // This loop ignores visible, so hidden entries are logged too.
        foreach (var ui in gaugeUIs)
        {
            float point = pointAccumulator.GetCurrentPoint(ui.tagName);
            Debug.Log($"[GaugeUI] {ui.tagName} = {point}");
        }
    }

    [ContextMenu("Debug/Show All Gauges")]
    private void ContextShowAll() => SetAllGaugesVisible(true);

    [ContextMenu("Debug/Hide All Gauges")]
    private void ContextHideAll() => SetAllGaugesVisible(false);
}
