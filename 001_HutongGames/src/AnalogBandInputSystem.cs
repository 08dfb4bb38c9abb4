/*
 * Turns up to four analog float input actions into per-frame gauge increments, based on whether
 * each value sits inside a hysteresis band and how fast it moves. Update reads each enabled
 * channel, tracks entering and leaving the band, adds a speed-scaled slow-rise amount while inside
 * and moving, and fires a fixed burst when the value sweeps from below the band to its upper edge
 * within a time window. A second state machine repeats this on a merged value from the channels
 * marked for combining, and a same-frame policy decides how a combined burst mixes with channel
 * bursts. Applying a preset sets the band thresholds Update reads and can reset the stored state.
 */
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

[AddComponentMenu("Jalvevel/Input/Analog Band Input System")]
public class AnalogBandInputSystem : MonoBehaviour
{
    // ------------- Inspector -------------

    [Header("プリセット")]
    public AnalogBandInputPreset initialPreset;    // 起動時に適用する ScriptableObject
    /// <summary>
    /// Searched by ApplyPresetByName and ApplyPresetByIndex; null entries are skipped.
    /// </summary>
    public AnalogBandInputPreset[] presetLibrary;  // 任意の外部呼び出し用に選べるライブラリ

    /// <summary>
    /// Update processes at most four entries, and the per-channel state and debug event arrays are
    /// fixed at four, so any entries past index 3 are ignored.
    /// </summary>
    [Header("チャンネル（最大4本）")]
    [Tooltip("Trigger/Grip 等のfloatアクション。最大4本まで。")]
    public Channel[] channels = new Channel[]
    {
            new Channel{ enabled = true,  includeInCombined = true  },
            new Channel{ enabled = true,  includeInCombined = true  },
            new Channel{ enabled = true,  includeInCombined = false },
            new Channel{ enabled = true,  includeInCombined = false },
    };

    /// <summary>
    /// When set, slow-rise and burst amounts are added to it directly; the float events below still
    /// fire whether or not this is set.
    /// </summary>
    [Header("Jalvevel 直呼び（任意）")]
    [Tooltip("設定されている場合、毎フレームのSlowRise/Burstを直接加算します（低GC）。未設定時はUnityEvent<float>のみ発火します。")]
    public JalvevelGaugeSystem jalvevelTarget;

    /// <summary>
    /// Each override flag, when true, makes Update use the paired override value instead of the
    /// preset's; the Set* methods below turn the flag on.
    /// </summary>
    [Header("発火モード上書き（未指定ならPreset値）")]
    public bool overrideEmitMode = false;
    public AnalogBandInputPreset.EmitMode emitModeOverride = AnalogBandInputPreset.EmitMode.Both;

    [Header("合算モード上書き（未指定ならPreset値）")]
    public bool overrideCombineMode = false;
    public AnalogBandInputPreset.CombineMode combineModeOverride = AnalogBandInputPreset.CombineMode.Max;

    [Header("同フレーム二重Burstの扱い（未指定ならPreset値）")]
    public bool overrideSameFramePolicy = false;
    public AnalogBandInputPreset.SameFrameBurstPolicy sameFramePolicyOverride = AnalogBandInputPreset.SameFrameBurstPolicy.PreferIndependent;

    [Header("出力（UnityEvent<float>：直呼び未設定時や併用で使用）")]
    public FloatEvent onSlowRiseSensitivity;
    public FloatEvent onSlowRiseAwakening;
    public FloatEvent onBurstSensitivity;
    public FloatEvent onBurstAwakening;

    /// <summary>
    /// EnsureEventArrays replaces any of these arrays whose length is not 4, so listeners set in an
    /// array of another length are dropped.
    /// </summary>
    [Header("デバッグ通知（引数なし）- チャンネルごと")]
    public SimpleEvent[] onChannelEnterBand = new SimpleEvent[4];
    public SimpleEvent[] onChannelExitBand = new SimpleEvent[4];
    public SimpleEvent[] onChannelBurst = new SimpleEvent[4];

