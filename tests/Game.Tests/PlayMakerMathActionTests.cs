/*
 * FsmBuilder creates actions and single-state FSMs, and the tests run math and value actions
 * inside them. Each action gets its defaults from Reset before the test sets its fields. Make puts
 * all actions in state "Run", so after a step ActiveStateName shows whether the actions finished
 * ("Done"), kept running ("Run") or sent a listed event. The assertions then read the FsmFloat
 * fields or the shared FsmFloat objects the actions write.
 */
using System;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using PM_Unity;
using StandIn;
using UnityEngine;
using Xunit;

// Builds actions and FSMs as the PlayMaker editor would.
static class FsmBuilder
{
    public static T A<T>(Action<T> set = null) where T : FsmStateAction, new()
    {
        // Reset runs first so the action's defaults are in place and the setter's values override
        // them.
        var a = new T();
        a.Reset();
        set?.Invoke(a);
        return a;
    }

    // State "Run" holds the actions; FINISHED goes to "Done", each listed event to a state of its name.
    public static PlayMakerFSM Make(GameObject go, string events, params FsmStateAction[] actions)
    {
        // A null owner gets a fresh object.
        go ??= new GameObject("Owner");
        var pm = go.AddComponent<PlayMakerFSM>();
        pm.Fsm.AddState("Run", actions);
        pm.Fsm.AddState("Done");
        pm.Fsm.AddTransition("Run", "FINISHED", "Done");
        // Events are comma-separated, with empty entries dropped and null treated as none.
        foreach (var e in (events ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            pm.Fsm.AddState(e);
            pm.Fsm.AddTransition("Run", e, e);
        }
        return pm;
    }
}

public class PlayMakerMathActionTests
{
    [Fact]
    public void CalculateYPositionChange_stores_the_height_difference_and_its_clamped_ratio_every_frame()
    {
        Host.Reset();
        var a = new GameObject("A"); a.transform.position = new Vector3(0, 1, 0);
        var b = new GameObject("B"); b.transform.position = new Vector3(3, 2.5f, 0);
        // Plain floats assign to the FsmFloat fields by implicit conversion.
        var act = FsmBuilder.A<CalculateYPositionChange>(x => { x.objectA = a; x.objectB = b; x.maxYPosV = 2f; x.Y_POS_V = 0f; x.Y_POS_percent = 0f; });
        var pm = FsmBuilder.Make(null, null, act);
        Host.Step();
        // B sits 2.5 − 1 = 1.5 above A, and 1.5 / maxYPosV 2 = 0.75.
        Assert.Equal(1.5f, act.Y_POS_V.Value, 4);
        Assert.Equal(0.75f, act.Y_POS_percent.Value, 4);
        b.transform.position = new Vector3(0, 9f, 0);
        Host.Step();
        // A difference of 8 gives 4, clamped to 1; the action keeps running, so the state stays
        // Run.
        Assert.Equal(1f, act.Y_POS_percent.Value);
        Assert.Equal("Run", pm.ActiveStateName);
    }

    [Fact]
    public void DecayWhenUnchanged_lowers_an_idle_value_to_its_minimum_and_waits_again_after_an_outside_change()
    {
        Host.Reset();
        var v = new FsmFloat { Value = 1f };
        FsmBuilder.Make(null, null, FsmBuilder.A<DecayWhenUnchanged>(x => { x.targetVariable = v; x.idleDuration = 0.5f; x.minimumValue = 0.2f; }));
        // Within the 0.5 s idle time the value is untouched.
        Host.Run(0.4f);
        Assert.Equal(1f, v.Value);
        Host.Run(0.4f);
        // Past that the value falls, and by 1.8 s it has settled at the 0.2 minimum.
        Assert.InRange(v.Value, 0.2f, 0.95f);
        Host.Run(1f);
        Assert.Equal(0.2f, v.Value, 3);
        // An outside change restarts the wait: no decay for 0.4 s, then it falls again.
        v.Value = 3f;
        Host.Run(0.4f);
        Assert.Equal(3f, v.Value);
        Host.Run(0.5f);
        Assert.True(v.Value < 3f);
    }

    [Fact]
    public void FloatDampenFromDelta_writes_the_result_to_storeResult_or_else_over_the_current_value()
    {
        Host.Reset();
        FsmFloat prev = 10f, cur = 14f, store = 0f, cur2 = 14f;
        // Both actions read previous 10 and current 14. The first writes 16 to storeResult and
        // leaves its current value alone; the second, with no storeResult, writes 16 over its
        // current value.
        var toStore = FsmBuilder.A<FloatDampenFromDelta>(x => { x.previousValue = prev; x.currentValue = cur; x.storeResult = store; });
        var inPlace = FsmBuilder.A<FloatDampenFromDelta>(x => { x.previousValue = prev; x.currentValue = cur2; });
        var pm = FsmBuilder.Make(null, null, toStore, inPlace);
        Host.Step();
        Assert.Equal(16f, store.Value);
        Assert.Equal(14f, cur.Value);
        Assert.Equal(16f, cur2.Value);
        Assert.Equal("Done", pm.ActiveStateName);
    }

