/*
 * Tests the PlayMaker actions that read Input System actions, plus the PlayMaker utility
 * extensions. UpDown builds a two-state FSM in which each state holds one action bound to the same
 * input action and stored bool. Input is driven by HostPress, HostSetValue and HostRelease, with a
 * Host.Step after each. The tests check that the FSM moves both ways and that the state entered
 * while input is held still sees it end. The utility tests walk index searches over an ArrayList
 * and the paths built for objects and actions.
 */
using System;
using System.Collections;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class PlayMakerInputActionTests
{
    // "Up" holds the pressing action, its event goes to "Down", whose action's event goes back to "Up".
    static PlayMakerFSM UpDown(FsmStateAction up, FsmStateAction down)
    {
        var pm = new GameObject("Owner").AddComponent<PlayMakerFSM>();
        pm.Fsm.AddState("Up", up);
        pm.Fsm.AddState("Down", down);
        pm.Fsm.AddTransition("Up", "PRESS", "Down");
        pm.Fsm.AddTransition("Down", "RELEASE", "Up");
        return pm;
    }

    [Fact]
    public void VR_Button_holds_storeBool_while_pressed_and_the_state_its_press_leads_to_sees_the_release()
    {
        Host.Reset();
        var grip = new InputAction("Grip", InputActionType.Button);
        var isDown = new FsmBool();
        // Both states share the action and storeBool; only the Up action sends an event on press
        // and only the Down action on release.
        var up = FsmBuilder.A<VR_Button>(a => { a.actionReference = InputActionReference.Create(grip); a.buttonPressedEvent = new FsmEvent("PRESS"); a.storeBool = isDown; });
        var down = FsmBuilder.A<VR_Button>(a => { a.actionReference = InputActionReference.Create(grip); a.buttonReleasedEvent = new FsmEvent("RELEASE"); a.storeBool = isDown; });
        var pm = UpDown(up, down);
        Host.Step();
        // Pressing sends PRESS from Up, so the FSM moves to Down with storeBool true.
        grip.HostPress();
        Host.Step();
        Assert.Equal("Down", pm.ActiveStateName);
        Assert.True(isDown.Value);
        // Down's action was entered with the button already held, yet it sees the release, sends
        // RELEASE back to Up and clears storeBool.
        grip.HostRelease();
        Host.Step();
        Assert.Equal("Up", pm.ActiveStateName);
        Assert.False(isDown.Value);
    }

    [Fact]
    public void VR_Trigger_ongoing_event_moves_the_fsm_and_the_next_state_sees_the_end()
    {
        Host.Reset();
        var trigger = new InputAction("Trigger", InputActionType.Button);
        var isDown = new FsmBool();
        var up = FsmBuilder.A<VR_Trigger>(a => { a.actionReference = InputActionReference.Create(trigger); a.triggerOngoingEvent = new FsmEvent("PRESS"); a.storeBool = isDown; });
        var down = FsmBuilder.A<VR_Trigger>(a => { a.actionReference = InputActionReference.Create(trigger); a.triggerEndedEvent = new FsmEvent("RELEASE"); a.storeBool = isDown; });
        var pm = UpDown(up, down);
        Host.Step();
        // A value of 0.7 counts as ongoing and moves the FSM to Down.
        trigger.HostSetValue(0.7f);
        Host.Step();
        Assert.Equal("Down", pm.ActiveStateName);
        Assert.True(isDown.Value);
        trigger.HostRelease();
        Host.Step();
        Assert.Equal("Up", pm.ActiveStateName);
        Assert.False(isDown.Value);
    }

    [Fact]
    public void VR_Trigger_Value_stores_each_reading_after_its_start_event_moves_the_fsm_and_zero_with_its_end_event()
    {
        Host.Reset();
        var trigger = new InputAction("Trigger", InputActionType.Button);
        var isDown = new FsmBool();
        var reading = new FsmFloat();
        var up = FsmBuilder.A<VR_Trigger_Value>(a => { a.actionReference = InputActionReference.Create(trigger); a.triggerStartedEvent = new FsmEvent("PRESS"); a.storeBool = isDown; a.storeTriggerValue = reading; });
        var down = FsmBuilder.A<VR_Trigger_Value>(a => { a.actionReference = InputActionReference.Create(trigger); a.triggerEndedEvent = new FsmEvent("RELEASE"); a.storeBool = isDown; a.storeTriggerValue = reading; });
        var pm = UpDown(up, down);
        Host.Step();
        // A reading of 0.2 starts the trigger.
        trigger.HostSetValue(0.2f);
        Host.Step();
        Assert.Equal("Down", pm.ActiveStateName);
        Assert.True(isDown.Value);
        // In Down each new reading is stored, here 0.6.
        trigger.HostSetValue(0.6f);
        Host.Step();
        Assert.Equal(0.6f, reading.Value);
        // Release stores 0 and sends the end event.
        trigger.HostRelease();
        Host.Step();
        Assert.Equal(0f, reading.Value);
        Assert.False(isDown.Value);
        Assert.Equal("Up", pm.ActiveStateName);
    }
}

