/*
 * Keeps an integer count between a minimum and a maximum and lowers it by one on each
 * DecrementCount call. When the count first reaches the minimum, one UnityEvent fires. The
 * _hasReachedMin latch then ignores further decrements until ResetCount, or SetCount with a value
 * above the minimum, clears it. Every public method that changes state returns early while the
 * component is disabled or its GameObject is inactive. UpdateCounterUI writes the count into an
 * optional text field, but only when the shown value differs.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// カウント数を保持し、外部からのトリガーで減らしていく。
/// 最小値到達時にUnityイベントを発火する汎用カウントダウンスクリプト。
/// </summary>
[DisallowMultipleComponent]
public class CountdownEventTrigger : MonoBehaviour
{
    [Header("カウント設定")]
    [SerializeField] private int maxValue = 10;               // 最大回数
    [SerializeField] private int minValue = 0;                // 最小回数（イベント発火値）
    [SerializeField] private bool autoResetOnStart = true;    // 開始時に自動でMAXにリセット

    [Header("UI設定")]
    [Tooltip("残り回数を表示するTextMeshPro（nullなら表示なし）")]
    [SerializeField] private TextMeshProUGUI counterText;
    [Tooltip("表示フォーマット（{0}が現在値に置換）例: 残り: {0}回")]
    [SerializeField] private string displayFormat = "残り: {0}";
    
    [Header("イベント設定")]
    [SerializeField] private UnityEvent onMinValueReached;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    // 現在のカウント
    [SerializeField]
    private int currentCount;
    
    // 最小値到達済みフラグ（1回のみイベント発火するため）
    private bool _hasReachedMin = false;

    // UI更新キャッシュ（毎フレーム更新を避ける）
    private int _lastDisplayedCount = -1;

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }
    
    private void Awake()
    {
        // maxValue以下にクランプ（Inspector対応）
        if (minValue > maxValue)
        {
            if (enableDebugLog)
            {
                Debug.LogWarning("CountdownEventTrigger: minValue > maxValue のため自動調整", this);
            }
            // The range is fixed before ResetCount or the UI runs, so the count is never clamped
            // against an inverted range.
            minValue = maxValue;
        }
        
        // 初期化時に自動リセットを適用
        if (autoResetOnStart)
        {
            ResetCount();
        }
        else
        {
            UpdateCounterUI();
        }
    }

    /// <summary>
    /// A public method counts as disabled when either the component is off or any parent object is
    /// inactive.
    /// </summary>
    private bool IsDisabled() => !enabled || !gameObject.activeInHierarchy;

    /// <summary>
    /// カウントを1減らす（外部から呼び出し用）
    /// </summary>
    public void DecrementCount()
    {
        if (IsDisabled()) return;
        
        // すでに最小値に到達済みならスキップ
        if (_hasReachedMin)
        {
            if (enableDebugLog)
            {
                Debug.Log($"[{Time.frameCount}] MIN到達済みのため無視", this);
            }
            return;
        }
        
        // 最小値に達していればスキップ
        if (currentCount <= minValue)
        {
            if (enableDebugLog)
            {
                Debug.Log($"[{Time.frameCount}] すでにMIN値以下のため無視", this);
            }
            return;
        }

        currentCount--;
        
        if (enableDebugLog)
        {
            Debug.Log($"[{Time.frameCount}] カウントダウン: {currentCount + 1} → {currentCount}", this);
        }
        
        UpdateCounterUI();

        // 最小値に到達したかチェック
        if (currentCount <= minValue)
        {
            _hasReachedMin = true;
            
            if (enableDebugLog)
            {
                Debug.Log($"[{Time.frameCount}] 🔥MIN値到達！イベント発火（1回のみ）", this);
            }
            
            onMinValueReached?.Invoke();
        }
    }

    /// <summary>
    /// カウントを最大値にリセット（イベント設定もリセット＝再び減算可能に）
    /// </summary>
    public void ResetCount()
    {
        if (IsDisabled()) return;
        
        currentCount = maxValue;
        _hasReachedMin = false; // イベントフラグもリセット（再び減算・発火可能に）
        
        if (enableDebugLog)
        {
            Debug.Log($"{nameof(CountdownEventTrigger)}: カウントをMAX({maxValue})にリセット", this);
        }
        
        UpdateCounterUI();
    }

    /// <summary>
    /// カウントを指定値に設定
    /// </summary>
    public void SetCount(int value)
    {
        if (IsDisabled()) return;
        
        // For example, with a range of 0 to 10, a value of 15 becomes 10, and -3 becomes 0.
        currentCount = Mathf.Clamp(value, minValue, maxValue);
        // Setting the count to the minimum this way sets the latch without firing the event.
        _hasReachedMin = (currentCount <= minValue); // 最小値以下なら到達済みフラグを立てる
        
        if (enableDebugLog)
        {
            Debug.Log($"{nameof(CountdownEventTrigger)}: カウントを{currentCount}に設定", this);
        }
        
        UpdateCounterUI();
    }

    /// <summary>
    /// 最大値を外部から変更
    /// </summary>
    public void SetMaxValue(int newMax)
    {
        if (IsDisabled()) return;
        
        maxValue = newMax;
        if (minValue > maxValue) minValue = maxValue;
        UpdateCounterUI();
    }

    /// <summary>
    /// 最小値を外部から変更
    /// </summary>
    public void SetMinValue(int newMin)
    {
        if (IsDisabled()) return;
        
        // The new minimum is capped at the current maximum, so the range can never invert through
        // this setter.
        minValue = Mathf.Min(newMin, maxValue);
        UpdateCounterUI();
    }

    /// <summary>
    /// 現在のカウント値を取得
    /// </summary>
    public int GetCurrentCount() => currentCount;

    /// <summary>
    /// 最小値に到達しているか
    /// </summary>
    public bool IsMinReached() => _hasReachedMin;
    
    /// <summary>
    /// 強制的にイベントを発火（デバッグ用）
    /// </summary>
    public void ForceFireMinEvent()
    {
        if (IsDisabled()) return;
        // Only the event is fired here; the count and the latch are left unchanged.
        onMinValueReached?.Invoke();
    }

    /// <summary>
    /// カウンターUI更新（外部から手動呼び出し可能）
    /// </summary>
    public void UpdateCounterUI()
    {
        if (counterText == null) return;
        if (_lastDisplayedCount == currentCount) return;

        // The {0} placeholder in displayFormat receives the current count.
        counterText.text = string.Format(displayFormat, currentCount);
        _lastDisplayedCount = currentCount;
    }

    /// <summary>
    /// Runs in the editor when inspector values change and keeps the serialized count inside the
    /// range.
    /// </summary>
    private void OnValidate()
    {
        if (minValue > maxValue) minValue = maxValue;
        currentCount = Mathf.Clamp(currentCount, minValue, maxValue);
    }
}
