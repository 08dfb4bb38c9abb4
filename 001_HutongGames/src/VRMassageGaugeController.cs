/*
 * Holds one body part's gauge, which moves at a set speed toward a target and fires ThresholdEvent
 * entries as it passes their thresholds. AddGaugeByPreset takes a new target and speed from a
 * GaugeDeltaPreset, with the target clamped. Update steps currentValue toward that target each
 * frame and feeds each new value to every threshold event. ResetAwake zeroes both values and
 * re-arms the events.
 */
using UnityEngine;
using System.Collections.Generic;

public class VRMassageGaugeController : MonoBehaviour
{
    //-------------------------------
    // 各部位感度ゲージ用コントローラ
    //-------------------------------

    [Header("【各部位感度ゲージ】本コンポーネントは「部位ごとの感度ゲージ」を管理します")]
    [Range(0f, 100f)]
    public float currentValue = 0f;

    public float minValue = 0f;
    public float maxValue = 100f;

    [Header("しきい値イベント群（感度値が特定値に到達した時のイベント）")]
    public List<ThresholdEvent> thresholdEvents = new List<ThresholdEvent>();

    [Tooltip("ゲージ更新のLerpスピード（内部処理用）")]
    public float lerpSpeed = 3f;

    [Header("デバッグログを表示する")]
    public bool enableDebugLog = false;

    private Coroutine lerpCoroutine;
    /// <summary>
    /// The value currentValue is moving toward; it equals currentValue when the gauge is idle.
    /// </summary>
    private float targetValue;

    private void Awake()
    {
        targetValue = currentValue;
        foreach (var eventData in thresholdEvents)
        {
            // Reset also zeroes each event's previousValue, so a gauge starting above a threshold
            // crosses it on its first step.
            eventData.Reset();
        }
    }

    private void Update()
    {
        // Threshold events are checked only while the gauge is moving, so none fire when it is
        // idle.
        if (Mathf.Approximately(currentValue, targetValue)) return;

        // lerpSpeed is in units per second: at speed 3, moving from 20 to 50 takes about 10
        // seconds.
        currentValue = Mathf.MoveTowards(currentValue, targetValue, Time.deltaTime * lerpSpeed);

        // しきい値イベント（感度ゲージ到達時の処理）
        foreach (var eventData in thresholdEvents)
        {
            eventData.CheckAndTrigger(currentValue);
        }
    }

    /// <summary>
    /// プリセットから感度ゲージを加算する処理。
    /// </summary>
    public void AddGaugeByPreset(GaugeDeltaPreset preset)
    {
        if (preset == null)
        {
            Debug.LogWarning("[Gauge] Presetがnullです");
            return;
        }

        // 感度ゲージへの加算・Clamp
        targetValue = Mathf.Clamp(currentValue + preset.sensitivityDelta, minValue, maxValue);

        // プリセットごとのLerpSpeed適用
        lerpSpeed = preset.gaugeSpeed;

        if (enableDebugLog)
            Debug.Log($"[Gauge] '{preset.presetName}'で感度ゲージ加算: {currentValue:0.0} → {targetValue:0.0} / Speed: {lerpSpeed}");
    }

    /// <summary>
    /// 現在値を返す
    /// </summary>
    public float GetValue() => currentValue;

    /// <summary>
    /// ゲージを初期化
    /// </summary>
    public void ResetAwake()
    {
        currentValue = 0f;
        // Both values are zeroed so Update does not resume moving toward an old target.
        targetValue = 0f;
        foreach (var eventData in thresholdEvents)
        {
            eventData.Reset();
        }

        if (enableDebugLog)
            Debug.Log("[Gauge] 初期化完了");
    }
}