    [Header("デバッグ通知（引数なし）- 合算")]
    public SimpleEvent onCombinedEnterBand;
    public SimpleEvent onCombinedExitBand;
    public SimpleEvent onCombinedBurst;

    [Header("デバッグ出力")]
    public bool enableDebugLogs = false;

    // ------------- 直列化されない内部 -------------

    [System.Serializable] public class FloatEvent : UnityEvent<float> { }
    [System.Serializable] public class SimpleEvent : UnityEvent { }

    /// <summary>
    /// Null until a preset is applied; Update does nothing while it is null.
    /// </summary>
    [SerializeField] private AnalogBandInputPreset _presetApplied; // 実行中の適用プリセット

    /// <summary>
    /// Enter thresholds sit inside the preset range and exit thresholds outside it, both offset by
    /// the hysteresis; set in ApplyPresetInternal.
    /// </summary>
    private float _lowerEnter, _upperEnter;
    private float _lowerExit, _upperExit;

    /// <summary>
    /// Per-channel state carried between frames: prev is last frame's clamped value, inside is band
    /// membership, burstArmed and armTime track an upward sweep in progress, and burstCooldown is
    /// seconds left before another burst may fire.
    /// </summary>
    private struct ChanState
    {
        public float prev;
        public float curr;
        public bool inside;
        public float lastMoveTime;
        public bool burstArmed;
        public float armTime;
        public float burstCooldown;
    }
    /// <summary>
    /// Inspector settings for one channel; enabled gates all per-channel processing, while
    /// includeInCombined only affects the merged value.
    /// </summary>
    [System.Serializable] public struct Channel
    {
        [Header("アクション（float 0..1）")]
        public InputActionReference action;
        [Header("有効（個別処理の対象）")]
        public bool enabled;
        [Header("合算に含める")]
        public bool includeInCombined;
    }
    /// <summary>
    /// Same fields as ChanState, kept separately for the merged value.
    /// </summary>
    private struct CombinedState
    {
        public float prev;
        public float curr;
        public bool inside;
        public float lastMoveTime;
        public bool burstArmed;
        public float armTime;
        public float burstCooldown;
    }

    /// <summary>
    /// Indexed in step with channels; a disabled channel's entry is not updated, so it resumes from
    /// its old prev when re-enabled.
    /// </summary>
    private readonly ChanState[] _st = new ChanState[4];
    private CombinedState _cmb;

    private StringBuilder _sb;

    // ------------- Unity ライフサイクル -------------

    private void OnEnable()
    {
        // Resets all state on enable; if initialPreset is null nothing is applied or reset, and
        // EnsureEventArrays still runs below.
        ApplyPresetInternal(initialPreset, true, ValueResetMode.ResetStates);
        EnsureEventArrays();
    }

