/*
 * Watches the sibling Slider and tracks, for each configured threshold, whether the value is
 * at-or-above or below it. OnEnable resets every entry, reports the side it starts on, then
 * subscribes, and each later value change runs the same evaluation. A side change raises a state
 * event for the new side plus a crossing event, and the downward crossing fires only when the
 * entry allows it. Fire-once caps last only until the next disable or enable, because both reset
 * them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

/// <summary>
/// Unity の <see cref="Slider"/> が指定した閾値を跨いだ、または特定の範囲に入ったことを検知し、
/// 事前に設定された <see cref="UnityEvent"/> を呼び出すコンポーネントです。
/// 複数の閾値設定を持つことができ、それぞれ独自のイベントを割り当てることが可能です。
/// </summary>
[RequireComponent(typeof(Slider))]
public class SliderThresholdTrigger : MonoBehaviour
{
    [Header("■ Threshold Settings")]
    [SerializeField]
    [Tooltip("複数の閾値を設定できます。リスト右下の「＋」ボタンで追加してください。")]
    private List<ThresholdData> thresholds = new List<ThresholdData>();

    // --- Unity Messages ---
    private Slider targetSlider;

    private void Awake()
    {
        // Without a Slider the component disables itself, and the null checks in OnEnable and
        // OnDisable guard the same case.
        if (!TryGetComponent(out targetSlider))
        {
            Debug.LogError($"[{name}] Sliderコンポーネントが見つかりません。");
            enabled = false;
        }
    }

    private void OnEnable()
    {
        if (targetSlider == null) return;

        // 初期化処理とリスナー登録
        float currentValue = targetSlider.value;
        int count = thresholds.Count;
        for (int i = 0; i < count; i++)
        {
            thresholds[i].ResetState();
            // forceInitialization makes every entry report its current side again, firing only a
            // state event and never the crossing event.
            EvaluateThreshold(thresholds[i], currentValue, forceInitialization: true);
        }

        targetSlider.onValueChanged.AddListener(OnSliderValueChanged);
    }

    private void OnDisable()
    {
        if (targetSlider == null) return;
        // Resetting clears the fire-once caps, so a re-enabled component can fire those events
        // again.
        targetSlider.onValueChanged.RemoveListener(OnSliderValueChanged);

        int count = thresholds.Count;
        for (int i = 0; i < count; i++)
        {
            thresholds[i].ResetState();
        }
    }

    // --- Core Logic ---
    private void OnSliderValueChanged(float value)
    {
        int count = thresholds.Count;
        for (int i = 0; i < count; i++)
        {
            EvaluateThreshold(thresholds[i], value, forceInitialization: false);
        }
    }

    private void EvaluateThreshold(ThresholdData data, float currentValue, bool forceInitialization)
    {
        // 閾値と同値以上は「以上(Above)」、未満は「未満(Below)」
        bool nowAbove = currentValue >= data.thresholdValue;

        // --- 初期化パス ---
        if (forceInitialization || !data.isInitialized)
        {
            data.isCurrentlyAbove = nowAbove;
            data.isInitialized = true;

            if (data.isCurrentlyAbove)
            {
                // 初期状態が「以上」だった場合
                if (!data.fireOnceStateAbove || !data.hasFiredStateAbove)
                {
                    data.onStateAboveOrEqual?.Invoke();
                    data.hasFiredStateAbove = true;
                }
            }
            else
            {
                // 初期状態が「未満」だった場合
                if (!data.fireOnceStateBelow || !data.hasFiredStateBelow)
                {
                    data.onStateBelow?.Invoke();
                    data.hasFiredStateBelow = true;
                }
            }
            return;
        }

        // --- 通常判定パス ---
        if (data.isCurrentlyAbove != nowAbove)
        {
            data.isCurrentlyAbove = nowAbove;

            if (data.isCurrentlyAbove)
            {
                // 【未満 ⇒ 以上】へ移行した場合
                
                // 1. 状態が「以上」に入ったことを通知
                if (!data.fireOnceStateAbove || !data.hasFiredStateAbove)
                {
                    data.onStateAboveOrEqual?.Invoke();
                    data.hasFiredStateAbove = true;
                }

                // 2. 跨ぎ（乗り越え）イベントとして通知
                if (!data.fireOnceCrossed || !data.hasFiredCrossed)
                {
                    data.onThresholdCrossed?.Invoke();
                    data.hasFiredCrossed = true;
                }
            }
            else
            {
                // 【以上 ⇒ 未満】へ移行した場合
                
                // 1. 状態が「未満」に入ったことを通知
                if (!data.fireOnceStateBelow || !data.hasFiredStateBelow)
                {
                    data.onStateBelow?.Invoke();
                    data.hasFiredStateBelow = true;
                }

                // 2. 「上方への跨ぎのみ」を許可する設定が『無効』の場合は、下方への跨ぎも通知
                if (!data.restrictTriggerToCrossAbove)
                {
                    if (!data.fireOnceCrossed || !data.hasFiredCrossed)
                    {
                        data.onThresholdCrossed?.Invoke();
                        data.hasFiredCrossed = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 閾値ごとの設定を保持するデータクラス。
    /// InspectorでListとして表示・編集可能にするシリアライズ属性が付いています。
    /// </summary>
    [System.Serializable]
    public class ThresholdData
    {
        [Header("■ Threshold Target")]
        [Range(0f, 100f)]
        [Tooltip("判定の基準となる閾値")]
        public float thresholdValue = 50f;

        [Header("■ Trigger Settings (跨ぎ判定)")]
        [Tooltip("ON: 「未満 → 以上」に跨いだ瞬間のみトリガーを発火\nOFF: 「以上 → 未満」に下がった瞬間にもトリガーを発火")]
        public bool restrictTriggerToCrossAbove = true;

        [Tooltip("ON: この跨ぎイベントの発火を1回のみに制限します")]
        public bool fireOnceCrossed = false;

        public UnityEvent onThresholdCrossed;

        [Header("■ State Settings (状態判定)")]
        [Tooltip("ON: 「以上」状態のイベント発火を1回のみに制限します")]
        public bool fireOnceStateAbove = false;

        public UnityEvent onStateAboveOrEqual;

        [Tooltip("ON: 「未満」状態のイベント発火を1回のみに制限します")]
        public bool fireOnceStateBelow = false;

        public UnityEvent onStateBelow;

        // --- State Tracking (未設定・内部実行用状態) ---
        [System.NonSerialized] public bool isCurrentlyAbove;
        [System.NonSerialized] public bool isInitialized;
        [System.NonSerialized] public bool hasFiredCrossed;
        [System.NonSerialized] public bool hasFiredStateAbove;
        [System.NonSerialized] public bool hasFiredStateBelow;

        /// <summary>
        /// Clears the initialized and fired flags but leaves isCurrentlyAbove, which the next
        /// forced or first evaluation overwrites.
        /// </summary>
        public void ResetState()
        {
            isInitialized = false;
            hasFiredCrossed = false;
            hasFiredStateAbove = false;
            hasFiredStateBelow = false;
        }
    }
}
