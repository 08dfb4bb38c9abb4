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

    [Fact]
    public void InputActionToggleLocker_toggles_target_unless_locked_by_hand_or_area()
    {
        Host.Reset();
        var r = B6.Ref(out var a);
        a.Enable();
        var target = new GameObject("T");
        var area = new GameObject("Area");
        area.transform.position = new Vector3(9, 0, 0);
        var areaCol = area.AddComponent<BoxCollider>();
        var l = Scene.Add<InputActionToggleLocker>(c =>
        {
            c.gameObject.AddComponent<BoxCollider>();
            c.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            c.targetObject = target; c.toggleAction = r; c.initialState = false;
            c.lockAreaTrigger = areaCol; c.lockTargetColliders.Add(areaCol);
        });
        Assert.False(target.activeSelf);
        Assert.True(areaCol.isTrigger);
        a.HostPress(); a.HostRelease();
        Assert.True(target.activeSelf);
        l.Lock();
        a.HostPress(); a.HostRelease();
        Assert.True(target.activeSelf);
        l.Unlock();
        area.transform.position = Vector3.zero;
        Host.Step(); Host.Step();
        Assert.True(l.IsLocked());
        l.SetOff();
        Assert.False(target.activeSelf);
        area.transform.position = new Vector3(9, 0, 0);
        Host.Step(); Host.Step();
        a.HostPress();
        Assert.True(l.IsOn());
    }

    [Fact]
    public void InputActionEventSequenceExecutor_steps_through_events_on_any_action()
    {
        Host.Reset();
        var r1 = B6.Ref(out var a1);
        var r2 = B6.Ref(out var a2);
        var log = new List<int>();
        var evs = new UnityEvent[3];
        for (int i = 0; i < 3; i++) { int k = i; evs[i] = new UnityEvent(); evs[i].AddListener(() => log.Add(k)); }
        var x = Scene.Add<InputActionEventSequenceExecutor>(c => { Scene.Set(c, "inputActions", new[] { r1, null, r2 }); Scene.Set(c, "eventSequences", evs); });
        a1.HostPress(); a1.HostRelease();
        a2.HostPress(); a2.HostRelease();
        x.JumpToAndExecute(7);
        a2.HostPress(); a2.HostRelease();
        x.ResetSequence();
        x.ExecuteCurrentSequence();
        Assert.Equal(new[] { 0, 1, 2, 0, 0 }, log);
        x.enabled = false;
        a1.HostPress();
        Assert.Equal(5, log.Count);
    }

    [Fact]
    public void InputActionUnityEventTriggerDelayedMulti_delays_cools_down_and_blocks()
    {
        Host.Reset();
        var r = B6.Ref(out var a);
        var rb = B6.Ref(out var block);
        var log = new List<string>();
        var items = new InputActionUnityEventTriggerDelayedMulti.DelayedUnityEventItem[2];
        for (int i = 0; i < 2; i++)
        {
            var n = "e" + i;
            items[i] = new InputActionUnityEventTriggerDelayedMulti.DelayedUnityEventItem { label = n, unityEvent = new UnityEvent(), delaySeconds = i * 0.5f };
            items[i].unityEvent.AddListener(() => log.Add(n));
        }
        var t = Scene.Add<InputActionUnityEventTriggerDelayedMulti>(c => { Scene.Set(c, "actionReferences", new[] { r }); Scene.Set(c, "blockingActionReference", rb); Scene.Set(c, "delayedEvents", items); });
        a.HostPress(); a.HostRelease();
        Assert.Equal(new[] { "e0" }, log);
        a.HostPress(); a.HostRelease();
        Assert.Single(log);
        Host.Run(0.6f);
        Assert.Equal(new[] { "e0", "e1" }, log);
        block.HostPress();
        a.HostPress(); a.HostRelease();
        Assert.Equal(2, log.Count);
        block.HostRelease();
        Host.Set(t, "triggerOnce", true);
        a.HostPress(); a.HostRelease();
        Host.Run(0.2f);
        a.HostPress(); a.HostRelease();
        Assert.Equal(3, log.Count);
        t.EnableInput();
        t.DebugSimulatePerformed();
        Assert.Equal(4, log.Count);
    }

    [Fact]
    public void CameraFovStickZoom_adds_both_sticks_and_clamps()
    {
        Host.Reset();
        var l = B6.Ref(out var left, InputActionType.Value);
        var r = B6.Ref(out var right, InputActionType.Value);
        var z = Scene.Add<CameraFovStickZoom>(c => { Scene.Set(c, "leftStickAction", l); Scene.Set(c, "rightStickAction", r); });
        var cam = z.GetComponent<Camera>();
        left.HostSetValue(new Vector2(0, 1));
        Host.Run(0.5f);
        Assert.InRange(cam.fieldOfView, 39f, 41f);
        right.HostSetValue(new Vector2(0, 1));
        Host.Run(0.5f);
        Assert.Equal(25f, cam.fieldOfView);
        left.HostSetValue(new Vector2(0, -1)); right.HostSetValue(new Vector2(0, -1));
        z.DisableZoom();
        Host.Run(0.5f);
        Assert.Equal(25f, cam.fieldOfView);
        z.SetZoomActive(true);
        Host.Run(2f);
        Assert.Equal(90f, cam.fieldOfView);
        left.HostSetValue(new Vector2(0, 0.004f)); right.HostRelease();
        cam.fieldOfView = 50f;
        Host.Step();
        Assert.Equal(50f, cam.fieldOfView);
    }

    [Fact]
    public void GaugeInputTrigger_fires_on_held_button_past_threshold_with_cooldown()
    {
        Host.Reset();
        var r = B6.Ref(out var a);
        var slider = new GameObject("S").AddComponent<UnityEngine.UI.Slider>();
        var g = Scene.Add<GaugeInputTrigger>(c => { Scene.Set(c, "targetSlider", slider); Scene.Set(c, "actionReference", r); Scene.Set(c, "incrementAmountPerSecond", 100f); });
        int n = 0;
        g.OnActionTriggered.AddListener(() => n++);
        Assert.Equal(100f, slider.maxValue);
        a.HostPress();
        Host.Run(0.4f);
        Assert.Equal(0, n);
        Host.Run(0.35f);
        Assert.InRange(n, 2, 3);
        Assert.Equal(75f, slider.value, 0);
        g.SetPause(true);
        int before = n;
        Host.Run(0.5f);
        Assert.Equal(before, n);
        g.SetGaugeValue(20f);
        Assert.Equal(before, n);
        g.SetGaugeValue(150f);
        Assert.Equal(before + 1, n);
        Assert.Equal(100f, slider.value);
        Assert.False(Scene.Add<GaugeInputTrigger>().enabled);
    }
}
