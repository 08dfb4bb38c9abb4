/*
 * Runs two bounded gauges, sensitivity and awakening, whose ranges, rise and decay speeds,
 * thresholds and max-event rule come from a preset that ApplyPresetInternal assigns to
 * sensitivityConfig and awakeningConfig. Values change by four routes: Input System triggers and
 * the SetXxxToMax calls set a target that StepGauge moves toward at riseSpeedPerSecond; Set and
 * Add calls write the value at once; mixer requests are summed into _queuedSens and _queuedAwak
 * and applied together in the next Update; and a return-to-zero mode moves a gauge toward zero
 * while blocking other changes to it. Each Update runs the return step first, then flushes the
 * mixer queue, then calls StepGauge for each gauge that is not returning. StepGauge handles rise
 * or decay, upward threshold crossings, the max event and the optional Slider and TMP_Text
 * display. OnEnable applies initialPreset and subscribes the trigger and debug actions, and
 * OnDisable unsubscribes them and clears the queue and the return flags.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using UnityEngine.UI;      // 任意：UI使わない運用もOK
using TMPro;               // 任意：TMP_Text を使わない運用もOK

/// <summary>
/// 感度とシンクロゲージの二系統を管理するシステム。
/// プリセットでレンジ・しきい値・最大通知を定義し、
/// 自由なキー/ボタン入力（任意個）を InputActionReference で複数登録でき、
/// 各入力ごとに（感度/シンクロ）の加算量を指定可能。
/// UI 参照は任意（弱リンク）で、未接続でもロジックは正しく動作する。
/// 外部から（1）値を直接書き込む、（2）加算量を直接指定する 両方に対応。
/// OnEnableでプリセット適用、OnDisableで入力購読を解除。
/// </summary>
[AddComponentMenu("Jalvevel/Jalvevel Gauge System")]
public class JalvevelGaugeSystem : MonoBehaviour
{
    // ──────────────────────────────────────────
    // プリセット適用
    // ──────────────────────────────────────────
    [Header("プリセット適用")]
    public JalvevelGaugePreset initialPreset;     // OnEnableで適用
    /// <summary>
    /// ApplyPresetByName searches this array by the asset's name, and the first match wins;
    /// ApplyPresetByIndex reads it by position. Null entries are ignored in both cases.
    /// </summary>
    public JalvevelGaugePreset[] presetLibrary;   // 切替用プリセット群

    /// <summary>
    /// ApplyPreset(preset), the ByName and ByIndex calls, and OnEnable use this mode; the overloads
    /// that take an explicit mode override it everywhere except the OnEnable phase.
    /// </summary>
    [Tooltip("プリセット適用時の既定の値リセット挙動")]
    public ValueResetMode applyPresetResetMode = ValueResetMode.Keep;

    // ──────────────────────────────────────────
    // 入力（任意個）
    // ──────────────────────────────────────────
    [Header("複数入力（任意個）")]
    [Tooltip("各入力ごとに感度/覚醒の加算量を指定。InputActionの performed で発火。")]
    public InputTrigger[] triggers;

    // ──────────────────────────────────────────
    // UI（任意）
    // ──────────────────────────────────────────
    [Header("UI参照（任意）")]
    public GaugeUIRefs sensitivityUI;
    /// <summary>
    /// Either field of each GaugeUIRefs may be left empty; every UI write checks the slider and the
    /// text for null separately.
    /// </summary>
    public GaugeUIRefs awakeningUI;

    // ──────────────────────────────────────────
    // 閾値イベント
    // （Inspectorで配線。プリセットの閾値数に合わせる）
    // ──────────────────────────────────────────
    [Header("閾値イベント（インスペクターで配線）")]
    [Tooltip("プリセットの閾値数に合わせる想定")]
    public SimpleEvent[] sensitivityThresholdEvents = new SimpleEvent[0];
    /// <summary>
    /// Matched to the preset's thresholds by index: entry i fires when threshold i is crossed
    /// upward, extra entries never fire, and a missing or null entry just skips the UnityEvent.
    /// </summary>
    [Space(4)]
    public SimpleEvent[] awakeningThresholdEvents   = new SimpleEvent[0];

    // ──────────────────────────────────────────
    // Max時の通知
    // ──────────────────────────────────────────
    public SimpleEvent sensitivityMaxReached;
    /// <summary>
    /// Fired by StepGauge when the value reaches maxValue; the config's maxEventFireOnce decides
    /// whether it can fire again after the value drops below max.
    /// </summary>
    public SimpleEvent awakeningMaxReached;

    // ──────────────────────────────────────────
    // デバッグ
    // ──────────────────────────────────────────
    [Header("デバッグ出力")]
    [Tooltip("ONで最小限のDebug.Logを出力（既定OFF）")]
    public bool enableDebugLogs = false;

    /// <summary>
    /// Each debug action subscribes only when its reference and action resolve. The resets they
    /// call do not check the return-to-zero flags, so they act even while a return is running.
    /// </summary>
    [Header("デバッグ入力（任意）")]
    [Tooltip("performedで全ゲージ0リセット（開発用）")]
    public InputActionReference debugResetAllToZeroAction;
    [Tooltip("performedで全ゲージminリセット（開発用）")]
    public InputActionReference debugResetAllToMinAction;
    /// <summary>
    /// When true, OnEnable enables these actions if they were off and OnDisable disables them if
    /// they are on; when false, their enabled state is left to whatever owns the actions.
    /// </summary>
    [Tooltip("OnEnableでデバッグアクションをEnable（PlayerInput管理ならOFF推奨）")]
    public bool autoEnableDebugActionsOnEnable = false;

    // ──────────────────────────────────────────
    // 値減衰のON/OFF
    // ──────────────────────────────────────────
    [Header("減衰のON/OFF（秒あたりの減少）")]
    [Tooltip("ON: 非入力時に decayPerSecond で自動減少／OFF: 減衰しない（値を保持）")]
    public bool enableDecayPerSecondSensitivity = true;
    /// <summary>
    /// Both decay flags are read every frame by Update's activity test and by StepGauge, and the
    /// EnableDecayPerSecond methods flip them at run time.
    /// </summary>
    [Tooltip("ON: 非入力時に decayPerSecond で自動減少／OFF: 減衰しない（値を保持）")]
    public bool enableDecayPerSecondAwakening   = true;

    // ──────────────────────────────────────────
    // 倍率ミキサー（外部/内部どちらからも適用可能）
    // ──────────────────────────────────────────
    [Header("一律倍率ミキサー（外部/内部どちらにも適用可能）")]
    public bool enableRiseMixer = true;
    /// <summary>
    /// Multiplied into each request as it is queued, and into trigger amounts when
    /// mixerApplyToInputTriggers is on, so a change affects only later requests and not the sum
    /// already queued.
    /// </summary>
    public float mixerPerSourceScale = 1f;
    /// <summary>
    /// Multiplied once into the whole queued sum at flush. Example: requests of 2 and 4 with a
    /// per-source scale of 1.5 queue 9, and a post scale of 0.5 then applies 4.5 before clamping.
    /// </summary>
    public float mixerPostSumScale = 1f;
    /// <summary>
    /// Together with mixerAffectsAwakening, decides per gauge whether requests are queued at all
    /// and whether a queued sum is applied at flush.
    /// </summary>
    public bool mixerAffectsSensitivity = true;

    [Tooltip("AddXXX など直接加算もミキサー経由にする")]
    public bool mixerApplyToDirectAdds = true;
    /// <summary>
    /// Only HandleTrigger's target amounts are affected. They get the per-source scale, never the
    /// post-sum scale, and they do not go through the queue.
    /// </summary>
    [Tooltip("InputTrigger の一回量にも事前倍率を適用（target操作のみ）")]
    public bool mixerApplyToInputTriggers = true;

    // ──────────────────────────────────────────
    // 優先リセット（0へ戻す）
    // ──────────────────────────────────────────
    [Header("優先リセット（0へ戻す：他の変更を一時停止して優先適用）")]
    [Tooltip("感度：0へ戻す速度（秒あたり）。0以下で無効")]
    public float sensitivityReturnSpeedPerSecond = 2.0f; // 1秒で0に戻る想定の速度
    /// <summary>
    /// Update reads both speeds every frame, and StartReturn refuses to begin when the speed is 0
    /// or less. At 2 per second, a gauge at 5 reaches 0 in 2.5 seconds.
    /// </summary>
    [Tooltip("覚醒：0へ戻す速度（秒あたり）。0以下で無効")]
    public float awakeningReturnSpeedPerSecond = 2.0f;

    /// <summary>
    /// Defaults to false, unlike mixerAffectsSensitivity, so AddAwakeningRequest drops its input
    /// and AddAwakening writes directly until this is turned on.
    /// </summary>
    public bool mixerAffectsAwakening = false;
    // ──────────────────────────────────────────
    // 優先リセット用 UnityEvent
    // ──────────────────────────────────────────
    [Tooltip("感度が0へ戻りきった時に発火")]
    public UnityEvent onSensitivityReturnedToZero;

    /// <summary>
    /// Both events fire once, in the frame where the gauge comes within 0.0001 of its clamped zero;
    /// the return flag is cleared before the event is invoked.
    /// </summary>
    [Tooltip("覚醒が0へ戻りきった時に発火")]
    public UnityEvent onAwakeningReturnedToZero;
    
    // ──────────────────────────────────────────
    // ランタイム表示（編集不可）
    // ──────────────────────────────────────────
    [Header("ランタイム表示（編集不可）")]
    [SerializeField] private JalvevelGaugePreset.GaugeConfig sensitivityConfig;
    /// <summary>
    /// The active preset's settings, reassigned on every successful preset application and read by
    /// every clamp and by each step.
    /// </summary>
    [SerializeField] private JalvevelGaugePreset.GaugeConfig awakeningConfig;
    /// <summary>
    /// Both gauges start with input allowed and value and target at 0; serialized data replaces
    /// these defaults.
    /// </summary>
    [SerializeField] private GaugeRuntime sensitivity = new GaugeRuntime{inputAllowed = true, value = 0f, target = 0f};
    [SerializeField] private GaugeRuntime awakening   = new GaugeRuntime{inputAllowed = true, value = 0f, target = 0f};

    // キャッシュ
    private float _prevSensitivity = float.MinValue;
    /// <summary>
    /// Last value pushed to each gauge's UI. float.MinValue is a sentinel that makes the next
    /// UpdateGaugeUI see a change and redraw, which is how Set, Add and flush force a refresh.
    /// </summary>
    private float _prevAwakening   = float.MinValue;

    // ミキサー用の受けバッファ
    private float _queuedSens;
    /// <summary>
    /// Scaled mixer requests waiting for the next Update flush. They are cleared after each flush,
    /// when a return starts, and in OnEnable and OnDisable.
    /// </summary>
    private float _queuedAwak;

    // 直近フレームで“最終適用”した量（倍率後）をログ/外部参照用に保持
    private float _lastAppliedSens;
    /// <summary>
    /// Amount the last flush applied, after both scales and before clamping, or 0 for a gauge with
    /// nothing to apply. It persists between flushes, and a flush runs only in frames with pending
    /// requests.
    /// </summary>
    private float _lastAppliedAwak;

    // StringBuilder（ログ用）
    private StringBuilder _sb;

    // 0に戻す中フラグ（変更処理を丸ごと止める）
    private bool _returningSens;
    /// <summary>
    /// While a flag is true, Update only moves that gauge toward zero, and triggers, Add, Set and
    /// mixer requests for it are ignored. The Reset and SetXxxToMax methods do not check these
    /// flags, but Update clears isAnimating for a returning gauge every frame.
    /// </summary>
    private bool _returningAwak;

    // 小さな閾値（ゼロ判定用）
    private const float EPS = 1e-6f;

    // ──────────────────────────────────────────
    // 外部からの読み取り（読み取り専用プロパティ）
    // ──────────────────────────────────────────
    public float SensitivityValue => sensitivity.value;
    /// <summary>
    /// These expose current values, not targets, so during a rise they lag behind the last trigger.
    /// </summary>
    public float AwakeningValue   => awakening.value;

    /// <summary>
    /// The initial preset is applied before subscribing, so the configs and threshold arrays exist
    /// before any trigger can fire; a null initialPreset leaves the serialized configs unchanged.
    /// </summary>
    private void OnEnable()
    {
        ApplyPresetInternal(initialPreset, onEnablePhase: true, resetMode: applyPresetResetMode);

        // InputTrigger 登録
        for (int i = 0; triggers != null && i < triggers.Length; i++)
        {
            // Every trigger shares OnAnyTriggerPerformed, which finds the trigger again by its
            // action; disabled triggers are still subscribed and are filtered out there.
            var t = triggers[i];
            if (t.action != null && t.action.action != null)
                t.action.action.performed += OnAnyTriggerPerformed;
        }

        if (debugResetAllToZeroAction != null && debugResetAllToZeroAction.action != null)
        {
            if (autoEnableDebugActionsOnEnable && !debugResetAllToZeroAction.action.enabled)
                debugResetAllToZeroAction.action.Enable();
            debugResetAllToZeroAction.action.performed += OnDebugResetAllToZeroPerformed;
        }

        if (debugResetAllToMinAction != null && debugResetAllToMinAction.action != null)
        {
            if (autoEnableDebugActionsOnEnable && !debugResetAllToMinAction.action.enabled)
                debugResetAllToMinAction.action.Enable();
            debugResetAllToMinAction.action.performed += OnDebugResetAllToMinPerformed;
        }

        // ミキサー/優先リセットの状態初期化
        _queuedSens = 0f;
        // Cleared so that nothing queued or returning before enabling carries into the first
        // Update.
        _queuedAwak = 0f;
        _lastAppliedSens = 0f;
        _lastAppliedAwak = 0f;
        _returningSens = false;
        _returningAwak = false;

        // With a null preset, this is the only UI refresh OnEnable performs.
        ForceUpdateUI(resetMinMax: true);
    }

    /// <summary>
    /// Mirrors OnEnable's subscriptions. Gauge values, targets and configs are kept, so re-enabling
    /// with the Keep mode resumes from the same values.
    /// </summary>
    private void OnDisable()
    {
        for (int i = 0; triggers != null && i < triggers.Length; i++)
        {
            var t = triggers[i];
            if (t.action != null && t.action.action != null)
                t.action.action.performed -= OnAnyTriggerPerformed;
        }

        if (debugResetAllToZeroAction != null && debugResetAllToZeroAction.action != null)
        {
            debugResetAllToZeroAction.action.performed -= OnDebugResetAllToZeroPerformed;
            // The action is disabled only when this component was set to enable it, so actions
            // enabled elsewhere stay enabled.
            if (autoEnableDebugActionsOnEnable && debugResetAllToZeroAction.action.enabled)
                debugResetAllToZeroAction.action.Disable();
        }

        if (debugResetAllToMinAction != null && debugResetAllToMinAction.action != null)
        {
            debugResetAllToMinAction.action.performed -= OnDebugResetAllToMinPerformed;
            if (autoEnableDebugActionsOnEnable && debugResetAllToMinAction.action.enabled)
                debugResetAllToMinAction.action.Disable();
        }

        // 後始末
        _queuedSens = 0f;
        _queuedAwak = 0f;
        _returningSens = false;
        _returningAwak = false;
    }

    // ──────────────────────────────────────────
    // 進行（0へ戻す処理を最優先）
    // ──────────────────────────────────────────
    private void Update()
    {
        // A zero or negative delta, as when the time scale is 0, skips the whole frame: no rise,
        // decay, return or flush happens.
        float dt = Time.deltaTime;
        if (dt <= 0f) return;

        // 0戻し中の軸の要求はFlushMixerRequestsRespectReturnFlags()側で破棄される
        bool anyMixerPending = false;

        // ---- 0戻し最優先の処理（他の変更を丸ごと止める） ----
        bool mustReturn = false;

        // The return step runs before everything else and replaces StepGauge for that gauge, so no
        // threshold or max events fire while the gauge is returning.
        if (_returningSens)
        {
            mustReturn = true;
            // 補間なども止める
            sensitivity.isAnimating = false;

            // Zero is clamped into the range, so with min 10 and max 100 the gauge returns to 10.
            float targetZero = Clamp(0f, sensitivityConfig.minValue, sensitivityConfig.maxValue);
            float speed = sensitivityReturnSpeedPerSecond > 0f ? sensitivityReturnSpeedPerSecond : 0f;

            if (speed > 0f)
            {
                // MoveTowards never overshoots; at speed 2 and dt 0.02 the value moves 0.04 per
                // frame. Keeping target equal to value leaves StepGauge nothing to animate toward
                // once the return ends.
                float next = Mathf.MoveTowards(sensitivity.value, targetZero, speed * dt);
                sensitivity.value = next;
                sensitivity.target = next;

                // Within 0.0001 of the goal counts as finished; clearing the flag lets normal
                // stepping, including decay, resume the next frame.
                if (Mathf.Abs(next - targetZero) <= 0.0001f)
                {
                    _returningSens = false;
                    onSensitivityReturnedToZero?.Invoke();
                    if (enableDebugLogs) Logf("[ReturnToZero] Sensitivity finished.");
                }

                // UIは戻し中でも更新
                UpdateGaugeUI(ref _prevSensitivity, in sensitivityUI, sensitivity.value,
                              sensitivityConfig.minValue, sensitivityConfig.maxValue);
            }
        }

        // Same step for awakening, independent of sensitivity, so either gauge or both can be
        // returning in one frame.
        if (_returningAwak)
        {
            mustReturn = true;
            awakening.isAnimating = false;

            float targetZero = Clamp(0f, awakeningConfig.minValue, awakeningConfig.maxValue);
            float speed = awakeningReturnSpeedPerSecond > 0f ? awakeningReturnSpeedPerSecond : 0f;

            if (speed > 0f)
            {
                float next = Mathf.MoveTowards(awakening.value, targetZero, speed * dt);
                awakening.value = next;
                awakening.target = next;

                if (Mathf.Abs(next - targetZero) <= 0.0001f)
                {
                    _returningAwak = false;
                    onAwakeningReturnedToZero?.Invoke();
                    if (enableDebugLogs) Logf("[ReturnToZero] Awakening finished.");
                }

                UpdateGaugeUI(ref _prevAwakening, in awakeningUI, awakening.value,
                              awakeningConfig.minValue, awakeningConfig.maxValue);
            }
        }

        // ---- ミキサー要求（0戻し中の軸は対象外） ----
        bool hasMixerRequests =
            enableRiseMixer &&
            (
              (mixerAffectsSensitivity && !_returningSens && Mathf.Abs(_queuedSens) > EPS) ||
              (mixerAffectsAwakening   && !_returningAwak && Mathf.Abs(_queuedAwak) > EPS)
            );

        // The flush runs only when at least one gauge that is routed and not returning has a
        // queued sum larger than EPS.
        anyMixerPending = hasMixerRequests;

        // ---- 活動判定 ----
        bool sensActive =
            (!_returningSens && sensitivity.isAnimating) ||
            (!_returningSens && enableDecayPerSecondSensitivity && sensitivity.value > sensitivityConfig.minValue);

        // A gauge is active while it animates, or while decay is on and its value is above min.
        // When nothing is returning, pending or active, the frame returns early and skips all UI
        // work.
        bool awakActive =
            (!_returningAwak && awakening.isAnimating) ||
            (!_returningAwak && enableDecayPerSecondAwakening && awakening.value > awakeningConfig.minValue);

        // 早期return条件：優先処理もミキサーも何も無ければ終了
        if (!mustReturn && !anyMixerPending && !sensActive && !awakActive)
            return;

        // ---- ミキサー要求の反映（0戻し中の軸はflush内で破棄） ----
        if (anyMixerPending)
            FlushMixerRequestsRespectReturnFlags();

        // ---- 通常側（0戻し中は内部処理を完全スキップ） ----
        if (!_returningSens)
        {
            // Skipped for a returning gauge; its return step above already handled the value and
            // the UI.
            StepGauge(
                type: GaugeType.Sensitivity,
                state: ref sensitivity,
                cfg: sensitivityConfig,
                dt: dt,
                prevCache: ref _prevSensitivity,
                ui: in sensitivityUI,
                thresholdEvents: sensitivityThresholdEvents,
                maxEvent: sensitivityMaxReached,
                enableDecay: enableDecayPerSecondSensitivity
            );
        }

        if (!_returningAwak)
        {
            StepGauge(
                type: GaugeType.Awakening,
                state: ref awakening,
                cfg: awakeningConfig,
                dt: dt,
                prevCache: ref _prevAwakening,
                ui: in awakeningUI,
                thresholdEvents: awakeningThresholdEvents,
                maxEvent: awakeningMaxReached,
                enableDecay: enableDecayPerSecondAwakening
            );
        }
    }

    // ──────────────────────────────────────────
    // 入力ハンドリング
    // ──────────────────────────────────────────
    private void OnAnyTriggerPerformed(InputAction.CallbackContext ctx)
    {
        // Finds the trigger by comparing the callback's action with each trigger's action. The
        // first enabled match wins, so if two enabled triggers share an action, only the earlier
        // entry applies.
        int count = triggers != null ? triggers.Length : 0;
        for (int i = 0; i < count; i++)
        {
            var t = triggers[i];
            if (t.action == null || t.action.action == null) continue;
            // A disabled trigger is passed over, so a later trigger on the same action can handle
            // the press.
            if (!t.enabled) continue;

            if (ctx.action == t.action.action)
            {
                HandleTrigger(i);
                break;
            }
        }
    }

    private void HandleTrigger(int index)
    {
        if (index < 0 || triggers == null || index >= triggers.Length) return;
        // InputTrigger is a struct, so t is a copy; zeroing its amounts below affects only this
        // call, never the configured entry.
        var t = triggers[index];

        // 0戻し中の軸へは加算しない
        if (_returningSens) t.addSensitivity = 0f;
        if (_returningAwak) t.addAwakening = 0f;

        float addSens = t.addSensitivity;
        float addAwak = t.addAwakening;

        // 一回の入力にも倍率適用（設定がONかつミキサー有効時。0戻し中の軸は除外）
        if (enableRiseMixer && mixerApplyToInputTriggers && mixerPerSourceScale != 1f)
        {
            // Only mixerPerSourceScale applies here: an amount of 4 at scale 1.5 adds 6 to the
            // target.
            addSens *= mixerPerSourceScale;
            addAwak *= mixerPerSourceScale;
        }

        // inputAllowed gates trigger input only; the Add, Set, mixer and SetXxxToMax paths do not
        // read it.
        if (!_returningSens && sensitivity.inputAllowed && addSens != 0f)
        {
            // The target is built from the current value, not the previous target, so two +5
            // presses in the same frame from value 0 both set target 5.
            float curT = sensitivity.value;
            float tgt  = Clamp(curT + addSens, sensitivityConfig.minValue, sensitivityConfig.maxValue);
            sensitivity.target = tgt;
            // Only an upward target starts animation. A negative amount lowers the target and sets
            // isAnimating false, so StepGauge's rise branch does not move the value toward it.
            sensitivity.isAnimating = (tgt > curT);
            Logf("[Trigger] Sens +", addSens, " -> Target:", tgt);
        }

        if (!_returningAwak && awakening.inputAllowed && addAwak != 0f)
        {
            float curT = awakening.value;
            float tgt  = Clamp(curT + addAwak, awakeningConfig.minValue, awakeningConfig.maxValue);
            awakening.target = tgt;
            awakening.isAnimating = (tgt > curT);
            Logf("[Trigger] Awa +", addAwak, " -> Target:", tgt);
        }
    }

    /// <summary>
    /// Both handlers ignore the callback context and reset both gauges without touching the
    /// threshold or max flags.
    /// </summary>
    private void OnDebugResetAllToZeroPerformed(InputAction.CallbackContext ctx) => ResetAllToZero();
    private void OnDebugResetAllToMinPerformed(InputAction.CallbackContext ctx)  => ResetAllToMin();

    // ──────────────────────────────────────────
    // 核となるロジック
    // ──────────────────────────────────────────
    private static float Clamp(float v, float min, float max)
    {
        // Used on the value and target write paths to keep them inside the current config range.
        if (v < min) return min;
        if (v > max) return max;
        return v;
    }

    /// <summary>
    /// Advances one gauge by one frame: rise or decay first, then event checks against the value
    /// captured before the step, then the UI. Because prevValue is taken at entry, only crossings
    /// made by this step are reported.
    /// </summary>
    private void StepGauge(
        GaugeType type,
        ref GaugeRuntime state,
        JalvevelGaugePreset.GaugeConfig cfg,
        float dt,
        ref float prevCache,
        in GaugeUIRefs ui,
        SimpleEvent[] thresholdEvents,
        SimpleEvent maxEvent,
        bool enableDecay
    )
    {
        float prevValue = state.value;

        // 1) 現在値を targetへ近づける
        //    それ以外は減衰が有効なときだけ減らす
        if (state.isAnimating)
        {
            // At riseSpeedPerSecond 10 and dt 0.02 the value moves 0.2 toward target this frame.
            float delta = cfg.riseSpeedPerSecond * dt;
            float next = Mathf.MoveTowards(state.value, state.target, delta);
            state.value = next;

            // Snapping within 0.0001 ends the animation exactly on target; decay resumes the next
            // frame if it is enabled.
            if (Mathf.Abs(next - state.target) <= 0.0001f)
            {
                state.value = state.target;
                state.isAnimating = false;
            }
        }
        else if (enableDecay)
        {
            // Decay runs only when not animating, so a rising gauge never decays. At
            // decayPerSecond 5 and dt 0.02 the value drops 0.1 and stops at min; target is not
            // updated here.
            state.value -= cfg.decayPerSecond * dt;
            state.value = Clamp(state.value, cfg.minValue, cfg.maxValue);
        }
        // ※ isAnimating=false かつ enableDecay=false の場合は値を保持

        // 2) 閾値イベント（以前→以後でしきい値を跨いだら通知）
        var defs = cfg.thresholds;
        int tCount = defs != null ? defs.Length : 0;

        for (int i = 0; i < tCount; i++)
        {
            // A threshold already marked is skipped. Only fireOnce thresholds get marked, so the
            // others fire on every upward crossing.
            if (state.thresholdFired != null && i < state.thresholdFired.Length && state.thresholdFired[i])
                continue;

            var v = defs[i].value;
            // Only upward crossings count. With threshold 50, a step from 48 to 51 fires; a step
            // from 50 to 52 does not, because prevValue is not below 50; falling from 52 to 48
            // fires nothing.
            if (prevValue < v && state.value >= v)
            {
                // UnityEvent で通知
                if (thresholdEvents != null && i < thresholdEvents.Length && thresholdEvents[i] != null)
                    thresholdEvents[i].Invoke();

                // The mark is stored only when the runtime array covers this index;
                // EnsureThresholdArrays sizes that array to the threshold count when a preset is
                // applied.
                if (defs[i].fireOnce && state.thresholdFired != null && i < state.thresholdFired.Length)
                    state.thresholdFired[i] = true;

                Logf("[Gauge:", type, "] Threshold#", i, " reached (", v, ")");
            }
        }

        // 3) Max 到達
        if (state.value >= cfg.maxValue && !state.maxFired)
        {
            // maxFired stops the event repeating every frame while the value sits at max.
            maxEvent?.Invoke();
            state.maxFired = true;
            Logf("[Gauge:", type, "] Max reached");
        }
        else if (!cfg.maxEventFireOnce && state.value < cfg.maxValue)
        {
            // With maxEventFireOnce false, the flag rearms once the value drops below max. With it
            // true, the flag stays set until a preset is applied or ResetEventFlags is called.
            state.maxFired = false;
        }

        // 4) UI反映（変化があったときのみ）
        UpdateGaugeUI(ref prevCache, in ui, state.value, cfg.minValue, cfg.maxValue);
    }

    /// <summary>
    /// Writes to the UI only when the value differs from the cache by more than 0.0001, and the
    /// cache updates even when no UI is assigned.
    /// </summary>
    private void UpdateGaugeUI(ref float prevCache, in GaugeUIRefs ui, float currentValue, float min, float max)
    {
        if (Mathf.Abs(prevCache - currentValue) > 0.0001f)
        {
            prevCache = currentValue;

            if (ui.slider != null)
            {
                // The range is rewritten on every change, so the slider follows the active config.
                ui.slider.minValue = min;
                ui.slider.maxValue = max;
                ui.slider.value = currentValue;
            }

            // Example: 26.66 times 10 is 266.6, which rounds to 267 and is shown as 26.7.
            if (ui.valueText != null)
            {
                // 小数第1位で丸めて表示（例：26.7）
                float rounded = Mathf.Round(currentValue * 10f) * 0.1f;
                // 0.0 固定フォーマットで表示
                ui.valueText.text = rounded.ToString("0.0");
            }
        }
    }

    /// <summary>
    /// Redraws both gauges unconditionally and invalidates both caches so the next UpdateGaugeUI
    /// redraws too; resetMinMax also reapplies slider ranges. The text here is formatted from the
    /// raw value, without the Mathf.Round step.
    /// </summary>
    private void ForceUpdateUI(bool resetMinMax)
    {
        _prevSensitivity = float.MinValue;
        _prevAwakening   = float.MinValue;

        if (resetMinMax)
        {
            if (sensitivityUI.slider != null)
            {
                sensitivityUI.slider.minValue = sensitivityConfig.minValue;
                sensitivityUI.slider.maxValue = sensitivityConfig.maxValue;
            }
            if (awakeningUI.slider != null)
            {
                awakeningUI.slider.minValue = awakeningConfig.minValue;
                awakeningUI.slider.maxValue = awakeningConfig.maxValue;
            }
        }

        // スライダー値
        if (sensitivityUI.slider != null)
            sensitivityUI.slider.value = sensitivity.value;
        if (awakeningUI.slider != null)
            awakeningUI.slider.value = awakening.value;

        // テキスト値（0.0 固定フォーマット）
        if (sensitivityUI.valueText != null)
            sensitivityUI.valueText.text = sensitivity.value.ToString("0.0");
        if (awakeningUI.valueText != null)
            awakeningUI.valueText.text = awakening.value.ToString("0.0");
    }

    // ──────────────────────────────────────────
    // プリセット適用（3形態）＋ 値リセット挙動
    // ──────────────────────────────────────────
    public void ApplyPreset(JalvevelGaugePreset preset)
    {
        // Uses the component's default reset mode.
        ApplyPreset(preset, applyPresetResetMode);
    }

    public void ApplyPreset(JalvevelGaugePreset preset, ValueResetMode resetMode)
    {
        ApplyPresetInternal(preset, onEnablePhase: false, resetMode: resetMode);
    }

    /// <summary>
    /// The int is cast without a range check; values outside the enum reach the default branch,
    /// which acts as ResetToMin.
    /// </summary>
    public void ApplyPresetWithReset(JalvevelGaugePreset preset, int resetModeInt)
    {
        ApplyPresetInternal(preset, onEnablePhase: false, resetMode: (ValueResetMode)resetModeInt);
    }

    public void ApplyPresetByName(string presetName)
    {
        // An empty name or missing library does nothing, and an unmatched name is ignored
        // silently.
        if (string.IsNullOrEmpty(presetName) || presetLibrary == null) return;
        for (int i = 0; i < presetLibrary.Length; i++)
        {
            var p = presetLibrary[i];
            if (p != null && p.name == presetName)
            {
                ApplyPresetInternal(p, onEnablePhase: false, resetMode: applyPresetResetMode);
                return;
            }
        }
    }

    public void ApplyPresetByIndex(int index)
    {
        // Out-of-range indices and null entries are ignored rather than throwing.
        if (presetLibrary == null) return;
        if (index < 0 || index >= presetLibrary.Length) return;
        var p = presetLibrary[index];
        if (p != null)
            ApplyPresetInternal(p, onEnablePhase: false, resetMode: applyPresetResetMode);
    }

    public void ApplyPresetByIndexWithReset(int index, int resetModeInt)
    {
        if (presetLibrary == null) return;
        if (index < 0 || index >= presetLibrary.Length) return;
        var p = presetLibrary[index];
        if (p != null)
            ApplyPresetInternal(p, onEnablePhase: false, resetMode: (ValueResetMode)resetModeInt);
    }

    /// <summary>
    /// Replaces both configs, resizes the threshold flags, writes values according to resetMode and
    /// redraws the UI; a null preset returns before anything changes.
    /// </summary>
    private void ApplyPresetInternal(JalvevelGaugePreset preset, bool onEnablePhase, ValueResetMode resetMode)
    {
        if (preset == null)
        {
            return;
        }

        // 設定の反映
        sensitivityConfig = preset.sensitivity;
        awakeningConfig   = preset.awakening;

        // しきい値配列数と通知フラグの整合
        EnsureThresholdArrays(ref sensitivity, sensitivityConfig);
        // This also clears maxFired for both gauges, even in Keep mode.
        EnsureThresholdArrays(ref awakening,  awakeningConfig);

        // リセット挙動をOnEnable時にはローカル設定へ寄せる
        if (onEnablePhase)
            resetMode = applyPresetResetMode;

        // 値の反映
        switch (resetMode)
        {
            // Keep clamps the value into the new range and aligns target with it, cancelling a
            // pending rise target; threshold flags are not cleared. Value 80 under a new max of 60
            // becomes 60.
            case ValueResetMode.Keep:
            {
                // そのまま保持しつつ範囲内にだけクランプ
                sensitivity.value = Clamp(sensitivity.value, sensitivityConfig.minValue, sensitivityConfig.maxValue);
                awakening.value   = Clamp(awakening.value,   awakeningConfig.minValue, awakeningConfig.maxValue);

                // target も現在値に揃える
                sensitivity.target = sensitivity.value;
                awakening.target   = awakening.value;
            }
                break;

            // Both reset branches stop animation and clear every threshold and max flag, so events
            // can fire again from the fresh start.
            case ValueResetMode.ResetToMin:
            default:
            {
                float sensStart = sensitivityConfig.minValue;
                float awakStart = awakeningConfig.minValue;

                sensitivity.value = Clamp(sensStart, sensitivityConfig.minValue, sensitivityConfig.maxValue);
                awakening.value   = Clamp(awakStart, awakeningConfig.minValue, awakeningConfig.maxValue);
                sensitivity.target = sensitivity.value;
                awakening.target   = awakening.value;

                sensitivity.isAnimating = false;
                awakening.isAnimating   = false;

                ResetEventFlagsSensitivity();
                ResetEventFlagsAwakening();
            }
                break;

            // Zero is clamped into range, so a config with min 10 starts at 10, the same as
            // ResetToMin.
            case ValueResetMode.ResetToZero:
            {
                float sensStart = 0f;
                float awakStart = 0f;

                sensitivity.value = Clamp(sensStart, sensitivityConfig.minValue, sensitivityConfig.maxValue);
                awakening.value   = Clamp(awakStart, awakeningConfig.minValue, awakeningConfig.maxValue);
                sensitivity.target = sensitivity.value;
                awakening.target   = awakening.value;

                sensitivity.isAnimating = false;
                awakening.isAnimating   = false;

                ResetEventFlagsSensitivity();
                ResetEventFlagsAwakening();
            }
                break;
        }

        ForceUpdateUI(resetMinMax: true);
        Logf("[Preset] Applied: ", preset != null ? preset.name : "(null)", " Reset:", resetMode);
    }

    /// <summary>
    /// A fresh all-false array is allocated only when the threshold count changes, so a preset with
    /// the same count keeps which fireOnce thresholds already fired; maxFired is cleared every
    /// time.
    /// </summary>
    private void EnsureThresholdArrays(ref GaugeRuntime gr, JalvevelGaugePreset.GaugeConfig cfg)
    {
        int n = cfg.thresholds != null ? cfg.thresholds.Length : 0;
        if (gr.thresholdFired == null || gr.thresholdFired.Length != n)
        {
            gr.thresholdFired = (n > 0) ? new bool[n] : Array.Empty<bool>();
        }
        gr.maxFired = false;
    }

    // ──────────────────────────────────────────
    // 外部API：入力許可の切替（ゲートON/OFF）
    // ──────────────────────────────────────────
    public void SetSensitivityInputAllowed(bool allowed)
    {
        // Turning input off freezes a rise in progress by pulling target back to the value;
        // turning it on restarts nothing.
        sensitivity.inputAllowed = allowed;
        if (!allowed)
        {
            sensitivity.isAnimating = false;
            sensitivity.target = sensitivity.value;
        }
    }

    public void SetAwakeningInputAllowed(bool allowed)
    {
        awakening.inputAllowed = allowed;
        if (!allowed)
        {
            awakening.isAnimating = false;
            awakening.target = awakening.value;
        }
    }

    public void SetAllInputAllowed(bool allowed)
    {
        SetSensitivityInputAllowed(allowed);
        SetAwakeningInputAllowed(allowed);
    }

    // ──────────────────────────────────────────
    // 外部API：毎秒減衰の切替（UnityEvent対応用）
    // ──────────────────────────────────────────
    public void EnableDecayPerSecondSensitivityOn()  => enableDecayPerSecondSensitivity = true;
    public void EnableDecayPerSecondSensitivityOff() => enableDecayPerSecondSensitivity = false;
    public void EnableDecayPerSecondAwakeningOn()    => enableDecayPerSecondAwakening   = true;
    public void EnableDecayPerSecondAwakeningOff()   => enableDecayPerSecondAwakening   = false;
    public void EnableDecayPerSecondBothOn()         { enableDecayPerSecondSensitivity = true;  enableDecayPerSecondAwakening   = true;  }
    public void EnableDecayPerSecondBothOff()        { enableDecayPerSecondSensitivity = false; enableDecayPerSecondAwakening   = false; }

    // ──────────────────────────────────────────
    // 外部API：最大値ボタンで max へ
    // ──────────────────────────────────────────
    public void SetSensitivityToMax()
    {
        // Sets only the target, so the gauge climbs at riseSpeedPerSecond rather than jumping; at
        // max already, nothing animates. This bypasses inputAllowed and the mixer.
        float max = sensitivityConfig.maxValue;
        sensitivity.target = max;
        sensitivity.isAnimating = (max > sensitivity.value);
    }

    public void SetAwakeningToMax()
    {
        float max = awakeningConfig.maxValue;
        awakening.target = max;
        awakening.isAnimating = (max > awakening.value);
    }

    public void SetBothToMax()
    {
        SetSensitivityToMax();
        SetAwakeningToMax();
    }

    // ──────────────────────────────────────────
    // 外部API：加算（直接加算 / ミキサー経由）
    // ──────────────────────────────────────────
    public void AddSensitivity(float delta)
    {
        // With the mixer routing direct adds, the delta is scaled and queued and lands in the next
        // Update, so SensitivityValue does not change until then.
        if (_returningSens) return;

        if (enableRiseMixer && mixerApplyToDirectAdds && mixerAffectsSensitivity)
        {
            if (Mathf.Abs(delta) > EPS)
                _queuedSens += delta * mixerPerSourceScale; // 個別ソースのスケール
            return;
        }

        // Otherwise the add is immediate and clamped, cancels any rise, and redraws both gauges.
        float nv = Clamp(sensitivity.value + delta, sensitivityConfig.minValue, sensitivityConfig.maxValue);
        sensitivity.value = nv;
        sensitivity.target = nv;
        sensitivity.isAnimating = false;
        _prevSensitivity = float.MinValue;
        ForceUpdateUI(resetMinMax: false);
    }

    public void AddAwakening(float delta)
    {
        if (_returningAwak) return;

        if (enableRiseMixer && mixerApplyToDirectAdds && mixerAffectsAwakening)
        {
            if (Mathf.Abs(delta) > EPS)
                _queuedAwak += delta * mixerPerSourceScale;
            return;
        }

        float nv = Clamp(awakening.value + delta, awakeningConfig.minValue, awakeningConfig.maxValue);
        awakening.value = nv;
        awakening.target = nv;
        awakening.isAnimating = false;
        _prevAwakening = float.MinValue;
        ForceUpdateUI(resetMinMax: false);
    }

    // ──────────────────────────────────────────
    // 外部API：値を直接反映（0戻し中はスキップ）
    // ──────────────────────────────────────────
    public void SetSensitivity(float v)
    {
        // The clamped value is written immediately. The next StepGauge takes it as its starting
        // value, so a threshold jumped over here does not fire.
        if (_returningSens) return;

        v = Clamp(v, sensitivityConfig.minValue, sensitivityConfig.maxValue);
        sensitivity.value = v;
        sensitivity.target = v;
        sensitivity.isAnimating = false;
        _prevSensitivity = float.MinValue;
        ForceUpdateUI(false);
    }

    public void SetAwakening(float v)
    {
        if (_returningAwak) return;

        v = Clamp(v, awakeningConfig.minValue, awakeningConfig.maxValue);
        awakening.value = v;
        awakening.target = v;
        awakening.isAnimating = false;
        _prevAwakening = float.MinValue;
        ForceUpdateUI(false);
    }

    // ──────────────────────────────────────────
    // 外部API：イベント進捗キャッシュ初期化
    // ──────────────────────────────────────────
    public void ResetEventFlagsSensitivity()
    {
        // Clears the marks in place without resizing and rearms the max event.
        if (sensitivity.thresholdFired != null)
        {
            for (int i = 0; i < sensitivity.thresholdFired.Length; i++)
                sensitivity.thresholdFired[i] = false;
        }
        sensitivity.maxFired = false;
    }

    public void ResetEventFlagsAwakening()
    {
        if (awakening.thresholdFired != null)
        {
            for (int i = 0; i < awakening.thresholdFired.Length; i++)
                awakening.thresholdFired[i] = false;
        }
        awakening.maxFired = false;
    }
    
    // ──────────────────────────────
    // UnityEvent登録用：ゼロ/MIN リセットAPI
    // ──────────────────────────────

    // --- 単体リセット ---
    // 感度ゲージを 0 に
    public void ResetSensitivityToZero()
    {
        // These resets do not check the return-to-zero flag, so they act even mid-return.
        SetGaugeToZero(ref sensitivity, sensitivityConfig);
        ForceUpdateUI(resetMinMax: false);
    }

    // 覚醒ゲージを 0 に
    public void ResetAwakeningToZero()
    {
        SetGaugeToZero(ref awakening, awakeningConfig);
        ForceUpdateUI(resetMinMax: false);
    }

    // 両方を 0 に
    public void ResetAllToZero()
    {
        SetGaugeToZero(ref sensitivity, sensitivityConfig);
        SetGaugeToZero(ref awakening, awakeningConfig);
        ForceUpdateUI(resetMinMax: false);
    }

    // --- MINを設定 ---
    public void ResetSensitivityToMin()
    {
        SetGaugeToMin(ref sensitivity, sensitivityConfig);
        ForceUpdateUI(resetMinMax: false);
    }

    public void ResetAwakeningToMin()
    {
        SetGaugeToMin(ref awakening, awakeningConfig);
        ForceUpdateUI(resetMinMax: false);
    }

    public void ResetAllToMin()
    {
        SetGaugeToMin(ref sensitivity, sensitivityConfig);
        SetGaugeToMin(ref awakening, awakeningConfig);
        ForceUpdateUI(resetMinMax: false);
    }

    // ===============================
    // 系統分離 API（上位で係数を掛けるための拡張点）
    // ===============================

    /// <summary>
    /// 感度の加算要求を“キャッシュ”として登録する。
    /// 直接は反映しない。後段の Flush() で一括適用される。
    /// 外部側で source/target/overall の係数を掛けて渡してOK。
    /// </summary>
    public void AddSensitivityRequest(float delta)
    {
        // Drops the request when the component is disabled, when the mixer or this gauge's routing
        // is off, while returning, or when the delta is within EPS of 0. Otherwise the delta is
        // scaled by mixerPerSourceScale now and by mixerPostSumScale at flush.
        if (!enabled) return;
        if (!enableRiseMixer) return;
        if (!mixerAffectsSensitivity) return;
        if (_returningSens) return;
        if (Mathf.Abs(delta) <= EPS) return;

        _queuedSens += delta * mixerPerSourceScale;
    }

    /// <summary>
    /// シンクロ（Awakening）の加算要求を“キャッシュ”として登録する。
    /// 直接は反映しない。後段の Flush() で一括適用される。
    /// </summary>
    public void AddAwakeningRequest(float delta)
    {
        if (!enabled) return;
        if (!enableRiseMixer) return;
        if (!mixerAffectsAwakening) return;
        if (_returningAwak) return;
        if (Mathf.Abs(delta) <= EPS) return;

        _queuedAwak += delta * mixerPerSourceScale;
    }

    /// <summary>
    /// 感度に対して int の加算要求を登録（0 は無視）。
    /// </summary>
    public void AddSensitivityRequestInt(int delta)
    {
        // The int is widened to float and passes through every check of the float version.
        if (delta != 0) AddSensitivityRequest(delta);
    }

    /// <summary>
    /// シンクロに対して int の加算要求を登録（0 は無視）。
    /// </summary>
    public void AddAwakeningRequestInt(int delta)
    {
        if (delta != 0) AddAwakeningRequest(delta);
    }

    // ──────────────────────────────
    // 倍率セット API（外部から UnityEvent 可）
    // ──────────────────────────────
    public void SetMixerPerSourceScale(float scale)
    {
        // Applies to requests queued after this call; amounts already queued keep their original
        // scale.
        mixerPerSourceScale = scale;
    }

    public void SetMixerPostSumScale(float scale)
    {
        // Read at flush time, so it applies to the whole pending sum, including requests queued
        // before the change.
        mixerPostSumScale = scale;
    }

    public void SetMixerAffectsSensitivity(bool on)
    {
        mixerAffectsSensitivity = on;
    }

    public void SetMixerAffectsAwakening(bool on)
    {
        mixerAffectsAwakening = on;
    }

    public void SetMixerApplyToDirectAdds(bool on)
    {
        mixerApplyToDirectAdds = on;
    }

    public void SetMixerApplyToInputTriggers(bool on)
    {
        mixerApplyToInputTriggers = on;
    }

    /// <summary>
    /// 直近フレームに Flush() で実際に適用された感度総量（倍率後）。
    /// 例：演出側で sI = Mix(sensitivity, awakening) * base を掛ける前の参照値として使う。
    /// </summary>
    public float GetLastAppliedSensitivityFromMixer()
    {
        return _lastAppliedSens;
    }

    /// <summary>
    /// 直近フレームに Flush() で実際に適用されたシンクロ総量（倍率後）。
    /// </summary>
    public float GetLastAppliedAwakeningFromMixer()
    {
        return _lastAppliedAwak;
    }

    /// <summary>
    /// 溜めに溜めた加算要求を一括で適用する。
    /// 要求があるフレームに Update() 内で自動で実行される。
    /// </summary>
    private void FlushMixerRequestsRespectReturnFlags()
    {
        // 0戻し中ならその軸は捨てる／通常時は従来通り
        float finalSens = (!_returningSens && mixerAffectsSensitivity && Mathf.Abs(_queuedSens) > EPS)
                          ? _queuedSens * mixerPostSumScale
                          : 0f;

        // Both sums are computed before either is applied and are cleared together afterwards, so
        // a queued amount on a gauge whose routing is off is discarded, not kept.
        float finalAwak = (!_returningAwak && mixerAffectsAwakening && Mathf.Abs(_queuedAwak) > EPS)
                          ? _queuedAwak * mixerPostSumScale
                          : 0f;

        // ----- 感度の反映 -----
        if (finalSens != 0f)
        {
            // Applied as an instant jump that ends any rise. StepGauge runs afterwards in the same
            // Update and starts from this value, so a threshold jumped over here is not reported.
            float cur = sensitivity.value;
            float nxt = Clamp(cur + finalSens, sensitivityConfig.minValue, sensitivityConfig.maxValue);
            sensitivity.value = nxt;
            sensitivity.target = nxt;      // 直接反映に合わせる
            sensitivity.isAnimating = false;

            // UIキャッシュを更新させるために
            _prevSensitivity = float.MinValue;
        }

        // ----- シンクロの反映 -----
        if (finalAwak != 0f)
        {
            float cur = awakening.value;
            float nxt = Clamp(cur + finalAwak, awakeningConfig.minValue, awakeningConfig.maxValue);
            awakening.value = nxt;
            awakening.target = nxt;
            awakening.isAnimating = false;

            _prevAwakening = float.MinValue;
        }

        // ログ（任意）
        if (enableDebugLogs)
        {
            // The log shows the queued sum beside both scales, so the applied amount can be
            // checked as sum times post scale.
            if (finalSens != 0f) Logf("[Mixer] Sens +", finalSens, " (sum:", _queuedSens, ", pre:", mixerPerSourceScale, ", post:", mixerPostSumScale, ")");
            if (finalAwak != 0f) Logf("[Mixer] Awa +", finalAwak, " (sum:", _queuedAwak, ", pre:", mixerPerSourceScale, ", post:", mixerPostSumScale, ")");
        }

        // 直近値の記録
        _lastAppliedSens = finalSens;
        _lastAppliedAwak = finalAwak;

        // 次フレーム用にクリア
        _queuedSens = 0f;
        _queuedAwak = 0f;
    }
    
    // ──────────────────────────────
    // 0に戻す開始／速度設定／途中停止（インスペクターから呼べるAPI）
    // ──────────────────────────────
    public void StartReturnSensitivityToZero()
    {
        // Refuses to start when the speed is 0 or less. Otherwise the queue is dropped, so no
        // later flush adds to the returning gauge.
        if (sensitivityReturnSpeedPerSecond <= 0f) return;
        _returningSens = true;
        sensitivity.isAnimating = false;
        _queuedSens = 0f; // ミキサー要求はクリア
        if (enableDebugLogs) Logf("[ReturnToZero] Sensitivity started.");
    }

    public void StartReturnAwakeningToZero()
    {
        if (awakeningReturnSpeedPerSecond <= 0f) return;
        _returningAwak = true;
        awakening.isAnimating = false;
        _queuedAwak = 0f;
        if (enableDebugLogs) Logf("[ReturnToZero] Awakening started.");
    }

    public void StartReturnBothToZero()
    {
        StartReturnSensitivityToZero();
        StartReturnAwakeningToZero();
    }

    /// <summary>
    /// Read each frame, so it takes effect on the next frame even mid-return.
    /// </summary>
    public void SetSensitivityReturnSpeed(float perSecond)
    {
        sensitivityReturnSpeedPerSecond = perSecond;
    }

    public void SetAwakeningReturnSpeed(float perSecond)
    {
        awakeningReturnSpeedPerSecond = perSecond;
    }
    
    /// <summary>
    /// Cancelling leaves the value where the return stopped, with target equal to it, and fires no
    /// event; rise and decay resume the next frame.
    /// </summary>
    public void CancelReturnToZeroSensitivity()
    {
        _returningSens = false; // 0戻し終了後を待たずに即停止
    }

    public void CancelReturnToZeroAwakening()
    {
        _returningAwak = false;
    }

    public void CancelReturnToZeroBoth()
    {
        _returningSens = false;
        _returningAwak = false;
    }


    // ──────────────────────────────
    // ゲージ値直設定ヘルパー（SetGaugeToZero / SetGaugeToMin）
    //   - 他の挙動に波及しないよう、最小限で実装
    //   - アニメ無効化、表示用キャッシュ初期化
    //   - thresholdFired / maxFired はここでは変更しない
    // ──────────────────────────────
    private void SetGaugeToZero(ref GaugeRuntime gr, JalvevelGaugePreset.GaugeConfig cfg)
    {
        // Zero is clamped into the config range, so with min 10 the gauge goes to 10.
        float v = Clamp(0f, cfg.minValue, cfg.maxValue);
        gr.value = v;
        gr.target = v;
        gr.isAnimating = false;

        _prevSensitivity = float.MinValue; // 表示キャッシュ無効化
        // Both caches are invalidated whichever gauge was reset.
        _prevAwakening = float.MinValue;

        Logf("[Debug] Reset to ZERO (", v, ")");
    }

    private void SetGaugeToMin(ref GaugeRuntime gr, JalvevelGaugePreset.GaugeConfig cfg)
    {
        // minValue is written without a clamp, since it is the config's own lower bound.
        float v = cfg.minValue;
        gr.value = v;
        gr.target = v;
        gr.isAnimating = false;

        _prevSensitivity = float.MinValue; // 表示キャッシュ無効化
        _prevAwakening = float.MinValue;

        Logf("[Debug] Reset to MIN (", v, ")");
    }

    /// <summary>
    /// Formats only when enableDebugLogs is on and reuses one StringBuilder; callers still build
    /// the params array on every call.
    /// </summary>
    private void Logf(params object[] parts)
    {
        if (!enableDebugLogs) return;
        if (_sb == null) _sb = new StringBuilder(128);
        _sb.Length = 0;
        _sb.Append("[JalvevelGaugeSystem] ");
        int n = parts != null ? parts.Length : 0;
        for (int i = 0; i < n; i++)
            _sb.Append(parts[i]);
        Debug.Log(_sb.ToString(), this);
    }

    // ──────────────────────────────────────────
    // データ/型定義
    // ──────────────────────────────────────────
    public enum GaugeType { Sensitivity, Awakening }

    /// <summary>
    /// The int overloads depend on this order: 0 is Keep, 1 is ResetToMin, 2 is ResetToZero.
    /// </summary>
    public enum ValueResetMode
    {
        Keep,       // 値は保持（範囲内へクランプのみ）
        ResetToMin, // 値をconfig.minValueへ
        ResetToZero // 値を0へ
    }

    /// <summary>
    /// A class, so the ref parameters reach the same object that the serialized field holds.
    /// </summary>
    [Serializable]
    public class GaugeRuntime
    {
        [Header("現在値（ランタイム）")]
        public float value;          // 現在値
        [Header("目標値（内部）")]
        public float target;         // 目標値
        [Header("入力許可（外部切替可）")]
        public bool inputAllowed;    // 入力許可（有効/無効のゲート）

        /// <summary>
        /// Not saved with the component, so thresholdFired stays null until a preset is applied,
        /// and StepGauge null-checks it.
        /// </summary>
        [NonSerialized] public bool isAnimating;     // アニメ状態（内部）
        [NonSerialized] public bool[] thresholdFired; // しきい値通知フラグ（内部）
        [NonSerialized] public bool maxFired;        // Max通知フラグ（内部）
    }

    /// <summary>
    /// Passed by in to the UI helpers; both fields are optional.
    /// </summary>
    [Serializable]
    public struct GaugeUIRefs
    {
        [Header("UIスライダー（任意）")]
        public Slider slider;
        [Header("数値表示（任意・TextMeshPro）")]
        public TMP_Text valueText;
    }

    /// <summary>
    /// Only entries with enabled set are matched by OnAnyTriggerPerformed; this class never reads
    /// name.
    /// </summary>
    [Serializable]
    public struct InputTrigger
    {
        [Header("識別名（任意）")]
        public string name;
        [Header("発火元アクション（Input System）")]
        public InputActionReference action;
        [Header("この入力1回で加算される量")]
        public float addSensitivity;
        /// <summary>
        /// Like addSensitivity, this is zeroed for one call while the gauge is returning, and only
        /// positive results start a rise.
        /// </summary>
        public float addAwakening;
        [Header("有効/無効（UnityEventから変更可）")]
        public bool enabled;
    }

    // ──────────────────────────────────────────
    // UnityEvent（引数不要の軽量ラッパー）
    // ──────────────────────────────────────────
    [Serializable] public class SimpleEvent : UnityEvent { }
}
