/*
 * Keeps a 0–100 gauge on a UI Slider that four sources can fill: direct calls, paced presses,
 * one-shot presses and a steady per-second rate. Source 2 presses only add to a pool, which Update
 * moves into the gauge at a capped rate; the other sources change the gauge at once. Every change
 * goes through AddGaugeInternal, which clamps, raises the rate-limited increase event, refreshes
 * the text, then checks thresholds and the full mark in that order. The per-threshold arrays are
 * sized from the threshold list in Awake, before ResetGauge loops over them. Pausing stops all
 * sources, and the max action needs a full gauge and a released lock.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using TMPro;
using System.Collections.Generic;

[RequireComponent(typeof(CanvasGroup))]
public class MultiSourceGaugeSlider : MonoBehaviour
{
    [Header("■ ゲージUI")]
    [SerializeField] private Slider gaugeSlider;
    [SerializeField] private TextMeshProUGUI gaugeValueText;

    [Header("■ ゲージイベント")]
    public UnityEvent OnGaugeStop;
    public UnityEvent OnGaugeMax;
    /// <summary>
    /// Raised at most once per increaseEventCooldown seconds, and only when a change actually
    /// raised the clamped value.
    /// </summary>
    public UnityEvent OnGaugeIncrease;

    [Header("■ 共通設定")]
    [SerializeField] 
    [Tooltip("上昇イベントのクールタイム")]
    private float increaseEventCooldown = 0.2f;

    /// <summary>
    /// Starts true, and ResetGauge sets it back to true, so the max action must be unlocked again
    /// after every reset.
    /// </summary>
    [SerializeField] 
    [Tooltip("trueの場合、ゲージ満タンでもアクションが実行できません。UnityEventから解除してください")]
    private bool maxActionLocked = true;

    [Header("■ マックス時アクション")]
    [SerializeField] private InputActionReference maxActionInput;
    public UnityEvent OnMaxActionTriggered;

    [Header("■ 閾値設定")]
    [SerializeField] 
    private List<ThresholdSetting> thresholds = new List<ThresholdSetting>();

    [Header("■ Source 1: 外部からの直接加算")]
    public bool source1Enabled = true;
    // 外部からAddValueFromSource1等で制御されます。

    [Header("■ Source 2: ゆっくり加算 (InputAction)")]
    public bool source2Enabled = true;
    /// <summary>
    /// Amount queued per accepted press; it reaches the gauge gradually through
    /// source2TargetAddPool.
    /// </summary>
    [SerializeField] [Range(0f, 100f)] private float source2AddValue = 10f;
    /// <summary>
    /// Pool drain rate in gauge units per second; with 10 queued and a rate of 5, one press takes
    /// two seconds to land fully.
    /// </summary>
    [SerializeField] [Range(0f, 100f)] private float source2RiseSpeed = 5f;
    [SerializeField] [Range(0f, 5f)] private float source2Cooldown = 0.5f;
    /// <summary>
    /// A press on one side is dropped if the other side was accepted within this many seconds, so a
    /// near-simultaneous left and right counts once.
    /// </summary>
    [SerializeField] 
    [Range(0f, 1f)] 
    [Tooltip("同時入力とみなす猶予時間（秒）")]
    private float source2GracePeriod = 0.2f;

    /// <summary>
    /// Starting far in the past lets the first press pass the cooldown and fall outside the grace
    /// window; ResetGauge restores this value.
    /// </summary>
    private float lastSource2LeftTime = -999f;
    private float lastSource2RightTime = -999f;

    /// <summary>
    /// Queued amount not yet in the gauge; only Update drains it and ResetGauge clears it.
    /// </summary>
    private float source2TargetAddPool = 0f;

    [Header("■ Source 3: ワンショット加算 (InputAction)")]
    public bool source3Enabled = true;
    [SerializeField] [Range(0f, 100f)] private float source3AddValue = 10f;
    [SerializeField] [Range(0f, 5f)] private float source3Cooldown = 0.5f;
    [SerializeField] 
    [Range(0f, 1f)] 
    [Tooltip("同時入力とみなす猶予時間（秒）")]
    private float source3GracePeriod = 0.2f;

    [SerializeField] private InputActionReference source2LeftAction;
    [SerializeField] private InputActionReference source2RightAction;

    private float lastSource3LeftTime = -999f;
    private float lastSource3RightTime = -999f;

    [SerializeField] private InputActionReference source3LeftAction;
    [SerializeField] private InputActionReference source3RightAction;

    [Header("■ Source 4: 継続加算 (UnityEvent)")]
    public bool source4Enabled = true;
    /// <summary>
    /// Applied each frame as rate times deltaTime; a negative rate lowers the gauge down to the 0
    /// clamp.
    /// </summary>
    [SerializeField] [Range(-100f, 100f)] 
    [Tooltip("アクティブ時の1秒あたりの上昇量 (負の値で減少)")]
    private float source4IncreasePerSecond = 5f;

    [SerializeField] 
    [Tooltip("現在上昇中かどうか")]
    private bool source4Active = false;

    [Header("■ 内部状態確認")]
    [SerializeField] private float currentGaugeValue;
    [SerializeField] private bool isPaused;

    /// <summary>
    /// Parallel arrays indexed like thresholds and sized in InitializeThresholds.
    /// </summary>
    private float[] lastThresholdFireTimes;
    private bool[] wasAboveThresholds;
    private bool[] thresholdTriggered;
    /// <summary>
    /// Latch so OnGaugeMax fires once per arrival at 100; HandleMax clears it as soon as the value
    /// is below 100.
    /// </summary>
    private bool maxEventFired = false;

    /// <summary>
    /// -1 matches no rounded gauge value, so the first unforced update still writes the text.
    /// </summary>
    private int lastRenderedValue = -1;
    private float lastIncreaseEventTime = -999f;

    /// <summary>
    /// Falls back to a Slider on the same object; without one the component disables itself and
    /// skips setup, since every gauge change writes to the slider.
    /// </summary>
    void Awake()
    {
        if (gaugeSlider == null && !TryGetComponent(out gaugeSlider))
        {
            enabled = false;
            return;
        }
        // Must come before ResetGauge, which loops over the arrays created here.
        InitializeThresholds();
        ResetGauge();
    }

    /// <summary>
    /// Handlers are added on each enable and removed on each disable, so toggling the component
    /// does not stack subscriptions.
    /// </summary>
    void OnEnable() => SubscribeActions();
    void OnDisable() => UnsubscribeActions();

    /// <summary>
    /// Each reference is optional; a missing reference or action only leaves that input unused.
    /// Actions are enabled here because performed callbacks come only from enabled actions.
    /// </summary>
    private void SubscribeActions()
    {
        if (source2LeftAction != null && source2LeftAction.action != null)
        {
            source2LeftAction.action.performed += OnSource2LeftPerformed;
            source2LeftAction.action.Enable();
        }
        if (source2RightAction != null && source2RightAction.action != null)
        {
            source2RightAction.action.performed += OnSource2RightPerformed;
            source2RightAction.action.Enable();
        }
        if (source3LeftAction != null && source3LeftAction.action != null)
        {
            source3LeftAction.action.performed += OnSource3LeftPerformed;
            source3LeftAction.action.Enable();
        }
        if (source3RightAction != null && source3RightAction.action != null)
        {
            source3RightAction.action.performed += OnSource3RightPerformed;
            source3RightAction.action.Enable();
        }
        if (maxActionInput != null && maxActionInput.action != null)
        {
            maxActionInput.action.performed += OnMaxActionPerformed;
            maxActionInput.action.Enable();
        }
    }

    /// <summary>
    /// Removes the handlers but leaves the actions enabled.
    /// </summary>
    private void UnsubscribeActions()
    {
        if (source2LeftAction != null && source2LeftAction.action != null)
            source2LeftAction.action.performed -= OnSource2LeftPerformed;
        if (source2RightAction != null && source2RightAction.action != null)
            source2RightAction.action.performed -= OnSource2RightPerformed;
        if (source3LeftAction != null && source3LeftAction.action != null)
            source3LeftAction.action.performed -= OnSource3LeftPerformed;
        if (source3RightAction != null && source3RightAction.action != null)
            source3RightAction.action.performed -= OnSource3RightPerformed;
        if (maxActionInput != null && maxActionInput.action != null)
            maxActionInput.action.performed -= OnMaxActionPerformed;
    }

    /// <summary>
    /// An accepted press only queues source2AddValue in the pool. Example with cooldown 0.5 and
    /// grace 0.2: left accepted at 1.0, a right press at 1.1 is dropped, one at 1.3 is queued.
    /// Dropped presses leave their timestamp alone, so they do not restart the cooldown.
    /// </summary>
    private void OnSource2LeftPerformed(InputAction.CallbackContext ctx)
    {
        if (isPaused || !source2Enabled) return;
        
        float timeDiff = Time.time - lastSource2LeftTime;
        if (timeDiff >= source2Cooldown)
        {
            // 同時入力判定の猶予時間
            if ((Time.time - lastSource2RightTime) <= source2GracePeriod)
            {
                return; 
            }

            source2TargetAddPool += source2AddValue;
            lastSource2LeftTime = Time.time;
        }
    }

    /// <summary>
    /// Mirror of the left handler with the sides swapped.
    /// </summary>
    private void OnSource2RightPerformed(InputAction.CallbackContext ctx)
    {
        if (isPaused || !source2Enabled) return;
        
        float timeDiff = Time.time - lastSource2RightTime;
        if (timeDiff >= source2Cooldown)
        {
             // 同時入力判定の猶予時間
            if ((Time.time - lastSource2LeftTime) <= source2GracePeriod)
            {
                return;
            }

            source2TargetAddPool += source2AddValue;
            lastSource2RightTime = Time.time;
        }
    }

    /// <summary>
    /// Same cooldown and grace rules as source 2, but the amount goes straight into the gauge
    /// instead of the pool.
    /// </summary>
    private void OnSource3LeftPerformed(InputAction.CallbackContext ctx)
    {
        if (isPaused || !source3Enabled) return;

        if (Time.time - lastSource3LeftTime >= source3Cooldown)
        {
             // 同時入力判定の猶予時間
            if ((Time.time - lastSource3RightTime) <= source3GracePeriod)
            {
                return;
            }

            AddGaugeInternal(source3AddValue);
            lastSource3LeftTime = Time.time;
        }
    }

    private void OnSource3RightPerformed(InputAction.CallbackContext ctx)
    {
        if (isPaused || !source3Enabled) return;

        if (Time.time - lastSource3RightTime >= source3Cooldown)
        {
             // 同時入力判定の猶予時間
            if ((Time.time - lastSource3LeftTime) <= source3GracePeriod)
            {
                return;
            }

            AddGaugeInternal(source3AddValue);
            lastSource3RightTime = Time.time;
        }
    }

    /// <summary>
    /// Needs an unpaused, full gauge and an unlocked max action; the gauge value is left unchanged.
    /// </summary>
    private void OnMaxActionPerformed(InputAction.CallbackContext ctx)
    {
        if (isPaused) return;

        // ゲージが満タンの時
        // ゲージ満タンでも、ロックされていれば（true）実行しない。
        // 実行するには、UnityEvent等でロックを解除（false）してください。
        if (currentGaugeValue >= 100f && !maxActionLocked)
        {
            OnMaxActionTriggered?.Invoke();
        }
    }

    private void InitializeThresholds()
    {
        int count = thresholds.Count;
        lastThresholdFireTimes = new float[count];
        wasAboveThresholds = new bool[count];
        thresholdTriggered = new bool[count];

        // New arrays already hold false, so this loop matters for the -999 fire time that lets
        // each threshold fire on its first crossing.
        for (int i = 0; i < count; i++)
        {
            lastThresholdFireTimes[i] = -999f;
            wasAboveThresholds[i] = false;
            thresholdTriggered[i] = false;
        }
    }

    // ---------------------------
    // Public Control (UnityEvent)
    // ---------------------------

    public void ResetGauge()
    {
        // The range is fixed to 0–100 because clamping, the max check and the max action all use
        // 100 directly.
        gaugeSlider.minValue = 0f;
        gaugeSlider.maxValue = 100f;
        gaugeSlider.value = 0f;
        currentGaugeValue = 0f;
        // Also unpauses and clears the pool, timers, source 4 activity and threshold state, but
        // keeps the source enable flags and the source 4 rate.
        isPaused = false;
        maxEventFired = false;

        // リセット時は溜まっているプールもクリア
        source2TargetAddPool = 0f;
        
        // タイマー類もリセット
        lastSource2LeftTime = -999f;
        lastSource2RightTime = -999f;
        lastSource3LeftTime = -999f;
        lastSource3RightTime = -999f;
        
        source4Active = false;
        maxActionLocked = true; // リセット時はロックする（誤操作防止）

        lastIncreaseEventTime = -999f;

        for (int i = 0; i < wasAboveThresholds.Length; i++)
        {
            wasAboveThresholds[i] = false;
            thresholdTriggered[i] = false;
            lastThresholdFireTimes[i] = -999f;
        }

        // Forced so the text is written even when the last rendered value was already 0.
        UpdateText(force: true);
    }

    // --- Source Enable/Disable ---
    public void SetSource1Enabled(bool enabled) => source1Enabled = enabled;
    public void SetSource2Enabled(bool enabled) => source2Enabled = enabled;
    public void SetSource3Enabled(bool enabled) => source3Enabled = enabled;
    public void SetSource4Enabled(bool enabled) => source4Enabled = enabled;

    // --- Source 4 Toggle ---
    
    /// <summary>
    /// オン/オフを切り替えます。UnityEventのInvoke(Dynamic)から呼び出しても安全です。
    /// </summary>
    public void ToggleSource4Active() => source4Active = !source4Active;
    
    /// <summary>
    /// コードや ON/OFF の区別があるイベントから制御したい場合に使用
    /// </summary>
    public void SetSource4Active(bool active) => source4Active = active;

    /// <summary>
    /// 引数なしで明示的にアクティブ化したい場合に使用
    /// UnityEvent の Dynamic に登録可能です。
    /// </summary>
    public void ActivateSource4() => source4Active = true;

    /// <summary>
    /// 引数なしで明示的に非アクティブ化したい場合に使用
    /// UnityEvent の Dynamic に登録可能です。
    /// </summary>
    public void DeactivateSource4() => source4Active = false;

    /// <summary>
    /// タイマーなどからの一時停止用（引数なし）。
    /// </summary>
    public void PauseSource4() => source4Active = false;

    /// <summary>
    /// タイマーなどからの再開用（引数なし）。
    /// </summary>
    public void ResumeSource4() => source4Active = true;

    // --- Max Action Lock ---
    public void SetMaxActionLocked(bool locked) => maxActionLocked = locked;
    public void UnlockMaxAction() => maxActionLocked = false;
    public void LockMaxAction() => maxActionLocked = true;

    // --- Source 4 Speed ---
    public void SetSource4IncreaseSpeed(float speed)
    {
        source4IncreasePerSecond = speed;
    }

    /// <summary>
    /// 外部からゲージに値を加算する（Source 1）。
    /// </summary>
    public void AddValueFromSource1(float value)
    {
        // Input while paused or disabled is dropped, not queued; a negative value lowers the
        // gauge.
        if (!source1Enabled || isPaused)
            return;

        AddGaugeInternal(value);
    }

    /// <summary>
    /// Stops Update and every input handler until ResumeGauge or ResetGauge; the pooled source 2
    /// amount is kept and drains again after resuming.
    /// </summary>
    public void PauseGauge()
    {
        isPaused = true;
        OnGaugeStop?.Invoke();
    }

    public void ResumeGauge()
    {
        isPaused = false;
    }

    void Update()
    {
        // When source 2 is disabled the pool is frozen, not cleared.
        if (isPaused) return;

        // Source 2 Update
        if (source2Enabled && source2TargetAddPool > 0f)
        {
            // 1フレームで処理する量の上限
            float maxMove = source2RiseSpeed * Time.deltaTime;
            // At a rate of 5 and 60 fps, at most about 0.083 moves per frame; the last step takes
            // only what is left, so the pool ends at exactly 0.
            float moveAmount = Mathf.Min(source2TargetAddPool, maxMove);
            
            // The pool drains even while the gauge sits at 100, so any excess is lost to the
            // clamp.
            source2TargetAddPool -= moveAmount;

            if (moveAmount > 0f)
                AddGaugeInternal(moveAmount);
        }

        // Source 4 Update
        if (source4Enabled && source4Active && source4IncreasePerSecond != 0f)
        {
            AddGaugeInternal(source4IncreasePerSecond * Time.deltaTime);
        }
    }

    // ---------------------------
    // Internal Logic
    // ---------------------------

    private void AddGaugeInternal(float value)
    {
        // Starts from the slider's own value, so changes made to the slider elsewhere are
        // included. Example: at 95, adding 10 clamps to 100, the increase event may fire, and
        // HandleMax raises OnGaugeMax.
        float previousValue = gaugeSlider.value;
        gaugeSlider.value = Mathf.Clamp(gaugeSlider.value + value, 0f, 100f);
        currentGaugeValue = gaugeSlider.value;

        // Decreases and additions fully lost to the clamp raise no increase event.
        if (currentGaugeValue > previousValue &&
            (Time.time - lastIncreaseEventTime) >= increaseEventCooldown)
        {
            OnGaugeIncrease?.Invoke();
            lastIncreaseEventTime = Time.time;
        }

        UpdateText(force: false);

        // 瞬時イベント処理
        HandleThresholdsInstant(previousValue, currentGaugeValue);
        // Runs after the thresholds, so a threshold at 100 fires before OnGaugeMax.
        HandleMax();
    }

    // 前回値と今回値の境界跨ぎによる瞬時チェック
    private void HandleThresholdsInstant(float before, float after)
    {
        // Only upward crossings count: with a threshold of 50, going 48 to 52 fires, while 52 to
        // 55 or 52 to 48 does not. A threshold without triggerOnce can fire again after the gauge
        // drops below it and crosses again, once its cooldown has passed.
        float time = Time.time;

        for (int i = 0; i < thresholds.Count; i++)
        {
            // triggerOnce かつ 既に発火済みならスキップ
            if (thresholds[i].triggerOnce && thresholdTriggered[i]) 
                continue;

            // 境界を跨いだか（前回が閾値未満 かつ 今回が閾値以上）
            if (before < thresholds[i].thresholdValue && after >= thresholds[i].thresholdValue)
            {
                // クールダウン確認
                if ((time - lastThresholdFireTimes[i]) >= thresholds[i].cooldown)
                {
                    FireThreshold(i, time);
                }
            }
            
            // 状態更新（もし閾値以上にいるなら on にする）
            wasAboveThresholds[i] = (after >= thresholds[i].thresholdValue);
        }
    }

    private void FireThreshold(int index, float time)
    {
        // Time and trigger flag are recorded before invoking, so a listener that changes the gauge
        // sees this threshold as already fired.
        lastThresholdFireTimes[index] = time;
        thresholdTriggered[index] = true;
        thresholds[index].onReached?.Invoke();
    }

    private void HandleMax()
    {
        if (gaugeSlider.value < 100f)
        {
            maxEventFired = false;
            return;
        }

        if (maxEventFired) return;
        
        maxEventFired = true;
        OnGaugeMax?.Invoke();
    }

    private void UpdateText(bool force)
    {
        if (gaugeValueText == null) return;

        // Rounds to nearest, so 49.6 shows as 50; the text is only rewritten when the rounded
        // value changes.
        int intVal = Mathf.RoundToInt(currentGaugeValue);
        if (force || intVal != lastRenderedValue)
        {
            gaugeValueText.text = intVal.ToString();
            lastRenderedValue = intVal;
        }
    }

    // Debug
    public void DebugSkipToNextThreshold()
    {
        // Picks the lowest threshold above the current value that can still fire, or 100 if none;
        // thresholds above 100 are never chosen. Example: at 30 with thresholds 20, 50 and 80, it
        // adds 20 to land on 50.
        float current = gaugeSlider.value;
        float nextThreshold = 100f;

        for (int i = 0; i < thresholds.Count; i++)
        {
            if (thresholds[i].thresholdValue > current)
            {
                if (!thresholds[i].triggerOnce || !thresholdTriggered[i])
                {
                    if (thresholds[i].thresholdValue <= nextThreshold)
                        nextThreshold = thresholds[i].thresholdValue;
                }
            }
        }

        if (nextThreshold > current)
        {
            // Landing exactly on the threshold passes the crossing test, which uses after >=
            // value. AddGaugeInternal does not check the pause flag, so this also works while
            // paused.
            AddGaugeInternal(nextThreshold - current);
        }
    }

    [System.Serializable]
    public class ThresholdSetting
    {
        public bool triggerOnce = false;
        public float thresholdValue = 50f; 
        public UnityEvent onReached;  
        /// <summary>
        /// Minimum seconds of Time.time between two fires of this threshold.
        /// </summary>
        public float cooldown = 1f; 
    }
}