    private void Update()
    {
        // Read once so a preset swapped in by an event handler during this frame takes effect next
        // frame.
        var p = _presetApplied;
        if (p == null) return;

        // A zero or negative delta (for example while paused with timeScale 0) skips the whole
        // frame, leaving state untouched.
        float dt = Time.deltaTime;
        if (dt <= 0f) return;

        // Only the speed calculation uses the capped delta, so a long hitch does not shrink the
        // measured speed; accumulation below still uses the real dt.
        float safeDt = dt;
        if (safeDt > p.maxDeltaTimeForSpeed) safeDt = p.maxDeltaTimeForSpeed;

        // 発火モードの決定
        var emit = overrideEmitMode ? emitModeOverride : p.emitMode;
        // An emit value outside the three named modes leaves both flags false, so nothing is added
        // or emitted, though band tracking still runs.
        bool doChannels = (emit == AnalogBandInputPreset.EmitMode.IndependentOnly) || (emit == AnalogBandInputPreset.EmitMode.Both);
        bool doCombined = (emit == AnalogBandInputPreset.EmitMode.CombinedOnly) || (emit == AnalogBandInputPreset.EmitMode.Both);

        // 同フレーム二重Burst処理のポリシー決定
        var policy = overrideSameFramePolicy ? sameFramePolicyOverride : p.sameFrameBurstPolicy;
        // 先に「チャンネル(個別)」、次に「合算(共有)」を計算し、最後にポリシーでBurstの採用を決める。

        // ----------------------------
        // A) 個別（チャンネル）パス
        // ----------------------------
        float channelsSlowSens = 0f;
        float channelsSlowAwak = 0f;
        float channelsBurstSens = 0f;
        float channelsBurstAwak = 0f;
        bool channelsBurstFired = false;

        // This loop runs even when doChannels is false, because it also stores each channel's curr
        // that the combined pass reads.
        for (int i = 0; i < 4; i++)
        {
            if (i >= channels.Length) break;
            if (!channels[i].enabled) continue;

            // 読み取り
            float curr = ReadAction(channels[i].action);
            var st = _st[i];

            // Spike clamp（下り方向のみ）
            if ((st.prev - curr) > p.negSpikeThreshold && p.maxFallPerSecond > 0f)
            {
                // 急な落ち込みを抑制
                float maxRiseAllow = p.maxFallPerSecond * dt; // 1フレームで許容する下降量
                // Limits how far the value may drop this frame once the drop exceeds the spike
                // threshold; e.g. prev 0.9, curr 0.1, maxFallPerSecond 2, dt 0.016 gives a floor
                // of 0.868, so curr becomes 0.868.
                float minAllow = st.prev - maxRiseAllow;      // 下限を引き上げ（負方向の急落を抑制）
                if (curr < minAllow) curr = minAllow;
            }
            st.curr = curr;

            // Enter/Exit
            if (!st.inside)
            {
                // With lower 0.2, upper 0.8 and hysteresis 0.05, entry needs a value in
                // 0.25..0.75, while leaving needs below 0.15 or above 0.85, so small jitter at an
                // edge does not toggle the state.
                if (curr >= _lowerEnter && curr <= _upperEnter)
                {
                    st.inside = true; if (onChannelEnterBand != null && i < onChannelEnterBand.Length && onChannelEnterBand[i] != null) onChannelEnterBand[i].Invoke(); Logf("[CH", i, "] ENTER band (", curr, ")");
                }
            }
            else
            {
                if (curr < _lowerExit || curr > _upperExit)
                {
                    st.inside = false;
                    if (onChannelExitBand != null && i < onChannelExitBand.Length && onChannelExitBand[i] != null) onChannelExitBand[i].Invoke();
                    Logf("[CH", i, "] EXIT band (", curr, ")");
                }
            }

            // 速度（信頼度）
            float delta = curr - st.prev;
            // Movement counts in either direction: the absolute change must reach moveEpsilon and
            // its rate must reach speedMin.
            float upMove = delta >= 0f ? delta : -delta;
            float speed = upMove / safeDt;
            bool moving = (upMove >= p.moveEpsilon) && (speed >= p.speedMin);
            if (moving) st.lastMoveTime = Time.time;

            // 持続（Slow Rise）
            if (doChannels && st.inside && moving)
            {
                // Maps speed linearly into 0..1 between speedMin and speedMax; e.g. speedMin 0.5,
                // speedMax 2.5, speed 1.5 gives 0.5, so a 10/s rate over dt 0.02 adds 0.1.
                float tN = (speed - p.speedMin) / (p.speedMax - p.speedMin);
                if (tN < 0f) tN = 0f; else if (tN > 1f) tN = 1f;
                float addSensPS = (p.slowRisePerSecondSensitivity * tN);
                float addAwakPS = (p.slowRisePerSecondAwakening * tN);
                channelsSlowSens += addSensPS * dt;
                channelsSlowAwak += addAwakPS * dt;
            }

            // Burst（下→上）--- 個別独立
            if (doChannels && !st.burstArmed && st.prev < _lowerEnter && curr >= _lowerEnter && delta > 0f)
            {
                // Arming needs an upward crossing of the lower enter threshold this frame; the
                // firing check below runs in the same frame, so a single jump from below the band
                // to past the upper enter threshold arms and fires at once.
                st.burstArmed = true; st.armTime = Time.time;
            }
            if (doChannels && st.burstArmed)
            {
                // 失効条件：時間超過 or lower_exit を下回る
                if ((Time.time - st.armTime) > p.burstWindowSec || curr < _lowerExit)
                {
                    // Disarms when the window expires or the value falls below the lower exit
                    // threshold, so a slow or abandoned sweep never fires.
                    st.burstArmed = false;
                }
                else
                {
                    // Firing needs an upward crossing of the upper enter threshold; being above it
                    // already does not fire.
                    if (st.prev < _upperEnter && curr >= _upperEnter && delta > 0f)
                    {
                        // CDチェック
                        if (st.burstCooldown <= 0f)
                        {
                            // Several channels firing in one frame add their amounts together,
                            // e.g. two channels with burstAddSensitivity 0.2 give 0.4.
                            st.burstArmed = false;
                            st.burstCooldown = p.burstCooldownSec;

                            channelsBurstSens += p.burstAddSensitivity;
                            channelsBurstAwak += p.burstAddAwakening;
                            channelsBurstFired = true;

                            if (onChannelBurst != null && i < onChannelBurst.Length && onChannelBurst[i] != null) onChannelBurst[i].Invoke();
                            Logf("[CH", i, "] BURST +Sens:", p.burstAddSensitivity, " +Awak:", p.burstAddAwakening);
                        }
                        else
                        {
                            // A crossing during cooldown still consumes the arm, so the value must
                            // drop below the lower enter threshold and sweep up again.
                            st.burstArmed = false; // CD中は不発
                        }
                    }
                }
            }
            // CDタイマー
            if (st.burstCooldown > 0f) { st.burstCooldown -= dt; if (st.burstCooldown < 0f) st.burstCooldown = 0f; }

            // The cooldown countdown above runs after the fire check, so a freshly set cooldown
            // already loses this frame's dt.
            st.prev = curr;
            _st[i] = st;
        }

        // ----------------------------
        // B) 共有（合算）パス
        // ----------------------------
        float combinedSlowSens = 0f;
        float combinedSlowAwak = 0f;
        float combinedBurstSens = 0f;
        float combinedBurstAwak = 0f;
        bool combinedBurstFired = false;

        if (doCombined)
        {
            // 有効かつ合算に含むチャンネルだけで合算値を作る
            float mergedCurr = 0f;
            // Counts only enabled channels that are included in the combined value.
            int inputs = 0;
            var combMode = overrideCombineMode ? combineModeOverride : p.combineMode;

            for (int i = 0; i < 4; i++)
            {
                if (i >= channels.Length) break;
                if (!channels[i].enabled || !channels[i].includeInCombined) continue;

                float v = _st[i].curr; // 各チャンネルの現フレーム値
                // Max keeps the largest value; Sum and Average first add them, e.g. 0.3 and 0.7
                // give 0.7 in Max, 1.0 in Sum and 0.5 in Average.
                if (combMode == AnalogBandInputPreset.CombineMode.Max) { if (inputs == 0 || v > mergedCurr) mergedCurr = v; }
                else { mergedCurr += v; }
                inputs++;
            }
            // With no contributing channel the merged value is 0, so the combined machine sees the
            // input as released.
            if (inputs == 0) mergedCurr = 0f;
            if (combMode == AnalogBandInputPreset.CombineMode.Average && inputs > 0) mergedCurr /= inputs;
            // Sum is capped at 1 so it stays in the same range as the band thresholds, e.g. 0.6 +
            // 0.7 becomes 1.0, while 0.4 + 0.3 stays 0.7.
            if (combMode == AnalogBandInputPreset.CombineMode.Sum && mergedCurr > 1f) mergedCurr = 1f;

            // 合算チャンネルの状態機械
            var st0 = _cmb;
            // The merged value gets no spike clamp of its own; it is built from values already
            // clamped per channel.
            st0.curr = mergedCurr;

            // ヒステリシス Enter/Exit
            if (!st0.inside && st0.curr >= _lowerEnter && st0.curr <= _upperEnter)
            {
                st0.inside = true; onCombinedEnterBand?.Invoke(); Logf("[COMB] ENTER band (", st0.curr, ")");
            }
            else if (st0.inside && (st0.curr < _lowerExit || st0.curr > _upperExit))
            {
                st0.inside = false; onCombinedExitBand?.Invoke(); Logf("[COMB] EXIT band (", st0.curr, ")");
            }

            // 速度（信頼度）で持続加算
            float deltaC = st0.curr - st0.prev;
            // The combined pass repeats the channel rules but assigns instead of accumulating,
            // since there is only one merged value.
            float upMoveC = (deltaC >= 0f) ? deltaC : -deltaC;
            float speedC = upMoveC / safeDt;
            bool movingC = (upMoveC >= p.moveEpsilon) && (speedC >= p.speedMin);
            if (movingC) st0.lastMoveTime = Time.time;

            // Unlike the channel pass, this needs no doChannels check because the whole block is
            // already gated by doCombined.
            if (st0.inside && movingC)
            {
                float tN = (speedC - p.speedMin) / (p.speedMax - p.speedMin);
                if (tN < 0f) tN = 0f; else if (tN > 1f) tN = 1f;
                combinedSlowSens = (p.slowRisePerSecondSensitivity * tN) * dt;
                combinedSlowAwak = (p.slowRisePerSecondAwakening * tN) * dt;
            }

            // Burst（下→上）
            if (!st0.burstArmed && st0.prev < _lowerEnter && st0.curr >= _lowerEnter && deltaC > 0f)
            {
                // Same arming rule as the channel pass, applied to the merged value.
                st0.burstArmed = true; st0.armTime = Time.time;
            }
            if (st0.burstArmed)
            {
                if ((Time.time - st0.armTime) > p.burstWindowSec || st0.curr < _lowerExit)
                {
                    st0.burstArmed = false;
                }
                else
                {
                    // A combined burst is computed independently of channel bursts; the policy
                    // below decides how they mix.
                    if (st0.prev < _upperEnter && st0.curr >= _upperEnter && deltaC > 0f)
                    {
                        if (st0.burstCooldown <= 0f)
                        {
                            st0.burstArmed = false;
                            st0.burstCooldown = p.burstCooldownSec;
                            combinedBurstSens = p.burstAddSensitivity;
                            combinedBurstAwak = p.burstAddAwakening;
                            combinedBurstFired = true;
                            onCombinedBurst?.Invoke();
                            Logf("[COMB] BURST +Sens:", p.burstAddSensitivity, " +Awak:", p.burstAddAwakening);
                        }
                        else
                        {
                            st0.burstArmed = false;
                        }
                    }
                }
            }
            // Same countdown order as the channel pass, so a new cooldown also loses this frame's
            // dt.
            if (st0.burstCooldown > 0f) { st0.burstCooldown -= dt; if (st0.burstCooldown < 0f) st0.burstCooldown = 0f; }

            st0.prev = st0.curr;
            _cmb = st0;
        }

        // ----------------------------
        // C) ポリシーで最終採用を決定
        // ----------------------------
        float appliedSlowSens = combinedSlowSens + channelsSlowSens;
        // Slow rise from both passes is always added together; only bursts go through the policy.
        float appliedSlowAwak = combinedSlowAwak + channelsSlowAwak;

        // Burst は個別値を基本とし、合算Burstが出たときだけ policy を適用
        float appliedBurstSens = channelsBurstSens, appliedBurstAwak = channelsBurstAwak;

        // Without a combined burst the channel totals pass through unchanged, whatever the policy.
        if (combinedBurstFired)
        {
            switch (policy)
            {
                // E.g. channel 0.2 and combined 0.2 give 0.4 here, 0.2 under MaxOnly, and under
                // PreferIndependent the combined value is used only when no channel fired.
                case AnalogBandInputPreset.SameFrameBurstPolicy.Sum:
                    appliedBurstSens += combinedBurstSens;
                    appliedBurstAwak += combinedBurstAwak;
                    break;

                // Sensitivity and awakening are compared separately, so each may come from a
                // different source.
                case AnalogBandInputPreset.SameFrameBurstPolicy.MaxOnly:
                    if (combinedBurstSens > appliedBurstSens) appliedBurstSens = combinedBurstSens;
                    if (combinedBurstAwak > appliedBurstAwak) appliedBurstAwak = combinedBurstAwak;
                    break;

                case AnalogBandInputPreset.SameFrameBurstPolicy.PreferIndependent:
                    if (!channelsBurstFired)
                    {
                        appliedBurstSens = combinedBurstSens;
                        appliedBurstAwak = combinedBurstAwak;
                    }
                    break;

                // Replaces the channel burst even when the channel amount was larger.
                case AnalogBandInputPreset.SameFrameBurstPolicy.PreferCombined:
                    appliedBurstSens = combinedBurstSens;
                    appliedBurstAwak = combinedBurstAwak;
                    break;
            }
        }

        // ----------------------------
        // D) 適用（Jalvevel + UnityEvent）
        // ----------------------------
        // SlowRise
        if (appliedSlowSens != 0f || appliedSlowAwak != 0f)
        {
            // Zero amounts are not sent, so idle frames make no calls to the target or events.
            if (jalvevelTarget != null)
            {
                if (appliedSlowSens != 0f) jalvevelTarget.AddSensitivity(appliedSlowSens);
                if (appliedSlowAwak != 0f) jalvevelTarget.AddAwakening(appliedSlowAwak);
            }
            if (onSlowRiseSensitivity != null && appliedSlowSens != 0f) onSlowRiseSensitivity.Invoke(appliedSlowSens);
            if (onSlowRiseAwakening != null && appliedSlowAwak != 0f) onSlowRiseAwakening.Invoke(appliedSlowAwak);
        }

        // Burst
        if (appliedBurstSens != 0f || appliedBurstAwak != 0f)
        {
            // Burst amounts are sent as separate calls after slow rise, so a listener sees two
            // adds in a frame where both occur.
            if (jalvevelTarget != null)
            {
                if (appliedBurstSens != 0f) jalvevelTarget.AddSensitivity(appliedBurstSens);
                if (appliedBurstAwak != 0f) jalvevelTarget.AddAwakening(appliedBurstAwak);
            }
            if (onBurstSensitivity != null && appliedBurstSens != 0f) onBurstSensitivity.Invoke(appliedBurstSens);
            if (onBurstAwakening != null && appliedBurstAwak != 0f) onBurstAwakening.Invoke(appliedBurstAwak);
        }
    }

