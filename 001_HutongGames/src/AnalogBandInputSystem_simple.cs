/*
 * Turns up to eight analog inputs (Input System actions and/or externally set gate values, each
 * 0..1) into sensitivity and awakening changes on a JalvevelGaugeSystem. Each Update reads the
 * gates, detects upward threshold crossings filtered by cooldown and an optional hold action, and
 * then either starts a finite task or sets a latch. A task meters addSensitivity/addAwakening out
 * at per-second rates; a latch keeps adding or subtracting every frame until it is switched off.
 * The per-channel runtime array _st and the _anyRising flag are shared by Update and the public
 * fire/latch/gate methods, and the lock option reads that flag. Awake must cache the actions
 * before enabling them and before Update reads them.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Text;

/// <summary>
/// Simple 版（Fungus 対応：スカラー API 追加）
/// - 固定 8ch により Fungus インスペクタでの配列編集問題を回避。
/// - 追加: Fungus かんたん操作用の無引数メソッド群（Inspector参照不要）:
///     ResetAllStates, FireCH0..7, SetLatchRise/SetLatchDecrease/SetLatchOff CH0..7, SetExternalGateCH0..7
/// Jalvevel へは jalvevelTarget を直接呼び出して反映する。
/// 追加（ロックON仕様）:
/// - ロックONの間は: いずれかのチャンネルが上昇中なら新規の発火をブロック。
/// </summary>
[DefaultExecutionOrder(-10)]
public sealed class AnalogBandInputSystem_Simple : MonoBehaviour
{
    /// <summary>
    /// Caps both the slice of channels that is read and the size of every runtime array; entries
    /// past index 7 are ignored, and a shorter channels array leaves its trailing runtime slots
    /// idle.
    /// </summary>
    private const int MaxChannels = 8;

    /// <summary>
    /// Update returns at once while this is null, so nothing is read, fired or applied, and
    /// cooldowns do not count down either.
    /// </summary>
    [Header("Jalvevel 直呼び（必須）")]
    public JalvevelGaugeSystem jalvevelTarget;

    /// <summary>
    /// Consulted only when a crossing lands on a channel that is already latched or still running a
    /// task.
    /// </summary>
    [Header("再発火（同一ch上昇中）の挙動")]
    public RetriggerBehavior sameChannelRetrigger;

    /// <summary>
    /// With Ignore, raising cdRemain to the channel cooldown also blocks further crossings on that
    /// channel for that many seconds.
    /// </summary>
    [Tooltip("Ignore で無視した再発火にもクールダウンを付与する")]
    public bool ignoredRetriggerAppliesCooldown;

    [Header("全体ロック（任意）")]
    public bool lockAllWhileAnyRising;
    /// <summary>
    /// When set, a blocked firing still raises the channel's cooldown, the same way a real firing
    /// would.
    /// </summary>
    public bool lockAppliesCooldown;

    [Header("感度のみ上昇（Awakening を無視）")]
    public bool sensitivityOnly;

    [Header("ログ")]
    public bool verboseLog;

    /// <summary>
    /// Number of valid entries written into _crossedIdx this frame; never more than n, since each
    /// channel can cross at most once per frame.
    /// </summary>
    private int _crossedCount;
    /// <summary>
    /// Rebuilt at the start of every Update, so FireChannel calls made between frames see the value
    /// from the previous Update.
    /// </summary>
    private bool _anyRising;

    // ====== リセット/外部操作/ショートカット群（公開メソッド） ======

    /// <summary>全チャンネルの状態を初期化</summary>
    public void ResetAllStates(bool clearExternalGates = true)
    {
        // riseSens and riseAwak are left alone, so the rates read in Awake survive a reset.
        // latchedMode goes to Off even on a channel configured as Rise, and stays Off until that
        // channel fires again.
        for (int i = 0; i < MaxChannels; i++)
        {
            _st[i].prev = 0f;
            _st[i].curr = 0f;
            _st[i].cdRemain = 0f;
            _st[i].active = false;
            _st[i].remainSens = 0f;
            _st[i].remainAwak = 0f;
            _st[i].latchedMode = LatchMode.Off;
            _st[i].gate = 0f;

            // If the gates are kept, prev is still zeroed, so a gate held at or above threshold
            // counts as a fresh crossing on the next Update, provided the hold condition passes.
            if (clearExternalGates)
            {
                _externalGate[i] = 0f;
            }
        }

        _crossedCount = 0;
        _anyRising = false;
        Logf("[ResetAllStates] all channels cleared");
    }

    // ====== 外部 Gate（UnityEvent から受けるなら Dynamic Float 推奨） ======

    public void SetExternalGate(int index, float value)
    {
        if (!IsValidIndex(index))
        {
            return;
        }

        // Clamped to 0..1 here, so Update can combine it with action values without clamping it
        // again.
        _externalGate[index] = Mathf.Clamp01(value);
    }

    // ★ 配線先が Fungus の UnityEvent<float> になる UI Slider 向けの便利続き
    public void SetExternalGateCH0(float v) => SetExternalGate(0, v);
    /// <summary>
    /// Each wrapper fixes its channel index, so an event can call it without passing one.
    /// </summary>
    public void SetExternalGateCH1(float v) => SetExternalGate(1, v);
    public void SetExternalGateCH2(float v) => SetExternalGate(2, v);
    public void SetExternalGateCH3(float v) => SetExternalGate(3, v);
    public void SetExternalGateCH4(float v) => SetExternalGate(4, v);
    public void SetExternalGateCH5(float v) => SetExternalGate(5, v);
    public void SetExternalGateCH6(float v) => SetExternalGate(6, v);
    public void SetExternalGateCH7(float v) => SetExternalGate(7, v);

    // ====== 外部からショットを発火（無引数ラッパー） ======

    public void FireCH0() => FireChannel(0);
    /// <summary>
    /// These fire through FireChannel, so they skip the threshold, hold and cooldown checks but
    /// still obey the lock.
    /// </summary>
    public void FireCH1() => FireChannel(1);
    public void FireCH2() => FireChannel(2);
    public void FireCH3() => FireChannel(3);
    public void FireCH4() => FireChannel(4);
    public void FireCH5() => FireChannel(5);
    public void FireCH6() => FireChannel(6);
    public void FireCH7() => FireChannel(7);

    // ====== ラッチモード切替（無引数ラッパー） ======

    public void SetLatchRiseCH0() => SetLatchMode(0, LatchMode.Rise);
    /// <summary>
    /// These change only the runtime latch state, not the channel's configured latchMode.
    /// </summary>
    public void SetLatchRiseCH1() => SetLatchMode(1, LatchMode.Rise);
    public void SetLatchRiseCH2() => SetLatchMode(2, LatchMode.Rise);
    public void SetLatchRiseCH3() => SetLatchMode(3, LatchMode.Rise);
    public void SetLatchRiseCH4() => SetLatchMode(4, LatchMode.Rise);
    public void SetLatchRiseCH5() => SetLatchMode(5, LatchMode.Rise);
    public void SetLatchRiseCH6() => SetLatchMode(6, LatchMode.Rise);
    public void SetLatchRiseCH7() => SetLatchMode(7, LatchMode.Rise);

    public void SetLatchDecreaseCH0() => SetLatchMode(0, LatchMode.Decrease);
    public void SetLatchDecreaseCH1() => SetLatchMode(1, LatchMode.Decrease);
    public void SetLatchDecreaseCH2() => SetLatchMode(2, LatchMode.Decrease);
    public void SetLatchDecreaseCH3() => SetLatchMode(3, LatchMode.Decrease);
    public void SetLatchDecreaseCH4() => SetLatchMode(4, LatchMode.Decrease);
    public void SetLatchDecreaseCH5() => SetLatchMode(5, LatchMode.Decrease);
    public void SetLatchDecreaseCH6() => SetLatchMode(6, LatchMode.Decrease);
    public void SetLatchDecreaseCH7() => SetLatchMode(7, LatchMode.Decrease);

    public void SetLatchOffCH0() => SetLatchMode(0, LatchMode.Off);
    public void SetLatchOffCH1() => SetLatchMode(1, LatchMode.Off);
    public void SetLatchOffCH2() => SetLatchMode(2, LatchMode.Off);
    public void SetLatchOffCH3() => SetLatchMode(3, LatchMode.Off);
    public void SetLatchOffCH4() => SetLatchMode(4, LatchMode.Off);
    public void SetLatchOffCH5() => SetLatchMode(5, LatchMode.Off);
    public void SetLatchOffCH6() => SetLatchMode(6, LatchMode.Off);
    public void SetLatchOffCH7() => SetLatchMode(7, LatchMode.Off);

    // ====== Unity ライフサイクル ======

    private void Awake()
    {
        // Zeroes every runtime field; latchedMode becomes Off (0) until InitializeChannelSpeeds
        // copies the configured mode.
        System.Array.Clear(_st, 0, _st.Length);
        // Must run before EnableAllActions, which only walks the cached arrays.
        CacheActions();
        if (autoManageInputActions)
        {
            EnableAllActions();
        }

        // Because the configured latchMode is copied here, a channel set to Rise or Decrease in
        // the inspector starts changing the gauge from the first frame, without waiting to be
        // fired.
        InitializeChannelSpeeds();
    }

    private void OnDestroy()
    {
        if (autoManageInputActions)
        {
            DisableAllActions();
        }
    }

    // ====== 内部初期化/管理 ======

    private void CacheActions()
    {
        // The actions are cached only here, so toggling useInputAction or requireHoldAction at
        // runtime has no effect on which actions get read.
        int n = channels != null ? Mathf.Min(channels.Length, MaxChannels) : 0;
        for (int i = 0; i < MaxChannels; i++)
        {
            // A slot stays null unless the flag is on and the reference is set; Update and
            // IsHoldSatisfied treat null as no input.
            _cachedActions[i] = (i < n && channels[i].useInputAction && channels[i].action != null)
                ? channels[i].action.action : null;
            _cachedHoldActions[i] = (i < n && channels[i].requireHoldAction && channels[i].holdAction != null)
                ? channels[i].holdAction.action : null;
        }
    }

    private void EnableAllActions()
    {
        for (int i = 0; i < MaxChannels; i++)
        {
            InputAction act = _cachedActions[i];
            // Only actions that are not yet enabled get enabled, so actions shared with other
            // components are not toggled again.
            if (act != null && !act.enabled)
            {
                act.Enable();
            }

            InputAction hold = _cachedHoldActions[i];
            if (hold != null && !hold.enabled)
            {
                hold.Enable();
            }
        }
    }

    private void DisableAllActions()
    {
        for (int i = 0; i < MaxChannels; i++)
        {
            InputAction act = _cachedActions[i];
            // Only actions that are currently enabled get disabled.
            if (act != null && act.enabled)
            {
                act.Disable();
            }

            InputAction hold = _cachedHoldActions[i];
            if (hold != null && hold.enabled)
            {
                hold.Disable();
            }
        }
    }

    private void InitializeChannelSpeeds()
    {
        int n = channels != null ? Mathf.Min(channels.Length, MaxChannels) : 0;
        for (int i = 0; i < n; i++)
        {
            // Negative inspector rates are clamped to 0. These rates are read only here, so
            // runtime edits to the per-second fields are not picked up.
            _st[i].riseSens = Mathf.Max(0f, channels[i].risePerSecondSensitivity);
            _st[i].riseAwak = Mathf.Max(0f, channels[i].risePerSecondAwakening);
            _st[i].latchedMode = channels[i].latchMode;
        }
    }

    private void Update()
    {
        if (jalvevelTarget == null)
        {
            return;
        }

        int n = channels != null ? Mathf.Min(channels.Length, MaxChannels) : 0;
        // All per-frame amounts scale with this value, so rates are in units per second whatever
        // the frame rate.
        float dt = Time.deltaTime;
        _anyRising = false;

        // Gate 値の準備
        for (int i = 0; i < n; i++)
        {
            // A disabled channel's gate is forced to 0, and the crossing loop then copies that 0
            // into prev.
            if (!channels[i].enabled)
            {
                _st[i].curr = 0f;
                continue;
            }

            // The gate is the larger of the external value and the action value; for example,
            // external 0.3 and action 0.7 give 0.7.
            float g = 0f;

            if (channels[i].useExternalGate)
            {
                g = Mathf.Max(g, _externalGate[i]);
            }

            InputAction act = _cachedActions[i];
            if (channels[i].useInputAction && act != null)
            {
                g = Mathf.Max(g, Mathf.Clamp01(act.ReadValue<float>()));
            }

            _st[i].curr = g;
        }

        // 閾値跨ぎ検出
        _crossedCount = 0;
        // Every skip path still copies curr into prev. So input that rises during cooldown or
        // without the hold does not fire later: with threshold 0.6, going 0.5 to 0.7 during
        // cooldown leaves prev at 0.7, and the gate must drop below 0.6 and rise again.
        for (int i = 0; i < n; i++)
        {
            if (!channels[i].enabled)
            {
                _st[i].prev = _st[i].curr;
                continue;
            }

            if (_st[i].cdRemain > 0f)
            {
                _st[i].prev = _st[i].curr;
                continue;
            }

            if (!IsHoldSatisfied(i))
            {
                _st[i].prev = _st[i].curr;
                continue;
            }

            // The test is strict below then at-or-above: with threshold 0.6, 0.59 to 0.6 fires,
            // but 0.6 to 0.7 does not.
            if (_st[i].prev < channels[i].threshold && _st[i].curr >= channels[i].threshold)
            {
                _crossedIdx[_crossedCount++] = i;
            }

            _st[i].prev = _st[i].curr;
        }

        // ===== 上昇フラグの算出（発火処理の前） =====
        for (int i = 0; i < n; i++)
        {
            // This is computed before any firing, so channels started in this same frame do not
            // lock the others out.
            if (!channels[i].enabled)
            {
                continue;
            }

            // ラッチ中（Rise/Decrease）または通常タスク active が進行中なら _anyRising を true
            if (_st[i].latchedMode == LatchMode.Rise ||
                _st[i].latchedMode == LatchMode.Decrease ||
                _st[i].active)
            {
                _anyRising = true;
                break;
            }
        }

        // 発火処理
        for (int k = 0; k < _crossedCount; k++)
        {
            // Crossings are handled in ascending channel order. _anyRising is not updated inside
            // this loop, so several channels crossing in one frame all pass the lock if none was
            // rising beforehand.
            int ch = _crossedIdx[k];

            // ===== ロックON：他の上昇中は新規開始をブロック =====
            if (lockAllWhileAnyRising && _anyRising)
            {
                if (lockAppliesCooldown)
                {
                    _st[ch].cdRemain = Mathf.Max(_st[ch].cdRemain, channels[ch].cooldown);
                }

                Logf("[CH", ch, "] LOCKED");
                continue;
            }

            // Checks the runtime state, so a latch set through SetLatchMode counts as rising even
            // on a channel configured as Off.
            bool alreadyRising = (_st[ch].latchedMode == LatchMode.Rise ||
                                   _st[ch].latchedMode == LatchMode.Decrease ||
                                   _st[ch].active);

            if (alreadyRising)
            {
                // 同一ch 再発火の挙動
                switch (sameChannelRetrigger)
                {
                    case RetriggerBehavior.Ignore:
                        if (ignoredRetriggerAppliesCooldown)
                        {
                            _st[ch].cdRemain = Mathf.Max(_st[ch].cdRemain, channels[ch].cooldown);
                        }

                        Logf("[CH", ch, "] retrigger ignored");
                        break;

                    // StartFromScratch drops whatever the running task had left and restarts from
                    // the configured amounts.
                    case RetriggerBehavior.Replace:
                        StartFromScratch(ch);
                        Logf("[CH", ch, "] retrigger replaced");
                        break;

                    // Adds only on channels whose configured latchMode is Off; on latch-configured
                    // channels this case changes nothing, not even the cooldown.
                    case RetriggerBehavior.Accumulate:
                        AccumulateOnce(ch);
                        Logf("[CH", ch, "] retrigger accumulated");
                        break;
                }
            }
            else
            {
                StartFromScratch(ch);
                Logf("[CH", ch, "] fired");
            }
        }

        // ラッチ進行 & 通常タスク消化
        for (int i = 0; i < n; i++)
        {
            if (!channels[i].enabled)
            {
                continue;
            }

            // The cooldown ticks in the same frame it was set. For example, 0.25 with dt 0.016
            // leaves 0.234.
            if (_st[i].cdRemain > 0f)
            {
                _st[i].cdRemain = Mathf.Max(0f, _st[i].cdRemain - dt);
            }

            // ラッチ中はゲート値に依存せず持続増加 ===== 上昇フラグは直上で設定済み
            switch (_st[i].latchedMode)
            {
                // The latch does not depend on the gate. At 30 per second and dt 0.02 it adds 0.6
                // sensitivity each frame until the latch is set to Off.
                case LatchMode.Rise:
                    ApplyDelta(i,
                        _st[i].riseSens * dt,
                        sensitivityOnly ? 0f : (_st[i].riseAwak * dt));
                    // ここでの設定は保険。主要判定は直前の算出で足りるが、念のため残しておく
                    _anyRising = true;
                    break;

                // Same as Rise, with both deltas negated.
                case LatchMode.Decrease:
                    ApplyDelta(i,
                        -_st[i].riseSens * dt,
                        sensitivityOnly ? 0f : (-_st[i].riseAwak * dt));
                    // ここでの設定は保険。主要判定は直前の算出で足りるが、念のため残しておく
                    _anyRising = true;
                    break;

                case LatchMode.Off:
                default:
                    break;
            }

            // A channel can be both latched and active, for example one configured as Off that is
            // latched through SetLatchMode and then fired; both changes are then applied in the
            // same frame.
            if (_st[i].active)
            {
                // 非ラッチ（通常）タスク
                float dSens = Mathf.Min(_st[i].remainSens, _st[i].riseSens * dt);
                // Min keeps the total applied equal to the requested amount. For example, 15
                // sensitivity at 30 per second finishes in 0.5 s, and the last frame applies only
                // what remains.
                float dAwak = sensitivityOnly
                    ? 0f
                    : Mathf.Min(_st[i].remainAwak, _st[i].riseAwak * dt);

                _st[i].remainSens -= dSens;
                _st[i].remainAwak = sensitivityOnly ? 0f : _st[i].remainAwak - dAwak;

                ApplyDelta(i, dSens, dAwak);

                // Ends the task only when both remaining amounts reach about zero. With
                // sensitivityOnly set, remainAwak is dropped without being applied, so only
                // remainSens decides when the task ends.
                if (Mathf.Approximately(_st[i].remainSens, 0f) &&
                    Mathf.Approximately(_st[i].remainAwak, 0f))
                {
                    // The remainders are snapped to exactly zero, so a later Accumulate starts
                    // from a clean total.
                    _st[i].active = false;
                    _st[i].remainSens = 0f;
                    _st[i].remainAwak = 0f;
                    Logf("[CH", i, "] finished non-latch");
                }
            }
        }
    }

    // ====== 条件ヘルパ ======

    private bool IsHoldSatisfied(int index)
    {
        // An out-of-range index counts as satisfied.
        if (!IsValidIndex(index))
        {
            return true;
        }

        Channel c = channels[index];
        if (!c.requireHoldAction)
        {
            return true;
        }

        InputAction hold = _cachedHoldActions[index];
        if (hold == null)
        {
            return false;
        }

        // A disabled hold action blocks firing only when this component is not managing the
        // actions itself.
        if (!hold.enabled && !autoManageInputActions)
        {
            return false;
        }

        float v = Mathf.Clamp01(hold.ReadValue<float>());
        // A holdThreshold of 0 or less falls back to 0.5, so the default struct value still needs
        // a half press.
        float th = c.holdThreshold > 0f ? c.holdThreshold : 0.5f;

        return v >= th;
    }

    // ====== 発火/設定メソッド ======

    /// <summary>外部から指定チャンネルの発火を要求</summary>
    public void FireChannel(int index)
    {
        // Unlike the crossing path, this does not look at cooldown, threshold, hold or the
        // retrigger setting; it always restarts the channel.
        if (!IsValidIndex(index))
        {
            return;
        }

        if (!channels[index].enabled)
        {
            return;
        }

        // _anyRising here is the value from the last Update.
        if (lockAllWhileAnyRising && _anyRising)
        {
            if (lockAppliesCooldown)
            {
                _st[index].cdRemain = Mathf.Max(_st[index].cdRemain, channels[index].cooldown);
            }

            Logf("[CH", index, "] external fire locked");
            return;
        }

        StartFromScratch(index);
        Logf("[CH", index, "] external fire");
    }

    /// <summary>ラッチモードを変更（Off/Rise/Decrease）</summary>
    public void SetLatchMode(int index, LatchMode mode)
    {
        if (!IsValidIndex(index))
        {
            return;
        }

        // Only the runtime state changes. A latch-configured channel goes back to its configured
        // mode the next time StartFromScratch runs; setting Off stops the latch from the next
        // Update.
        _st[index].latchedMode = mode;
        Logf("[CH", index, "] latch -> ", mode.ToString());
    }

    private void StartFromScratch(int i)
    {
        // Max means a firing can lengthen the remaining cooldown but never shorten it.
        _st[i].cdRemain = Mathf.Max(_st[i].cdRemain, channels[i].cooldown);
        _st[i].active = false;
        _st[i].remainSens = 0f;
        _st[i].remainAwak = 0f;

        // The switch uses the configured mode. An Off-configured channel keeps any runtime latch
        // set through SetLatchMode and also gets a task.
        switch (channels[i].latchMode)
        {
            case LatchMode.Off:
                // 通常タスク（加算）
                _st[i].active = true;
                _st[i].remainSens = Mathf.Max(0f, channels[i].addSensitivity);
                _st[i].remainAwak = Mathf.Max(0f, channels[i].addAwakening);
                break;

            case LatchMode.Rise: // 持続増加
                _st[i].latchedMode = LatchMode.Rise;
                break;

            case LatchMode.Decrease: // 持続減少
                _st[i].latchedMode = LatchMode.Decrease;
                break;
        }
    }

    private void AccumulateOnce(int i)
    {
        // Adds to what is left instead of replacing it; for example, 5 sensitivity left plus
        // addSensitivity 15 gives 20.
        if (channels[i].latchMode == LatchMode.Off)
        {
            _st[i].active = true;
            _st[i].remainSens += Mathf.Max(0f, channels[i].addSensitivity);
            _st[i].remainAwak += Mathf.Max(0f, channels[i].addAwakening);
            _st[i].cdRemain = Mathf.Max(_st[i].cdRemain, channels[i].cooldown);
        }
        // ラッチ（Rise/Decrease）中は加算不要（持続系が担当）
    }

    /// <summary>Jalvevelへ Sensitivity / Awakening の増減を反映</summary>
    private void ApplyDelta(int i, float dSens, float dAwak)
    {
        if (jalvevelTarget == null)
        {
            return;
        }

        // Zero deltas are skipped, so the gauge is not called for idle components, for example
        // awakening when sensitivityOnly is set.
        if (Mathf.Abs(dSens) > 0f)
        {
            jalvevelTarget.AddSensitivity(dSens);
        }

        if (Mathf.Abs(dAwak) > 0f)
        {
            jalvevelTarget.AddAwakening(dAwak);
        }
    }

    private static bool IsValidIndex(int i)
    {
        // The unsigned cast turns negative indices into large values, so one comparison rejects
        // both negatives and indices of 8 or more.
        return (uint)i < (uint)MaxChannels;
    }

    // ====== ログ ======

    private void Logf(params object[] parts)
    {
        if (!verboseLog)
        {
            return;
        }

        // The shared builder is cleared and reused. Parts are joined with no separators, so
        // callers pass their own spacing.
        _sb.Length = 0;
        for (int i = 0; i < parts.Length; i++)
        {
            _sb.Append(parts[i]);
        }

        Debug.Log(_sb.ToString(), this);
    }

    // ====== シリアライズ定義 ======

    [Header("チャンネル（固定8ch）")]
    public Channel[] channels = new Channel[]
    {
        new Channel { useInputAction = true, useExternalGate = false, threshold = 0.6f, addSensitivity = 15f, addAwakening = 10f, risePerSecondSensitivity = 30f, risePerSecondAwakening = 20f, cooldown = 0.25f, latchMode = LatchMode.Off, enabled = true, requireHoldAction = true,  holdAction = null, holdThreshold = 0.5f },
        new Channel { useInputAction = true, useExternalGate = false, threshold = 0.6f, addSensitivity = 15f, addAwakening = 10f, risePerSecondSensitivity = 30f, risePerSecondAwakening = 20f, cooldown = 0.25f, latchMode = LatchMode.Off, enabled = true, requireHoldAction = true,  holdAction = null, holdThreshold = 0.5f },
        new Channel { useInputAction = true, useExternalGate = false, threshold = 0.6f, addSensitivity = 15f, addAwakening = 10f, risePerSecondSensitivity = 30f, risePerSecondAwakening = 20f, cooldown = 0.25f, latchMode = LatchMode.Off, enabled = true, requireHoldAction = false, holdAction = null, holdThreshold = 0.5f },
        new Channel { useInputAction = true, useExternalGate = false, threshold = 0.6f, addSensitivity = 15f, addAwakening = 10f, risePerSecondSensitivity = 30f, risePerSecondAwakening = 20f, cooldown = 0.25f, latchMode = LatchMode.Off, enabled = true, requireHoldAction = false, holdAction = null, holdThreshold = 0.5f },
        new Channel { useInputAction = true, useExternalGate = false, threshold = 0.6f, addSensitivity = 15f, addAwakening = 10f, risePerSecondSensitivity = 30f, risePerSecondAwakening = 20f, cooldown = 0.25f, latchMode = LatchMode.Off, enabled = true, requireHoldAction = false, holdAction = null, holdThreshold = 0.5f },
        new Channel { useInputAction = true, useExternalGate = false, threshold = 0.6f, addSensitivity = 15f, addAwakening = 10f, risePerSecondSensitivity = 30f, risePerSecondAwakening = 20f, cooldown = 0.25f, latchMode = LatchMode.Off, enabled = true, requireHoldAction = false, holdAction = null, holdThreshold = 0.5f },
        new Channel { useInputAction = true, useExternalGate = false, threshold = 0.6f, addSensitivity = 15f, addAwakening = 10f, risePerSecondSensitivity = 30f, risePerSecondAwakening = 20f, cooldown = 0.25f, latchMode = LatchMode.Off, enabled = true, requireHoldAction = false, holdAction = null, holdThreshold = 0.5f },
        new Channel { useInputAction = true, useExternalGate = false, threshold = 0.6f, addSensitivity = 15f, addAwakening = 10f, risePerSecondSensitivity = 30f, risePerSecondAwakening = 20f, cooldown = 0.25f, latchMode = LatchMode.Off, enabled = true, requireHoldAction = false, holdAction = null, holdThreshold = 0.5f },
    };

    /// <summary>
    /// Also changes IsHoldSatisfied: when this is off, a disabled hold action blocks firing.
    /// </summary>
    [Header("InputAction の自動 Enable/Disable")]
    public bool autoManageInputActions = true;

    // ====== ランタイム状態 ======

    private readonly ChannelRuntime[] _st = new ChannelRuntime[MaxChannels];
    /// <summary>
    /// Filled once in Awake, indexed by channel; null means the input is not read.
    /// </summary>
    private readonly InputAction[] _cachedActions = new InputAction[MaxChannels];
    private readonly InputAction[] _cachedHoldActions = new InputAction[MaxChannels];
    /// <summary>
    /// Written by SetExternalGate and read only for channels with useExternalGate set.
    /// </summary>
    private readonly float[] _externalGate = new float[MaxChannels];
    /// <summary>
    /// Scratch list of the channels that crossed this frame; its size matches the per-frame
    /// maximum.
    /// </summary>
    private readonly int[] _crossedIdx = new int[MaxChannels];
    /// <summary>
    /// Reused by Logf only.
    /// </summary>
    private readonly StringBuilder _sb = new StringBuilder(128);

    // ====== 型定義 ======

    [System.Serializable]
    public struct Channel
    {
        /// <summary>
        /// The action is read as a float and clamped to 0..1.
        /// </summary>
        [Header("入力ソース")]
        [Tooltip("Input System の Action 参照（float 0..1）。useInputAction が ON のとき読む")]
        public InputActionReference action;

        [Tooltip("InputAction値を使うか")]
        public bool useInputAction;

        [Tooltip("外部 UnityEvent から与える Gate 値(0..1)を使うか")]
        public bool useExternalGate;

        /// <summary>
        /// Compared against the combined gate value each frame; see the crossing test in Update.
        /// </summary>
        [Header("発火閾値（下→上に跨いだ瞬間に発火）")]
        [Range(0f, 1f)]
        public float threshold;

        /// <summary>
        /// Used only when latchMode is Off, both when a task starts and when Accumulate adds to it;
        /// negative values are clamped to 0.
        /// </summary>
        [Header("発火時の加算量（ラッチ=Off のときに使用）")]
        public float addSensitivity;
        public float addAwakening;

        /// <summary>
        /// Serve both as task metering rates and as latch speeds; they are copied into the runtime
        /// state only in Awake.
        /// </summary>
        [Header("上昇/減少速度（単位/秒）")]
        public float risePerSecondSensitivity;
        public float risePerSecondAwakening;

        /// <summary>
        /// Seconds during which crossings on this channel are ignored; it counts down only while
        /// the channel is enabled.
        /// </summary>
        [Header("クールダウン（秒）")]
        public float cooldown;

        [Header("ラッチモード（チャンネル別）")]
        [Tooltip("Off=ラッチなし / Rise=ON中は増加し続ける / Decrease=ON中は減少し続ける")]
        public LatchMode latchMode;

        /// <summary>
        /// A disabled channel reads as gate 0, cannot fire, and does not count toward _anyRising.
        /// </summary>
        [Header("有効/無効")]
        public bool enabled;

        [Header("追加条件（ホールドでゲート / 任意）")]
        [Tooltip("このチャンネルを発火させるには holdAction の値が holdThreshold 以上である必要があります（例：GripPress）。")]
        public bool requireHoldAction;
        public InputActionReference holdAction;

        /// <summary>
        /// Values of 0 or less fall back to 0.5 in IsHoldSatisfied.
        /// </summary>
        [Range(0f, 1f)]
        public float holdThreshold;
    }

    /// <summary>
    /// Per-channel mutable state. prev and curr hold the last two gate values, cdRemain is the
    /// cooldown left in seconds, and remainSens and remainAwak are what a running task still has to
    /// apply.
    /// </summary>
    private struct ChannelRuntime
    {
        public float prev;
        public float curr;
        public float cdRemain;
        public bool active;
        public float remainSens;
        public float remainAwak;
        /// <summary>
        /// The runtime latch state that Update acts on; it can differ from the configured
        /// latchMode.
        /// </summary>
        public LatchMode latchedMode;
        public float riseSens;
        public float riseAwak;
        public float gate;
    }

    /// <summary>
    /// Stored values start at 0, so a zeroed runtime struct means Off.
    /// </summary>
    public enum LatchMode
    {
        Off = 0,
        Rise = 1,
        Decrease = 2,
    }

    /// <summary>
    /// Chooses what a crossing does on a channel that is already latched or active: Ignore, restart
    /// it, or add another task amount.
    /// </summary>
    public enum RetriggerBehavior
    {
        Ignore = 0,
        Replace = 1,
        Accumulate = 2,
    }
}
