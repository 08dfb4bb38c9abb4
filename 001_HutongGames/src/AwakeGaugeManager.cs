/*
 * Holds one scene-wide gauge value clamped between minValue and maxValue. Add raises the value,
 * and an optional drain lowers it each frame. Update fires onMaxValueReached once when the value
 * reaches the maximum, and arms it again after the value falls below, so each new arrival at the
 * top fires it again. Other scripts reach the gauge through Instance and read it with GetValue.
 */
using UnityEngine;
using UnityEngine.Events;

public class AwakeGaugeManager : MonoBehaviour
{   
    public static AwakeGaugeManager Instance { get; private set; }

    [Header("現在のゲージ値")]
    [Range(0f, 100f)]
    [SerializeField] private float value;

    [Header("最大値")]
    [SerializeField] private float maxValue = 100f;

    [Header("最小値（下限）")]
    [SerializeField] private float minValue;

    [Header("▼ 自動減少設定")]
    [SerializeField] private bool enableAutoDecrease;
    [Tooltip("毎秒減少させる値（例: 5 → 1秒に5減少）")]
    [SerializeField] private float decreasePerSecond = 5f;

    [Header("最大値に達したときのイベント")]
    [Tooltip("ゲージが最大値に達したときに一度だけ呼び出されるイベント群")]
    [SerializeField] private UnityEvent onMaxValueReached = new UnityEvent();

    [Header("デバッグ設定")]
    [SerializeField] private bool enableDebugLog = true;

    /// <summary>
    /// Latch for the max event: true from the frame the event fires until a frame in which value is
    /// below maxValue.
    /// </summary>
    private bool hasTriggeredMaxEvent = false;

    private void Awake()
    {
        // A second copy destroys its whole GameObject and leaves Instance pointing at the first
        // one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void Update()
    {
        // UnityEvent の発火
        if (!hasTriggeredMaxEvent && value >= maxValue)
        {
            hasTriggeredMaxEvent = true;
            onMaxValueReached?.Invoke();
            DebugLog("最大値に達したため UnityEvent 発火");
        }

        // 値が戻ったらフラグをリセット
        if (hasTriggeredMaxEvent && value < maxValue)
        {
            hasTriggeredMaxEvent = false;
        }

        // 自動減少
        if (enableAutoDecrease && value > minValue && decreasePerSecond > 0f)
        {
            float decreaseAmount = decreasePerSecond * Time.deltaTime;
            value = Mathf.Clamp(value - decreaseAmount, minValue, maxValue);
        }
    }

    public void Add(float add)
    {
        // Negative amounts lower the gauge; with the default limits, 98 plus 5 clamps to 100.
        value = Mathf.Clamp(value + add, minValue, maxValue);
        DebugLog($"ゲージ加算: {add:F2} → 現在値: {value:F2}");
    }

    public float GetValue() => value;

    /// <summary>
    /// 他のイベントから自動減少を止める用途に使える。
    /// </summary>
    public void DisableAutoDecrease()
    {
        enableAutoDecrease = false;
        DebugLog("自動減少をOFFにしました（UnityEvent経由）");
    }

    private void DebugLog(string message)
    {
        if (enableDebugLog)
        {
            Debug.Log($"[AwakeGaugeManager] {message}");
        }
    }
}