    // ------------- Public API（ガジェットから呼ぶ用） -------------

    /// <summary>
    /// すでに取得済みのプリセットを適用（状態は保持）
    /// </summary>
    public void ApplyPreset(AnalogBandInputPreset preset)
    {
        // Keeps the current state, so band membership and armed bursts carry over and are judged
        // against the new thresholds from the next frame.
        ApplyPresetInternal(preset, false);
    }

    /// <summary>
    /// プリセットを適用（値リセットモード指定：int でも受けられる）
    /// </summary>
    /// <param name="preset">適用するプリセット</param>
    /// <param name="resetModeInt">0=Keep, 1=ResetStates（ValueResetMode と対応）</param>
    public void ApplyPresetWithReset(AnalogBandInputPreset preset, int resetModeInt)
    {
        // Any int other than 1 behaves like Keep, since only ResetStates triggers a reset.
        ApplyPresetInternal(preset, false, (ValueResetMode)resetModeInt);
    }

    /// <summary>
    /// プリセットの名前で（Library から）適用
    /// </summary>
    public void ApplyPresetByName(string presetName)
    {
        // Matches the asset's object name exactly; the first matching entry wins and no match does
        // nothing.
        if (string.IsNullOrEmpty(presetName) || presetLibrary == null) return;
        for (int i = 0; i < presetLibrary.Length; i++)
        {
            var p = presetLibrary[i];
            if (p != null && p.name == presetName)
            {
                ApplyPresetInternal(p, false);
                return;
            }
        }
    }

