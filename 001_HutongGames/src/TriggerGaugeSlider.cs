/*
 * Drives a 0–100 Slider from method calls, usually wired to trigger events. StartIncrease,
 * StartDecrease, StopGauge, PauseGauge and ResumeGauge set a mode that Update applies each frame.
 * AddGaugeValue jumps the value at once, and AddGaugeValueSlow eases it toward a target. Every
 * change ends the same way: refresh the text, check the thresholds list for upward crossings, then
 * raise OnGaugeMax at 100. The threshold state arrays are built in Awake alongside the thresholds
 * list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// TriggerUnityEvent（EnterGroup / StayGroup / ExitGroup）と連携して
/// Slider の値（0～100）を増減させるコンポーネント。
/// 
/// ─── 連携方法 ───
/// TriggerUnityEvent インスペクター上で UnityEvent にメソッドを割り当てる
///   例: TriggerUnityEvent.EnterGroup.OnTriggerEnterDetected
///       → TriggerGaugeSlider.StartIncrease
///   例: TriggerUnityEvent.ExitGroup.OnTriggerExitDetected
///       → TriggerGaugeSlider.StopGauge
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class TriggerGaugeSlider : MonoBehaviour
{
    // ──────────────────────────────────────────────
    // インスペクター設定
    // ──────────────────────────────────────────────

    [Header("■ UI Components")]
    [SerializeField] private Slider gaugeSlider;
    [SerializeField] private TextMeshProUGUI gaugeValueText;

    [Header("■ Speed Settings (Units/Sec)")]
    [SerializeField, Range(0f, 100f)] private float increasePerSecond = 10f;
    [SerializeField, Range(0f, 100f)] private float decreasePerSecond = 5f;

    [Header("■ External Add Settings")]
    [SerializeField, Range(0f, 100f)] private float addValueOnInvoke = 5f;
    /// <summary>
    /// Minimum gap, measured in Time.time seconds, between two accepted AddGaugeValue(float) calls.
    /// The parameterless AddGaugeValue goes straight to AddGaugeInternal and skips it.
    /// </summary>
    [SerializeField, Range(0f, 5f)] private float addValueCooldown = 0.5f;

    [Header("■ Threshold Settings")]
    [SerializeField] private List<ThresholdSetting> thresholds = new List<ThresholdSetting>();

    // ──────────────────────────────────────────────
    // UnityEvent
    // ──────────────────────────────────────────────
    [Header("■ Gauge Events")]
    public UnityEvent OnGaugeIncreaseStart;
    public UnityEvent OnGaugeDecreaseStart;
    public UnityEvent OnGaugeStop;
    public UnityEvent OnGaugeMax;

    // ──────────────────────────────────────────────
    // 内部状態
    // ──────────────────────────────────────────────

    [Header("■ Runtime Status")]
    [SerializeField] private float currentGaugeValue;
    [SerializeField] private GaugeMode currentMode = GaugeMode.Idle;
    /// <summary>
    /// Holds the mode that PauseGauge interrupted so ResumeGauge can restore it. Idle means nothing
    /// is waiting.
    /// </summary>
    [SerializeField] private GaugeMode savedMode = GaugeMode.Idle; // 一時停止時に使用

    [SerializeField] private bool isSlowAddBlocked;

    /// <summary>
    /// Live increase rate used both by Update and by the slow add. It starts from increasePerSecond
    /// and can be overridden through SetIncreasePerSecond.
    /// </summary>
    private float currentIncreasePerSecond;
    private float lastAddInvokeTime;
    /// <summary>
    /// These three arrays run parallel to thresholds by index, so the list must keep the length it
    /// had in Awake.
    /// </summary>
    private float[] lastThresholdFireTimes;
    private bool[] wasAboveThresholds;
    private bool[] thresholdTriggered;
    private bool maxEventFired;

    /// <summary>
    /// Minus one never equals a rounded gauge value in 0–100, so the first UpdateText call always
    /// writes.
    /// </summary>
    private int lastRenderedValue = -1;

    [Header("■ Debug")]
    [SerializeField] private bool enableDiagnosticLog = false;

    // ──── 診断用 ────
    private float _diagLogTimer;

    private const float DIAG_LOG_INTERVAL = 5.0f;

    private bool _lastFocusState = true;
    private int _zeroTimeFrameCount;


    /// <summary>
    /// Fixed when AddGaugeValueSlow is called. HandleSlowAdd moves the slider toward it until
    /// isSlowAdding is cleared.
    /// </summary>
    private float targetSlowAddValue;
    private bool isSlowAdding;

    // ──────────────────────────────────────────────
    // Unity ライフサイクル
    // ──────────────────────────────────────────────

    private void Awake()
    {
        if (gaugeSlider == null)
        {
            if (!TryGetComponent(out gaugeSlider))
            {
                Debug.LogError($"[{name}] Slider component is missing.");
                enabled = false;
                return;
            }
        }

        // InitializeThresholds must come first because ResetGauge loops over the arrays it
        // creates.
        InitializeThresholds();
        ResetGauge();
    }
    private void InitializeThresholds()
    {
        currentIncreasePerSecond = increasePerSecond;
        // Minus 999 places the last add far enough in the past that the first AddGaugeValue(float)
        // call always passes the cooldown.
        lastAddInvokeTime = -999f;

        int count = thresholds.Count;
        lastThresholdFireTimes = new float[count];
        wasAboveThresholds = new bool[count];
        thresholdTriggered = new bool[count];

        for (int i = 0; i < count; i++)
        {
            lastThresholdFireTimes[i] = -999f;
            wasAboveThresholds[i] = false;
            thresholdTriggered[i] = false;
        }
    }

    // ──────────────────────────────────────────────
    // 公開メソッド — ゲージ操作
    // ──────────────────────────────────────────────

    /// <summary>ゲージを 0 に戻して Idle 状態にする。</summary>
    public void ResetGauge()
    {
        gaugeSlider.minValue = 0f;
        gaugeSlider.maxValue = 100f;
        gaugeSlider.value = 0f;

        currentGaugeValue = 0f;
        currentMode = GaugeMode.Idle;
        savedMode = GaugeMode.Idle;
        isSlowAddBlocked = false;
        maxEventFired = false;
        isSlowAdding = false;

        for (int i = 0; i < wasAboveThresholds.Length; i++)
        {
            wasAboveThresholds[i] = false;
            thresholdTriggered[i] = false;
            lastThresholdFireTimes[i] = -999f;
        }

        UpdateText(force: true);
    }

    private void Update()
    {
        // The slow add runs before the mode step, so both can move the value in the same frame. An
        // active slow add marks the frame as changed even while the mode is Idle.
        bool valueChanged = HandleSlowAdd();

        if (currentMode != GaugeMode.Idle)
        {
            float dt = Time.deltaTime;
            float value = gaugeSlider.value;

            // deltaTime が 0 のフレームをカウント
            if (dt <= 0f)
            {
                _zeroTimeFrameCount++;
                // unscaledDeltaTime で代用
                dt = Time.unscaledDeltaTime;
            }

            // Example: at 10 units per second and a 0.02 s frame the value grows by 0.2 per frame,
            // so a full climb from 0 to 100 takes 10 s.
            if (currentMode == GaugeMode.Increasing)
                value += currentIncreasePerSecond * dt;
            else if (currentMode == GaugeMode.Decreasing)
                value -= decreasePerSecond * dt;

            gaugeSlider.value = Mathf.Clamp(value, 0f, 100f);
            currentGaugeValue = gaugeSlider.value;
            valueChanged = true;
        }

        if (valueChanged)
        {
            UpdateText();
            HandleThresholdsContinuous();
            HandleMax();
        }
    }
    
    /// <summary>
    /// Steps toward targetSlowAddValue at currentIncreasePerSecond, so a 20-unit add at 10 per
    /// second takes 2 s. If the rate is 0 the value does not move and the slow add stays active.
    /// Returns true on every active frame so Update reruns the text, threshold and max checks.
    /// </summary>
    private bool HandleSlowAdd()
    {
        if (!isSlowAdding)
            return false;

        float dt = Time.deltaTime;
        if (dt <= 0f)
            dt = Time.unscaledDeltaTime;

        float value = Mathf.MoveTowards(
            gaugeSlider.value,
            targetSlowAddValue,
            currentIncreasePerSecond * dt
        );

        gaugeSlider.value = value;
        currentGaugeValue = value;

        if (Mathf.Approximately(value, targetSlowAddValue))
            isSlowAdding = false;

        return true;
    }

    // ──────────────────────────────────────────────
    // 公開メソッド — 状態操作（EnterGroup / StayGroup / ExitGroup から呼ぶ）
    // ──────────────────────────────────────────────

    /// <summary>
    /// ゲージを一時停止する。ExitGroup.OnTriggerExitDetected などに接続する。
    /// </summary>
    public void PauseGauge()
    {
        // Pausing from Idle is ignored so that an already saved mode is not overwritten with Idle.
        if (currentMode == GaugeMode.Idle) return;

        savedMode = currentMode;
        currentMode = GaugeMode.Idle;
        OnGaugeStop?.Invoke();
    }

    /// <summary>
    /// 一時停止中のゲージを再開する。
    /// </summary>
    public void ResumeGauge()
    {
        // Does nothing unless something was saved by PauseGauge. Clearing savedMode afterwards
        // makes a second Resume a no-op.
        if (savedMode == GaugeMode.Idle) return;

        currentMode = savedMode;

        if (currentMode == GaugeMode.Increasing)
            OnGaugeIncreaseStart?.Invoke();
        else if (currentMode == GaugeMode.Decreasing)
            OnGaugeDecreaseStart?.Invoke();

        savedMode = GaugeMode.Idle;
    }

    /// <summary>
    /// ゲージ増加を開始する。EnterGroup.OnTriggerEnterDetected に割り当てるメソッドの例。
    /// </summary>
    public void StartIncrease()
    {
        currentMode = GaugeMode.Increasing;
        // Clearing savedMode means a later ResumeGauge cannot bring back a mode from before this
        // call.
        savedMode = GaugeMode.Idle;
        OnGaugeIncreaseStart?.Invoke();
    }

    /// <summary>
    /// ゲージ減少を開始する。
    /// </summary>
    public void StartDecrease()
    {
        currentMode = GaugeMode.Decreasing;
        savedMode = GaugeMode.Idle;
        OnGaugeDecreaseStart?.Invoke();
    }

    /// <summary>
    /// ゲージを強制停止する。ExitGroup.OnTriggerExitDetected に割り当てるメソッドの例。
    /// </summary>
    public void StopGauge()
    {
        currentMode = GaugeMode.Idle;
        savedMode = GaugeMode.Idle;
        OnGaugeStop?.Invoke();
    }

    // ──────────────────────────────────────────────
    // 公開メソッド — 値の増加（StayGroup から呼ぶ場合など）
    // ──────────────────────────────────────────────

    public void SetSlowAddBlocked(bool block)
    {
        isSlowAddBlocked = block;
    }

    public void AddGaugeValueSlow(float value)
    {
        if (isSlowAddBlocked)
            return;

        // The target is taken from the value at call time and clamped, and a new call replaces the
        // old target. Example: value 30 plus 20 gives target 50, while value 90 plus 20 gives 100.
        targetSlowAddValue = Mathf.Clamp(gaugeSlider.value + value, 0f, 100f);
        isSlowAdding = true;
    }

    public void SetIncreasePerSecond(float value)
    {
        // Negative rates become 0, which stops both increasing mode and slow adds.
        currentIncreasePerSecond = Mathf.Max(0f, value);
    }

    public void ResetIncreasePerSecond()
    {
        currentIncreasePerSecond = increasePerSecond;
    }

    /// <summary>インスペクター登録用（引数なし）。</summary>
    public void AddGaugeValue() => AddGaugeInternal(addValueOnInvoke);

    /// <summary>
    /// ゲージに値を加算する。StayGroup.OnTriggerStayDetected に割り当てる場合はクールダウン付きオーバーロードを使用。
    /// </summary>
    public void AddGaugeValue(float value)
    {
        // Example with a 0.5 s cooldown: a call at t=2.0 is accepted, one at t=2.3 is dropped, and
        // one at t=2.5 is accepted.
        if (Time.time - lastAddInvokeTime < addValueCooldown)
            return;

        lastAddInvokeTime = Time.time;
        AddGaugeInternal(value);
    }

    private void AddGaugeInternal(float value)
    {
        // Unlike the Update path, the jump is checked for thresholds and max in this same call. A
        // jump straight past a threshold fires it here.
        float before = gaugeSlider.value;
        gaugeSlider.value = Mathf.Clamp(before + value, 0f, 100f);
        currentGaugeValue = gaugeSlider.value;

        UpdateText();
        HandleThresholdsInstant(before, currentGaugeValue);
        HandleMax();
    }

    // ──────────────────────────────────────────────
    // 閾値処理
    // ──────────────────────────────────────────────

    /// <summary>Update ループ内で呼ぶ（連続増減時の閾値判定）。</summary>
    private void HandleThresholdsContinuous()
    {
        // Fires a threshold only when the value moves from below to at or above it.
        // wasAboveThresholds remembers the side between frames.
        float currentValue = gaugeSlider.value;
        float now = Time.time;

        int count = thresholds.Count;
        for (int i = 0; i < count; i++)
        {
            // A triggerOnce threshold stays silent after its first firing until ResetGauge clears
            // thresholdTriggered.
            if (thresholds[i].triggerOnce && thresholdTriggered[i])
                continue;

            if (currentValue >= thresholds[i].thresholdValue)
            {
                // Cooldown example with threshold 50 and cooldown 1: it fires at t=3, the value
                // dips below 50, then climbs back at t=3.5. wasAbove stays false, so it fires on
                // the first frame from t=4 onward while the value is still at or above 50.
                if (!wasAboveThresholds[i] && (now - lastThresholdFireTimes[i]) >= thresholds[i].cooldown)
                {
                    FireThreshold(i, now);
                    wasAboveThresholds[i] = true;
                }
            }
            else
            {
                wasAboveThresholds[i] = false;
            }
        }
    }

    /// <summary>AddGaugeValue 直接呼び出し時の閾値判定。</summary>
    private void HandleThresholdsInstant(float before, float after)
    {
        float now = Time.time;
        int count = thresholds.Count;

        for (int i = 0; i < count; i++)
        {
            if (thresholds[i].triggerOnce && thresholdTriggered[i])
                continue;

            if (after >= thresholds[i].thresholdValue)
            {
                if (!wasAboveThresholds[i] && (now - lastThresholdFireTimes[i]) >= thresholds[i].cooldown)
                {
                    FireThreshold(i, now);
                    wasAboveThresholds[i] = true;
                }
            }
            else
            {
                wasAboveThresholds[i] = false;
            }
        }
    }

    /// <summary>
    /// Stores the time and the triggered flag before the listeners run.
    /// </summary>
    private void FireThreshold(int index, float time)
    {
        lastThresholdFireTimes[index] = time;
        thresholdTriggered[index] = true;

        DiagLog($"★ FireThreshold[{index}] 発火！ value={gaugeSlider.value:F1}, " +
                $"threshold={thresholds[index].thresholdValue}, " +
                $"triggerOnce={thresholds[index].triggerOnce}, " +
                $"Time.time={time:F2}, " +
                $"focus={Application.isFocused}, " +
                $"timeScale={Time.timeScale}");

        thresholds[index].onReached?.Invoke();
    }

    // ──────────────────────────────────────────────
    // Max 処理
    // ──────────────────────────────────────────────

    private void HandleMax()
    {
        // Raises OnGaugeMax once per arrival at 100. Any later value below 100 re-arms it.
        if (gaugeSlider.value < 100f)
        {
            maxEventFired = false;
            return;
        }

        if (maxEventFired) return;

        maxEventFired = true;
        OnGaugeMax?.Invoke();
    }

    // ──────────────────────────────────────────────
    // テキスト更新
    // ──────────────────────────────────────────────

    private void UpdateText(bool force = false)
    {
        if (gaugeValueText == null) return;

        // Rounding means the text only changes when the whole number changes, for example 12.4
        // shows "12" and 12.6 shows "13". Repeats are skipped unless force is set.
        int rounded = Mathf.RoundToInt(currentGaugeValue);

        if (!force && rounded == lastRenderedValue) return;

        gaugeValueText.text = rounded.ToString();
        lastRenderedValue = rounded;
    }

    // ──────────────────────────────────────────────
    // 診断ログ
    // ──────────────────────────────────────────────

    private void DiagnosticUpdate()
    {
        // Logs focus changes as they happen. Every 5 unscaled seconds it also dumps the mode,
        // value, timing and per-threshold flags, then resets the zero-deltaTime frame counter.
        if (!enableDiagnosticLog) return;

        bool currentFocus = Application.isFocused;
        if (currentFocus != _lastFocusState)
        {
            DiagLog($"⚠ Application.isFocused 変化: {_lastFocusState} → {currentFocus}, " +
                    $"timeScale={Time.timeScale}, " +
                    $"deltaTime={Time.deltaTime:F4}, " +
                    $"unscaledDT={Time.unscaledDeltaTime:F4}");
            _lastFocusState = currentFocus;
        }

        _diagLogTimer += Time.unscaledDeltaTime;
        if (_diagLogTimer >= DIAG_LOG_INTERVAL)
        {
            _diagLogTimer = 0f;

            // 閾値の状態をダンプ
            string threshInfo = "";
            for (int i = 0; i < thresholds.Count; i++)
            {
                threshInfo += $"[{i}]was={wasAboveThresholds[i]},trig={thresholdTriggered[i]},once={thresholds[i].triggerOnce} ";
            }

            DiagLog($"定期報告: mode={currentMode}, value={currentGaugeValue:F1}, " +
                    $"focus={Application.isFocused}, " +
                    $"timeScale={Time.timeScale}, dt={Time.deltaTime:F4}, unscDt={Time.unscaledDeltaTime:F4}, " +
                    $"zeroTimeFrames={_zeroTimeFrameCount}, active={gameObject.activeInHierarchy}, " +
                    $"thresholds=[{threshInfo}]");

            _zeroTimeFrameCount = 0;
        }
    }

    private void DiagLog(string msg)
    {
    }

    // ──────────────────────────────────────────────
    // 内部型
    // ──────────────────────────────────────────────

    private enum GaugeMode { Idle, Increasing, Decreasing }

    /// <summary>
    /// One threshold entry. cooldown is in Time.time seconds, and triggerOnce limits firing to once
    /// per ResetGauge.
    /// </summary>
    [Serializable]
    public class ThresholdSetting
    {
        public float thresholdValue = 50f;
        public UnityEvent onReached;
        public bool triggerOnce;
        public float cooldown = 1f;
    }
}
