/*
 * Raises onThresholdExceeded when the slider value reaches threshold and onThresholdLost when it
 * falls back below. A flag tracks which side the value is on, so each event fires only when the
 * side changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// スライダーの値が閾値を超えたときにイベントを発火するコンポーネント
/// </summary>
[AddComponentMenu("Custom/UI/UISliderThresholdEvent")]
public class UISliderThresholdEvent : MonoBehaviour
{
    [Header("▼ 対象スライダー（必須）")]
    [SerializeField] private Slider targetSlider;

    [Header("▼ 閾値設定（例：0.8なら80%以上で発火）")]
    [Range(0f, 1f)]
    [SerializeField] private float threshold = 0.8f;

    [Header("▼ 閾値を超えた時に発火するイベント")]
    public UnityEvent onThresholdExceeded;

    [Header("▼ 閾値を下回った時に発火するイベント（任意）")]
    public UnityEvent onThresholdLost;

    [Header("▼ デバッグ設定")]
    [SerializeField] private bool enableDebugLog = false;

    /// <summary>
    /// Starts false. A slider that already sits above the threshold raises nothing until its value
    /// next changes.
    /// </summary>
    private bool hasExceededThreshold = false;

    private void Awake()
    {
        if (targetSlider == null)
        {
            Debug.LogError($"[{nameof(UISliderThresholdEvent)}] スライダーが未設定です。", this);
            enabled = false;
            return;
        }

        // スライダーの値変化を監視
        targetSlider.onValueChanged.AddListener(OnSliderValueChanged);

        if (enableDebugLog)
            Debug.Log($"[{nameof(UISliderThresholdEvent)}] 初期化完了。閾値 = {threshold}");
    }

    /// <summary>
    /// スライダー値が変化したときに呼ばれる
    /// </summary>
    private void OnSliderValueChanged(float value)
    {
        // 閾値を超えたとき
        if (!hasExceededThreshold && value >= threshold)
        {
            hasExceededThreshold = true;

            if (enableDebugLog)
                Debug.Log($"[{nameof(UISliderThresholdEvent)}] 閾値を超えました: {value}");

            onThresholdExceeded?.Invoke();
        }
        // 閾値を下回ったとき
        else if (hasExceededThreshold && value < threshold)
        {
            hasExceededThreshold = false;

            if (enableDebugLog)
                Debug.Log($"[{nameof(UISliderThresholdEvent)}] 閾値を下回りました: {value}");

            onThresholdLost?.Invoke();
        }
    }

    private void OnDestroy()
    {
        if (targetSlider != null)
            targetSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
    }
}
