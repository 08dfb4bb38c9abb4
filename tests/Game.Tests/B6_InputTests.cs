using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;

static class B6
{
    public static InputActionReference Ref(out InputAction a, InputActionType type = InputActionType.Button, string name = "Act")
    {
        a = new InputAction(name, type);
        return InputActionReference.Create(a);
    }
    public static bool Errored() => Host.LogEntries.Exists(e => e.type == LogType.Error);
}

public class B6_InputTests
{
    [Fact]
    public void InputSimulationBridge_drives_the_first_bound_control()
    {
        Host.Reset();
        var r = B6.Ref(out var a, InputActionType.Value);
        var btn = new ButtonControl("/pad/a");
        a.HostBind(btn);
        a.Enable();
        var b = Scene.Add<InputSimulationBridge>(c => { Scene.Set(c, "_targetAction", r); Scene.Set(c, "_simulatedValue", 0.7f); });
        b.SimulateButtonPress();
        Assert.Equal(0.7f, a.ReadValue<float>());
        Assert.True(btn.isPressed);
        b.SimulateButtonRelease();
        Assert.Equal(0f, a.ReadValue<float>());
        var none = Scene.Add<InputSimulationBridge>();
        Assert.False(none.enabled);
        Assert.True(B6.Errored());
    }

    [Fact]
    public void InputSimulatedTrigger_forwards_started_and_performed_with_the_power()
    {
        Host.Reset();
        var r = B6.Ref(out var a, InputActionType.Value);
        a.Enable();
        var got = new List<InputSimulatedTrigger.InputContextData>();
        var t = Scene.Add<InputSimulatedTrigger>(c => { Scene.Set(c, "_targetAction", r); Host.Get<UnityEvent<InputSimulatedTrigger.InputContextData>>(c, "_onTriggered").AddListener(got.Add); });
        a.HostSetValue(0.4f);
        Assert.Equal(2, got.Count);
        Assert.Equal(0.4f, got[1].Power);
        t.InvokeTrigger(new InputSimulatedTrigger.InputContextData { IsCritical = true });
        Assert.True(got[2].IsCritical);
        t.enabled = false;
        a.HostSetValue(0.9f);
        Assert.Equal(3, got.Count);
        Assert.False(Scene.Add<InputSimulatedTrigger>().enabled);
    }

    [Fact]
    public void InputActionToggleEventDispatcher_alternates_A_and_B_and_resets()
    {
        Host.Reset();
        var r = B6.Ref(out var a);
        List<string> log = null;
        var d = Scene.Add<InputActionToggleEventDispatcher>(c => { Scene.Set(c, "_inputActionReference", r); log = B1.Listen(c, "_onToggleA", "_onToggleB"); });
        Assert.True(a.enabled);
        a.HostPress(); a.HostRelease();
        a.HostPress(); a.HostRelease();
        a.HostPress(); a.HostRelease();
        d.ResetState();
        d.ExecuteToggle();
        Assert.Equal(new[] { "_onToggleA", "_onToggleB", "_onToggleA", "_onToggleA" }, log);
        Assert.False(Scene.Add<InputActionToggleEventDispatcher>().enabled);
        Assert.True(B6.Errored());
    }

    [Fact]
    public void InputActionButtonEventTrigger_modes_and_lock()
    {
        Host.Reset();
        var r = B6.Ref(out var a);
        var t = Scene.Add<InputActionButtonEventTrigger>(c => Scene.Set(c, "inputActionRef", r));
        var log = new List<string>();
        t.onPressed.AddListener(() => log.Add("press"));
        t.onToggleOn.AddListener(() => log.Add("on"));
        t.onToggleOff.AddListener(() => log.Add("off"));
        t.onHoldLoop.AddListener(() => log.Add("hold"));
        a.HostPress(); Host.Step(); Host.Step();
        a.HostRelease(); Host.Step();
        Host.Set(t, "triggerMode", "Toggle");
        for (int i = 0; i < 2; i++) { a.HostPress(); Host.Step(); a.HostRelease(); Host.Step(); }
        t.Lock();
        a.HostPress(); Host.Step();
        Assert.Equal(new[] { "press", "on", "off" }, log);
        Host.Set(t, "triggerMode", "HoldLoop");
        t.ToggleLock();
        Host.Step(); Host.Step();
        Assert.Equal(2, log.FindAll(s => s == "hold").Count);
        t.enabled = false;
        Assert.False(a.enabled);
    }

    [Fact]
    public void InputActionFloatEventTrigger_fires_on_crossing_or_while_above()
    {
        Host.Reset();
        var r = B6.Ref(out var a, InputActionType.Value);
        var t = Scene.Add<InputActionFloatEventTrigger>(c => { Scene.Set(c, "inputActionRef", r); Scene.Set(c, "threshold", 0.6f); });
        int n = 0;
        t.onThresholdPassed.AddListener(() => n++);
        a.HostSetValue(0.6f); Host.Step();
        Assert.Equal(0, n);
        a.HostSetValue(0.8f); Host.Step(); Host.Step();
        Assert.Equal(1, n);
        a.HostSetValue(0.2f); Host.Step();
        a.HostSetValue(0.9f); Host.Step();
        Assert.Equal(2, n);
        Host.Set(t, "triggerMode", "Loop");
        Host.Step(); Host.Step(); Host.Step();
        Assert.Equal(5, n);
    }

    [Fact]
    public void InputConditionGate_fires_once_for_any_action_then_stops()
    {
        Host.Reset();
        var r1 = B6.Ref(out var a1);
        var r2 = B6.Ref(out var a2);
        int n = 0;
        var g = Scene.Add<InputConditionGate>(c => Scene.Set(c, "inputActions", new[] { r1, null, r2 }));
        g.onInputMatched.AddListener(() => n++);
        a2.HostPress();
        Assert.Equal(0, n);
        a2.HostRelease();
        g.TriggerByEvent();
        g.StartListening();
        a2.HostPress();
        Assert.Equal(1, n);
        Assert.False(a1.enabled);
        a2.HostRelease();
        a1.Enable(); a1.HostPress();
        Assert.Equal(1, n);
        g.ForceInvokeEvent();
        Assert.Equal(2, n);
    }
}