    /// <summary>
    /// プリセットのインデックスで（Library から）適用
    /// </summary>
    /// <param name="index">配列index（0..length-1）</param>
    public void ApplyPresetByIndex(int index)
    {
        // Out-of-range indexes and null entries are ignored without changing the current preset.
        if (presetLibrary == null) return;
        if (index < 0 || index >= presetLibrary.Length) return;
        var p = presetLibrary[index];
        if (p != null)
            ApplyPresetInternal(p, false);
    }

    /// <summary>
    /// プリセットのインデックスで（Library から）適用 + 値リセットモード指定
    /// </summary>
    public void ApplyPresetByIndexWithReset(int index, int resetModeInt)
    {
        // Same checks as ApplyPresetByIndex, plus the reset mode cast used by
        // ApplyPresetWithReset.
        if (presetLibrary == null) return;
        if (index < 0 || index >= presetLibrary.Length) return;
        var p = presetLibrary[index];
        if (p != null)
            ApplyPresetInternal(p, false, (ValueResetMode)resetModeInt);
    }

    /// <summary>
    /// 発火モード上書き（AnalogBandInputPreset.EmitMode の int 値）
    /// </summary>
    public void SetEmitMode(int emitModeInt)
    {
        // Turns the override on permanently; setting overrideEmitMode false is the only way back
        // to the preset value.
        overrideEmitMode = true;
        emitModeOverride = (AnalogBandInputPreset.EmitMode)emitModeInt;
    }

