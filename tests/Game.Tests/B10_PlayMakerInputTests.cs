using System;
using System.Collections;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class B10_PlayMakerInputTests
{
    [Fact]
    public void VR_Button_holds_storeBool_while_pressed_and_sends_the_release_event_then_disables_the_action()
    {
        Host.Reset();
        var grip = new InputAction("Grip", InputActionType.Button);
        var act = B10Fsm.A<VR_Button>(a => { a.actionReference = InputActionReference.Create(grip); a.buttonReleasedEvent = new FsmEvent("RELEASED"); a.storeBool = new FsmBool(); });
        var pm = B10Fsm.Make(null, "RELEASED", act);
        Host.Step();
        Assert.True(grip.enabled);
        grip.HostPress();
        Assert.True(act.storeBool.Value);
        Assert.Equal("Run", pm.ActiveStateName);
        grip.HostRelease();
        Assert.False(act.storeBool.Value);
        Assert.Equal("RELEASED", pm.ActiveStateName);
        Assert.False(grip.enabled);
    }

    [Fact]
    public void VR_Trigger_sends_its_ongoing_event_and_leaving_the_state_cancels_the_press()
    {
        Host.Reset();
        var trigger = new InputAction("Trigger");
        var act = B10Fsm.A<VR_Trigger>(a => { a.actionReference = InputActionReference.Create(trigger); a.triggerOngoingEvent = new FsmEvent("SQUEEZE"); a.storeBool = new FsmBool(); });
        var pm = B10Fsm.Make(null, "SQUEEZE", act);
        Host.Step();
        trigger.HostSetValue(0.7f);
        Assert.Equal("SQUEEZE", pm.ActiveStateName);
        Assert.False(act.storeBool.Value);
        Assert.False(trigger.enabled);
    }

    [Fact]
    public void VR_Trigger_Value_stores_each_reading_while_squeezed_and_zero_with_its_end_event()
    {
        Host.Reset();
        var trigger = new InputAction("Trigger");
        var act = B10Fsm.A<VR_Trigger_Value>(a => { a.actionReference = InputActionReference.Create(trigger); a.triggerEndedEvent = new FsmEvent("END"); a.storeBool = new FsmBool(); });
        var pm = B10Fsm.Make(null, "END", act);
        Host.Step();
        trigger.HostSetValue(0.2f);
        Assert.True(act.storeBool.Value);
        Assert.Equal(0.2f, act.storeTriggerValue.Value);
        trigger.HostSetValue(0.6f);
        Assert.Equal(0.6f, act.storeTriggerValue.Value);
        trigger.HostRelease();
        Assert.Equal(0f, act.storeTriggerValue.Value);
        Assert.False(act.storeBool.Value);
        Assert.Equal("END", pm.ActiveStateName);
    }
}

public class B10_PlayMakerUtilsTests
{
    [Fact]
    public void PlayMakerUtils_Extensions_finds_first_and_last_matches_in_ranges_and_names_paths()
    {
        Host.Reset();
        var list = new ArrayList { "a", null, "b", "a", null };
        Assert.Equal(0, PlayMakerUtils_Extensions.IndexOf(list, "a"));
        Assert.Equal(3, PlayMakerUtils_Extensions.IndexOf(list, "a", 1));
        Assert.Equal(1, PlayMakerUtils_Extensions.IndexOf(list, null));
        Assert.Equal(-1, PlayMakerUtils_Extensions.IndexOf(list, "b", 3, 2));
        Assert.Equal(3, PlayMakerUtils_Extensions.LastIndexOf(list, "a"));
        Assert.Equal(1, PlayMakerUtils_Extensions.LastIndexOf(list, null, 3));
        Assert.Equal(-1, PlayMakerUtils_Extensions.LastIndexOf(new ArrayList(), "a", 7));
        Assert.Throws<ArgumentOutOfRangeException>(() => PlayMakerUtils_Extensions.IndexOf(list, "a", 3, 5));

        var enemy = new GameObject("Enemy");
        var hand = new GameObject("Hand");
        hand.transform.SetParent(enemy.transform);
        Assert.Equal("/Enemy/Hand", hand.transform.GetPath());
        var act = B10Fsm.A<MathfInverseLerp01>();
        var pm = B10Fsm.Make(enemy, null, act);
        pm.FsmName = "AI";
        Assert.Equal("/Enemy/AI:Run:MathfInverseLerp01", act.GetActionPath());
    }

    [Fact]
    public void PlayMakerUtilsDotNetExtensions_Contains_checks_a_variable_type_array_and_treats_null_as_empty()
    {
        Host.Reset();
        var types = new[] { VariableType.Float, VariableType.GameObject };
        Assert.True(types.Contains(VariableType.GameObject));
        Assert.False(types.Contains(VariableType.String));
        Assert.False(((VariableType[])null).Contains(VariableType.Float));
    }
}