    [Fact]
    public void Mathf_Lerp_ValueOutput_follows_its_ratio_every_frame_and_clamps_it()
    {
        Host.Reset();
        var act = FsmBuilder.A<Mathf_Lerp_ValueOutput>(x => { x.minValue = 2f; x.maxValue = 6f; x.ratio = 0.25f; x.outputValue = 0f; x.everyFrame = true; });
        var once = FsmBuilder.A<Mathf_Lerp_ValueOutput>(x => { x.minValue = 0f; x.maxValue = 10f; x.ratio = 0.5f; x.outputValue = 0f; });
        var pm = FsmBuilder.Make(null, null, act);
        var pm2 = FsmBuilder.Make(null, null, once);
        Host.Step();
        // 2 to 6 at a ratio of 0.25 gives 2 + 4 × 0.25 = 3.
        Assert.Equal(3f, act.outputValue.Value);
        // A ratio of 1.5 clamps to 1, giving the maximum 6; with everyFrame the state stays Run.
        act.ratio.Value = 1.5f;
        Host.Step();
        Assert.Equal(6f, act.outputValue.Value);
        Assert.Equal("Run", pm.ActiveStateName);
        // Without everyFrame, 0 to 10 at 0.5 gives 5 once and the state finishes.
        Assert.Equal(5f, once.outputValue.Value);
        Assert.Equal("Done", pm2.ActiveStateName);
    }

    [Fact]
    public void MathfInverseLerp01_outputs_where_the_value_lies_between_min_and_max_each_update()
    {
        Host.Reset();
        var act = FsmBuilder.A<MathfInverseLerp01>(x => { x.minValue = 2f; x.maxValue = 6f; x.value = 3f; x.output = 0f; });
        FsmBuilder.Make(null, null, act);
        Host.Step();
        // (3 − 2) / (6 − 2) = 0.25; a value of 9 lies above max and clamps to 1, picked up on the
        // next update.
        Assert.Equal(0.25f, act.output.Value);
        act.value.Value = 9f;
        Host.Step();
        Assert.Equal(1f, act.output.Value);
    }

    [Fact]
    public void OneDecimalPlaceTruncator_floors_to_one_decimal_once_or_every_frame()
    {
        Host.Reset();
        var once = FsmBuilder.A<OneDecimalPlaceTruncator>(x => { x.floatVariable = 1.27f; x.result = 0f; });
        var each = FsmBuilder.A<OneDecimalPlaceTruncator>(x => { x.floatVariable = 1.27f; x.result = 0f; x.everyFrame = true; });
        var pm = FsmBuilder.Make(null, null, once);
        FsmBuilder.Make(null, null, each);
        Host.Step();
        // 1.27 floors to 1.2, and run once the state finishes.
        Assert.Equal(1.2f, once.result.Value);
        Assert.Equal("Done", pm.ActiveStateName);
        each.floatVariable.Value = -1.23f;
        Host.Step();
        // Flooring goes down rather than toward zero, so −1.23 becomes −1.3.
        Assert.Equal(-1.3f, each.result.Value);
    }

    [Fact]
    public void PMA_SmoothFsmFloatToValue_moves_a_global_at_its_speed_then_snaps_and_sends_its_event()
    {
        Host.Reset();
        var gauge = FsmVariables.GlobalVariables.AddVariable(new FsmFloat("Gauge"));
        // With isGlobal on, the name "Gauge" selects the global. Despite the negative speed the
        // value rises toward 1, a target the test does not set.
        var act = FsmBuilder.A<PMA_SmoothFsmFloatToValue>(x => { x.variable = new FsmFloat("Gauge"); x.isGlobal = true; x.speedPerSecond = -2f; x.finishEvent = new FsmEvent("ARRIVED"); });
        var pm = FsmBuilder.Make(null, "ARRIVED", act);
        Host.Run(0.25f);
        // At 2 per second, 0.25 s moves the value about 0.5.
        Assert.InRange(gauge.Value, 0.4f, 0.6f);
        Assert.Equal("Run", pm.ActiveStateName);
        Host.Run(0.5f);
        // By 0.75 s it has snapped to 1 and sent ARRIVED.
        Assert.Equal(1f, gauge.Value);
        Assert.Equal("ARRIVED", pm.ActiveStateName);
    }

    [Fact]
    public void WaveValue_starts_at_its_start_value_then_follows_a_sine_between_min_and_max()
    {
        Host.Reset();
        var act = FsmBuilder.A<WaveValue>(x => { x.minValue = 0f; x.maxValue = 10f; x.waveSpeed = 2f; x.startValue = 5f; x.outputValue = 0f; });
        FsmBuilder.Make(null, null, act);
        Host.Step();
        // The 0.2 tolerance allows for the first step's movement away from 5.
        Assert.Equal(5f, act.outputValue.Value, 0.2f);
        float lo = 10f, hi = 0f;
        for (int i = 0; i < 200; i++) { Host.Step(); lo = Mathf.Min(lo, act.outputValue.Value); hi = Mathf.Max(hi, act.outputValue.Value); }
        // Over 200 steps the output comes near both ends, 0 and 10, without leaving them.
        Assert.InRange(lo, 0f, 0.1f);
        Assert.InRange(hi, 9.9f, 10f);
    }
}