    /// <summary>
    /// 合算モード上書き（AnalogBandInputPreset.CombineMode の int 値）
    /// </summary>
    public void SetCombineMode(int combineModeInt)
    {
        // Read only in the combined pass, so it has no effect when the emit mode skips combining.
        overrideCombineMode = true;
        combineModeOverride = (AnalogBandInputPreset.CombineMode)combineModeInt;
    }

    /// <summary>
    /// 同フレーム二重Burst処理ポリシー上書き（AnalogBandInputPreset.SameFrameBurstPolicy の int 値）
    /// </summary>
    public void SetSameFramePolicy(int policyInt)
    {
        // Only consulted in frames where a combined burst fires.
        overrideSameFramePolicy = true;
        sameFramePolicyOverride = (AnalogBandInputPreset.SameFrameBurstPolicy)policyInt;
    }

    /// <summary>
    /// 指定インデックスのチャンネル有効状態を設定（0..3）
    /// </summary>
    public void SetChannelEnabled(int index, bool enabled)
    {
        // Bounded by the channels array, not by the four channels Update processes.
        if (index < 0 || index >= channels.Length) return;
        channels[index].enabled = enabled;
    }

    /// <summary>
    /// 指定インデックスのチャンネル有効状態をトグル（0..3）
    /// </summary>
    public void ToggleChannelEnabled(int index)
    {
        // Disabling stops reading and updating the channel, but its stored state is kept.
        if (index < 0 || index >= channels.Length) return;
        channels[index].enabled = !channels[index].enabled;
    }

