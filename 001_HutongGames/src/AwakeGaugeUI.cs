/*
 * Copies the manager's gauge value into a Slider every frame, so the slider's range must match the
 * manager's limits for the fill to read correctly.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AwakeGaugeUI : MonoBehaviour
{
    [Header("目覚めゲージマネージャ")]
    public AwakeGaugeManager awakeGaugeManager;  // ゲージ本体

    [Header("ゲージ表示用Slider (MinValue=0, MaxValue=100に設定)")]
    public Slider gaugeSlider;  // ゲージ本体のスライダーUI

    [Header("デバッグ用ログ出力")]
    public bool enableDebugLog = false;

    void Start()
    {
        if (awakeGaugeManager == null)
            Debug.LogError("[AwakeGaugeUI] awakeGaugeManager未設定");
        if (gaugeSlider == null)
            Debug.LogError("[AwakeGaugeUI] gaugeSlider未設定");
    }

    void Update()
    {
        // Missing references are reported only once in Start; after that each frame is simply
        // skipped.
        if (awakeGaugeManager == null || gaugeSlider == null) return;
        float value = awakeGaugeManager.GetValue();
        gaugeSlider.value = value;

        // デバッグ表示
        if (enableDebugLog)
            Debug.Log($"[AwakeGaugeUI] {value}/100");
    }
}