public class PlayMakerUtilsTests
{
    [Fact]
    public void PlayMakerUtils_Extensions_finds_first_and_last_matches_in_ranges_and_names_paths()
    {
        Host.Reset();
        var list = new ArrayList { "a", null, "b", "a", null };
        // Over "a", null, "b", "a", null the first "a" is at 0, and a search starting at 1 finds
        // the one at 3.
        Assert.Equal(0, PlayMakerUtils_Extensions.IndexOf(list, "a"));
        Assert.Equal(3, PlayMakerUtils_Extensions.IndexOf(list, "a", 1));
        // null matches a null element.
        Assert.Equal(1, PlayMakerUtils_Extensions.IndexOf(list, null));
        // A count of 2 starting at 3 covers indexes 3 and 4, neither of which holds "b".
        Assert.Equal(-1, PlayMakerUtils_Extensions.IndexOf(list, "b", 3, 2));
        Assert.Equal(3, PlayMakerUtils_Extensions.LastIndexOf(list, "a"));
        // Searching back from 3 passes indexes 3 and 2 before the null at 1, so the null at 4 is
        // never reached.
        Assert.Equal(1, PlayMakerUtils_Extensions.LastIndexOf(list, null, 3));
        // An empty list gives -1 even for a start index past its end.
        Assert.Equal(-1, PlayMakerUtils_Extensions.LastIndexOf(new ArrayList(), "a", 7));
        // Start 3 plus count 5 runs past the list's 5 elements.
        Assert.Throws<ArgumentOutOfRangeException>(() => PlayMakerUtils_Extensions.IndexOf(list, "a", 3, 5));

        var enemy = new GameObject("Enemy");
        var hand = new GameObject("Hand");
        hand.transform.SetParent(enemy.transform);
        // The path starts with a slash and joins object names down from the root.
        Assert.Equal("/Enemy/Hand", hand.transform.GetPath());
        var act = FsmBuilder.A<MathfInverseLerp01>();
        var pm = FsmBuilder.Make(enemy, null, act);
        pm.FsmName = "AI";
        // After the owner's path come the FSM name, the state and the action type.
        Assert.Equal("/Enemy/AI:Run:MathfInverseLerp01", act.GetActionPath());
    }

    [Fact]
    public void PlayMakerUtilsDotNetExtensions_Contains_checks_a_variable_type_array_and_treats_null_as_empty()
    {
        Host.Reset();
        var types = new[] { VariableType.Float, VariableType.GameObject };
        Assert.True(types.Contains(VariableType.GameObject));
        Assert.False(types.Contains(VariableType.String));
        // A null array counts as empty.
        Assert.False(((VariableType[])null).Contains(VariableType.Float));
    }
}