    /// <summary>
    /// 合算対象への含有状態を設定（0..3）
    /// </summary>
    public void SetChannelIncludeInCombined(int index, bool include)
    {
        if (index < 0 || index >= channels.Length) return;
        channels[index].includeInCombined = include;
    }

    /// <summary>
    /// 合算対象への含有状態をトグル（0..3）
    /// </summary>
    public void ToggleChannelIncludeInCombined(int index)
    {
        if (index < 0 || index >= channels.Length) return;
        channels[index].includeInCombined = !channels[index].includeInCombined;
    }

    /// <summary>
    /// 値リセットモード（Gadget からの int 受け対応用）
    /// </summary>
    public enum ValueResetMode : int
    {
        /// <summary>
        /// Values stay fixed because callers pass them as ints.
        /// </summary>
        Keep = 0,          // いまの値や状態は保持（直前値から継続）
        ResetStates = 1    // 直近 prev/curr・ヒステリシス状態・Burst状態を初期化
    }
    /// <summary>
    /// 実行時状態を初期化（安全のため明示リセット）
    /// </summary>
    public void ResetRuntimeStates()
    {
        // Clears every slot of _st regardless of how many channels are configured.
        for (int i = 0; i < _st.Length; i++)
        {
            _st[i].prev = 0f; _st[i].curr = 0f; _st[i].inside = false;
            _st[i].lastMoveTime = 0f; _st[i].burstArmed = false; _st[i].burstCooldown = 0f;
        }
        // armTime is left as is here; arming overwrites it before it is read.
        _cmb.prev = _cmb.curr = 0f; _cmb.inside = false; _cmb.burstArmed = false; _cmb.burstCooldown = 0f;
    }

    /// <summary>
    /// Jalvevel 連携ターゲット差し替え（Gadgetボタン用）
    /// </summary>
    public void SetJalvevelTarget(JalvevelGaugeSystem target)
    {
        jalvevelTarget = target;
    }

    /// <summary>
    /// デバッグログの有効化切替（Gadgetトグル用）
    /// </summary>
    public void SetDebugLogs(bool enabled)
    {
        enableDebugLogs = enabled;
    }

    // ------------- 内部処理 -------------

    private void ApplyPresetInternal(AnalogBandInputPreset preset, bool onEnablePhase, ValueResetMode resetMode = ValueResetMode.Keep)
    {
        // A null preset leaves the previous preset, thresholds and state unchanged.
        if (preset == null) return;
        _presetApplied = preset;
        float edge = preset.hysteresis;
        // E.g. lower 0.2, upper 0.8, hysteresis 0.05 give enter 0.25..0.75 and exit below 0.15 or
        // above 0.85.
        _lowerEnter = preset.lower + edge; _upperEnter = preset.upper - edge;
        _lowerExit = preset.lower - edge; _upperExit = preset.upper + edge;

        // 値リセットモードで挙動を切替（Play中の差し替え時にどちらを選ぶか）
        // - ResetStates: 直近値や状態機械をすべて初期化
        // - Keep       : 直近値の履歴・状態を保持（連続的に調整したいとき）
        if (resetMode == ValueResetMode.ResetStates || onEnablePhase)
        {
            // The enable path always resets, so stale prev values from a previous session cannot
            // produce a false crossing.
            ResetRuntimeStates();
        }

        // Runs on every apply so the per-channel event arrays are valid before Update indexes
        // them.
        EnsureEventArrays();
        Logf("[Preset] Applied: ", preset.name);
    }

    private float ReadAction(InputActionReference aref)
    {
        // A missing reference or action reads as 0, which the band logic treats as released.
        if (aref == null) return 0f;
        var a = aref.action;
        return a != null ? a.ReadValue<float>() : 0f;
    }

    private void EnsureEventArrays()
    {
        // Reallocation only happens on a wrong length, so correctly sized arrays keep their
        // assigned listeners.
        if (onChannelEnterBand == null || onChannelEnterBand.Length != 4) onChannelEnterBand = new SimpleEvent[4];
        if (onChannelExitBand == null || onChannelExitBand.Length != 4) onChannelExitBand = new SimpleEvent[4];
        if (onChannelBurst == null || onChannelBurst.Length != 4) onChannelBurst = new SimpleEvent[4];

        // 欠けていたら初期化（インスペクタで null のまま残った場合の保険）
        for (int i = 0; i < 4; i++)
        {
            // Filling empty slots lets Update invoke entries without each call failing on null.
            if (onChannelEnterBand[i] == null) onChannelEnterBand[i] = new SimpleEvent();
            if (onChannelExitBand[i] == null) onChannelExitBand[i] = new SimpleEvent();
            if (onChannelBurst[i] == null) onChannelBurst[i] = new SimpleEvent();
        }
    }

    private void Logf(params object[] parts)
    {
        // Returns before any formatting when logging is off.
        if (!enableDebugLogs) return;
        // The builder is created on first use and cleared each call so it is reused across log
        // lines.
        if (_sb == null) _sb = new StringBuilder(128);
        _sb.Length = 0;
        _sb.Append("[AnalogBandInputSystem] ");
        int n = parts != null ? parts.Length : 0;
        for (int i = 0; i < n; i++) _sb.Append(parts[i]);
        Debug.Log(_sb.ToString(), this);
    }
}
