/*
 * Exercises the Input System trigger, relay and toggle components against standalone InputActions.
 * InputRefs wraps each new action in an InputActionReference, which the components receive through
 * Scene.Set or public fields. Tests then press, release or set values on the action with the Host
 * helpers, step simulated time, and check event logs, counts, FOV, slider and blend-shape values.
 * Several tests also check that a component enables its action itself, disables the action when
 * the component is disabled, or disables itself when no reference is given.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;

static class InputRefs
{
    /// <summary>
    /// Button by default; tests that need floats or vectors pass Value.
    /// </summary>
    public static InputActionReference Ref(out InputAction a, InputActionType type = InputActionType.Button, string name = "Act")
    {
        a = new InputAction(name, type);
        return InputActionReference.Create(a);
    }
    /// <summary>
    /// True when the host log holds any Error entry.
    /// </summary>
    public static bool Errored() => Host.LogEntries.Exists(e => e.type == LogType.Error);
}

public class InputActionTests
{
    [Fact]
    public void InputSimulationBridge_drives_the_first_bound_control()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a, InputActionType.Value);
        var btn = new ButtonControl("/pad/a");
        // Binds a control, so the bridge has a first bound control to drive.
        a.HostBind(btn);
        a.Enable();
        var b = Scene.Add<InputSimulationBridge>(c => { Scene.Set(c, "_targetAction", r); Scene.Set(c, "_simulatedValue", 0.7f); });
        // Press writes the configured 0.7 to the control, and release writes 0.
        b.SimulateButtonPress();
        Assert.Equal(0.7f, a.ReadValue<float>());
        Assert.True(btn.isPressed);
        b.SimulateButtonRelease();
        Assert.Equal(0f, a.ReadValue<float>());
        // With no target action the bridge disables itself and logs an error.
        var none = Scene.Add<InputSimulationBridge>();
        Assert.False(none.enabled);
        Assert.True(InputRefs.Errored());
    }

    [Fact]
    public void InputSimulatedTrigger_forwards_performed_with_the_power()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a, InputActionType.Value);
        a.Enable();
        var got = new List<InputSimulatedTrigger.InputContextData>();
        var t = Scene.Add<InputSimulatedTrigger>(c => { Scene.Set(c, "_targetAction", r); Host.Get<UnityEvent<InputSimulatedTrigger.InputContextData>>(c, "_onTriggered").AddListener(got.Add); });
        // Setting 0.4 performs the action once, and the forwarded data carries that value as
        // Power.
        a.HostSetValue(0.4f);
        Assert.Single(got);
        Assert.Equal(0.4f, got[0].Power);
        // InvokeTrigger passes the caller's data straight to the event.
        t.InvokeTrigger(new InputSimulatedTrigger.InputContextData { IsCritical = true });
        Assert.True(got[1].IsCritical);
        // Once disabled, the trigger no longer forwards performed input.
        t.enabled = false;
        a.HostSetValue(0.9f);
        Assert.Equal(2, got.Count);
        Assert.False(Scene.Add<InputSimulatedTrigger>().enabled);
    }

    [Fact]
    public void InputActionToggleEventDispatcher_alternates_A_and_B_and_resets()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a);
        List<string> log = null;
        var d = Scene.Add<InputActionToggleEventDispatcher>(c => { Scene.Set(c, "_inputActionReference", r); log = EventFields.Listen(c, "_onToggleA", "_onToggleB"); });
        // The dispatcher enables the action itself; the test never calls Enable.
        Assert.True(a.enabled);
        a.HostPress(); a.HostRelease();
        a.HostPress(); a.HostRelease();
        a.HostPress(); a.HostRelease();
        // Three presses give A, B, A; ResetState returns to A, so ExecuteToggle fires A again.
        d.ResetState();
        d.ExecuteToggle();
        Assert.Equal(new[] { "_onToggleA", "_onToggleB", "_onToggleA", "_onToggleA" }, log);
        Assert.False(Scene.Add<InputActionToggleEventDispatcher>().enabled);
        Assert.True(InputRefs.Errored());
    }

    [Fact]
    public void InputActionButtonEventTrigger_modes_and_lock()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a);
        var t = Scene.Add<InputActionButtonEventTrigger>(c => Scene.Set(c, "inputActionRef", r));
        var log = new List<string>();
        t.onPressed.AddListener(() => log.Add("press"));
        t.onToggleOn.AddListener(() => log.Add("on"));
        t.onToggleOff.AddListener(() => log.Add("off"));
        t.onHoldLoop.AddListener(() => log.Add("hold"));
        // In press mode, one press held over two frames fires press only once.
        a.HostPress(); Host.Step(); Host.Step();
        a.HostRelease(); Host.Step();
        // The trigger mode is set by name.
        Host.Set(t, "triggerMode", "Toggle");
        // Two press cycles in Toggle mode give on and then off.
        for (int i = 0; i < 2; i++) { a.HostPress(); Host.Step(); a.HostRelease(); Host.Step(); }
        // While locked, the next press logs nothing, and the action stays held afterwards.
        t.Lock();
        a.HostPress(); Host.Step();
        Assert.Equal(new[] { "press", "on", "off" }, log);
        Host.Set(t, "triggerMode", "HoldLoop");
        // Unlocking in HoldLoop mode with the button still held fires hold once per frame, so two
        // steps give two entries.
        t.ToggleLock();
        Host.Step(); Host.Step();
        Assert.Equal(2, log.FindAll(s => s == "hold").Count);
        // Disabling the trigger also disables its action.
        t.enabled = false;
        Assert.False(a.enabled);
    }

    [Fact]
    public void InputActionFloatEventTrigger_fires_on_crossing_or_while_above()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a, InputActionType.Value);
        var t = Scene.Add<InputActionFloatEventTrigger>(c => { Scene.Set(c, "inputActionRef", r); Scene.Set(c, "threshold", 0.6f); });
        int n = 0;
        t.onThresholdPassed.AddListener(() => n++);
        // A value exactly at the threshold does not fire; crossing above it fires once, even
        // across two frames.
        a.HostSetValue(0.6f); Host.Step();
        Assert.Equal(0, n);
        a.HostSetValue(0.8f); Host.Step(); Host.Step();
        Assert.Equal(1, n);
        // Dropping below the threshold re-arms the trigger, so 0.9 fires a second time.
        a.HostSetValue(0.2f); Host.Step();
        a.HostSetValue(0.9f); Host.Step();
        Assert.Equal(2, n);
        // Loop mode fires every frame while the value is above the threshold, so three steps take
        // the count from 2 to 5.
        Host.Set(t, "triggerMode", "Loop");
        Host.Step(); Host.Step(); Host.Step();
        Assert.Equal(5, n);
    }

    [Fact]
    public void InputConditionGate_fires_once_for_any_action_then_stops()
    {
        Host.Reset();
        var r1 = InputRefs.Ref(out var a1);
        var r2 = InputRefs.Ref(out var a2);
        int n = 0;
        // The null entry is skipped.
        var g = Scene.Add<InputConditionGate>(c => Scene.Set(c, "inputActions", new[] { r1, null, r2 }));
        g.onInputMatched.AddListener(() => n++);
        // Before listening starts, presses do nothing, and TriggerByEvent leaves the count at 0.
        a2.HostPress();
        Assert.Equal(0, n);
        a2.HostRelease();
        g.TriggerByEvent();
        g.StartListening();
        a2.HostPress();
        Assert.Equal(1, n);
        // After the first match the gate stops: a1 is left disabled and, once re-enabled and
        // pressed, adds nothing.
        Assert.False(a1.enabled);
        a2.HostRelease();
        a1.Enable(); a1.HostPress();
        Assert.Equal(1, n);
        // ForceInvokeEvent fires whether or not the gate is listening.
        g.ForceInvokeEvent();
        Assert.Equal(2, n);
    }

    [Fact]
    public void InputActionToggleLocker_toggles_target_unless_locked_by_hand_or_a_listed_collider_in_the_area()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a);
        a.Enable();
        var target = new GameObject("T");
        var hand = new GameObject("Hand");
        hand.transform.position = new Vector3(9, 0, 0);
        var handCol = hand.AddComponent<BoxCollider>();
        var l = Scene.Add<InputActionToggleLocker>(c =>
        {
            // The lock area is a collider on the locker; the kinematic Rigidbody lets Unity report
            // trigger contacts with the hand's collider.
            c.lockAreaTrigger = c.gameObject.AddComponent<BoxCollider>();
            c.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            c.targetObject = target; c.toggleAction = r; c.initialState = false;
            c.lockTargetColliders.Add(handCol);
        });
        // initialState false is applied at setup, and the area collider is turned into a trigger.
        Assert.False(target.activeSelf);
        Assert.True(l.lockAreaTrigger.isTrigger);
        a.HostPress(); a.HostRelease();
        Assert.True(target.activeSelf);
        // A manual lock blocks toggling.
        l.Lock();
        a.HostPress(); a.HostRelease();
        Assert.True(target.activeSelf);
        l.Unlock();
        // Moving the listed hand collider into the area locks the toggle after the physics steps,
        // so the next press leaves the target as it was.
        hand.transform.position = Vector3.zero;
        Host.Step(); Host.Step();
        Assert.True(l.IsLocked());
        a.HostPress(); a.HostRelease();
        Assert.True(target.activeSelf);
        hand.transform.position = new Vector3(9, 0, 0);
        Host.Step(); Host.Step();
        // With the hand out again, a press alone toggles the target off.
        a.HostPress();
        Assert.False(target.activeSelf);
    }

    [Fact]
    public void InputActionEventSequenceExecutor_steps_through_events_on_any_action()
    {
        Host.Reset();
        var r1 = InputRefs.Ref(out var a1);
        var r2 = InputRefs.Ref(out var a2);
        var log = new List<int>();
        var evs = new UnityEvent[3];
        for (int i = 0; i < 3; i++) { int k = i; evs[i] = new UnityEvent(); evs[i].AddListener(() => log.Add(k)); }
        var x = Scene.Add<InputActionEventSequenceExecutor>(c => { Scene.Set(c, "inputActions", new[] { r1, null, r2 }); Scene.Set(c, "eventSequences", evs); });
        a1.HostPress(); a1.HostRelease();
        a2.HostPress(); a2.HostRelease();
        // a1 runs event 0 and a2 runs event 1. The expected log implies index 7 runs the last
        // event, 2, after which the next input wraps to 0. After ResetSequence,
        // ExecuteCurrentSequence runs event 0.
        x.JumpToAndExecute(7);
        a2.HostPress(); a2.HostRelease();
        x.ResetSequence();
        x.ExecuteCurrentSequence();
        Assert.Equal(new[] { 0, 1, 2, 0, 0 }, log);
        // Once disabled, the executor ignores further input.
        x.enabled = false;
        a1.HostPress();
        Assert.Equal(5, log.Count);
    }

    [Fact]
    public void InputActionUnityEventTriggerDelayedMulti_delays_cools_down_and_blocks()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a);
        var rb = InputRefs.Ref(out var block);
        var log = new List<string>();
        var items = new InputActionUnityEventTriggerDelayedMulti.DelayedUnityEventItem[2];
        for (int i = 0; i < 2; i++)
        {
            var n = "e" + i;
            // e0 has no delay and fires immediately; e1 fires 0.5 s later.
            items[i] = new InputActionUnityEventTriggerDelayedMulti.DelayedUnityEventItem { label = n, unityEvent = new UnityEvent(), delaySeconds = i * 0.5f };
            items[i].unityEvent.AddListener(() => log.Add(n));
        }
        var t = Scene.Add<InputActionUnityEventTriggerDelayedMulti>(c => { Scene.Set(c, "actionReferences", new[] { r }); Scene.Set(c, "blockingActionReference", rb); Scene.Set(c, "delayedEvents", items); });
        a.HostPress(); a.HostRelease();
        Assert.Equal(new[] { "e0" }, log);
        // A second press while the run is pending is ignored.
        a.HostPress(); a.HostRelease();
        Assert.Single(log);
        Host.Run(0.6f);
        Assert.Equal(new[] { "e0", "e1" }, log);
        // Holding the blocking action suppresses triggers.
        block.HostPress();
        a.HostPress(); a.HostRelease();
        Assert.Equal(2, log.Count);
        block.HostRelease();
        // With triggerOnce, only the first of the next two presses fires. EnableInput reopens
        // input, and DebugSimulatePerformed fires e0 again.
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
    public void InputActionUnityEventTriggerDelayedMulti_takes_input_again_after_deactivation_in_cooldown()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a);
        int fired = 0;
        var item = new InputActionUnityEventTriggerDelayedMulti.DelayedUnityEventItem { unityEvent = new UnityEvent() };
        item.unityEvent.AddListener(() => fired++);
        var t = Scene.Add<InputActionUnityEventTriggerDelayedMulti>(c => { Scene.Set(c, "actionReferences", new[] { r }); Scene.Set(c, "delayedEvents", new[] { item }); });
        a.HostPress(); a.HostRelease();
        // Deactivating and reactivating during the cooldown must still let the next press fire.
        t.gameObject.SetActive(false);
        t.gameObject.SetActive(true);
        Host.Run(0.3f);
        a.HostPress(); a.HostRelease();
        Assert.Equal(2, fired);
    }

    [Fact]
    public void CameraFovStickZoom_adds_both_sticks_and_clamps()
    {
        Host.Reset();
        var l = InputRefs.Ref(out var left, InputActionType.Value);
        var r = InputRefs.Ref(out var right, InputActionType.Value);
        var z = Scene.Add<CameraFovStickZoom>(c => { Scene.Set(c, "leftStickAction", l); Scene.Set(c, "rightStickAction", r); });
        var cam = z.GetComponent<Camera>();
        // The left stick alone, pushed up for 0.5 s, brings the FOV near 40. Adding the right
        // stick drives it to the floor of 25, which shows that both sticks add together.
        left.HostSetValue(new Vector2(0, 1));
        Host.Run(0.5f);
        Assert.InRange(cam.fieldOfView, 39f, 41f);
        right.HostSetValue(new Vector2(0, 1));
        Host.Run(0.5f);
        Assert.Equal(25f, cam.fieldOfView);
        left.HostSetValue(new Vector2(0, -1)); right.HostSetValue(new Vector2(0, -1));
        // Disabled zoom freezes the FOV. Once re-enabled, both sticks held down for 2 s reach the
        // ceiling of 90.
        z.DisableZoom();
        Host.Run(0.5f);
        Assert.Equal(25f, cam.fieldOfView);
        z.SetZoomActive(true);
        Host.Run(2f);
        Assert.Equal(90f, cam.fieldOfView);
        // A 0.004 deflection leaves a hand-set FOV of 50 unchanged.
        left.HostSetValue(new Vector2(0, 0.004f)); right.HostRelease();
        cam.fieldOfView = 50f;
        Host.Step();
        Assert.Equal(50f, cam.fieldOfView);
    }

    [Fact]
    public void GaugeInputTrigger_fires_on_held_button_past_threshold_with_cooldown()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a);
        var slider = new GameObject("S").AddComponent<UnityEngine.UI.Slider>();
        // Held input raises the gauge at 100 per second, against a max of 100 that the component
        // sets.
        var g = Scene.Add<GaugeInputTrigger>(c => { Scene.Set(c, "targetSlider", slider); Scene.Set(c, "actionReference", r); Scene.Set(c, "incrementAmountPerSecond", 100f); });
        int n = 0;
        g.OnActionTriggered.AddListener(() => n++);
        Assert.Equal(100f, slider.maxValue);
        a.HostPress();
        // Nothing fires in the first 0.4 s. By 0.75 s the value is 100 x 0.75 = 75, and two or
        // three fires have come, spaced by the cooldown.
        Host.Run(0.4f);
        Assert.Equal(0, n);
        Host.Run(0.35f);
        Assert.InRange(n, 2, 3);
        Assert.Equal(75f, slider.value, 0);
        // While paused, holding the button adds no fires.
        g.SetPause(true);
        int before = n;
        Host.Run(0.5f);
        Assert.Equal(before, n);
        // Setting 20 stays below the threshold; 150 is clamped to 100 and fires once.
        g.SetGaugeValue(20f);
        Assert.Equal(before, n);
        g.SetGaugeValue(150f);
        Assert.Equal(before + 1, n);
        Assert.Equal(100f, slider.value);
        Assert.False(Scene.Add<GaugeInputTrigger>().enabled);
    }

    [Fact]
    public void InputActionGroupEventRouter_routes_phases_with_cooldown_and_once()
    {
        Host.Reset();
        var r1 = InputRefs.Ref(out var a1);
        var r2 = InputRefs.Ref(out var a2);
        // G0 lists r1 twice and reacts to performed input. G1 reacts to canceled input, fires only
        // once and skips its null entry.
        var g0 = new InputActionGroupEventRouter.ActionGroup { groupName = "G0", inputActions = new[] { r1, r1, r2 }, cooldownSeconds = 1f };
        var g1 = new InputActionGroupEventRouter.ActionGroup { groupName = "G1", inputActions = new[] { r2, null }, triggerPhase = InputActionGroupEventRouter.TriggerPhase.Canceled, triggerOnce = true };
        var log = new List<string>();
        g0.onGroupTriggered.AddListener(() => log.Add("G0"));
        g1.onGroupTriggered.AddListener(() => log.Add("G1"));
        var rt = Scene.Add<InputActionGroupEventRouter>(c => Scene.Set(c, "groups", new[] { g0, g1 }));
        // a1 fires G0 and starts its 1 s cooldown. a2's press falls inside that cooldown, and its
        // release fires G1.
        a1.HostPress(); a1.HostRelease();
        a2.HostPress(); a2.HostRelease();
        Assert.Equal(new[] { "G0", "G1" }, log);
        Assert.InRange(rt.GetRemainingCooldownByName("G0"), 0.9f, 1f);
        Host.Run(1.1f);
        // After the cooldown, a2 fires G0. G1 is spent until ResetGroupByName, after which it
        // fires again on release while G0 is cooling down. The unknown name is ignored.
        a2.HostPress(); a2.HostRelease();
        rt.ResetGroupByName("G1");
        rt.TriggerGroupByName("nope");
        a2.HostPress(); a2.HostRelease();
        Assert.Equal(new[] { "G0", "G1", "G0", "G1" }, log);
        // Once disabled, the router ignores input even after a reset.
        rt.enabled = false;
        rt.ResetAllGroups();
        a1.HostPress();
        Assert.Equal(4, log.Count);
    }

    [Fact]
    public void GrabPhotoInputListener_takes_photos_only_while_held()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a);
        var cam = new GameObject("PhotoCam").AddComponent<Camera>();
        VRPhotoCaptureManager m = null;
        var l = Scene.Add<GrabPhotoInputListener>(c =>
        {
            m = c.gameObject.AddComponent<VRPhotoCaptureManager>();
            // photoLimit 1 keeps the list at one photo.
            m.photoCamera = cam; m.photoWidth = 2; m.photoHeight = 2; m.photoLimit = 1;
            c.photoInputAction = r;
        });
        // The action stays off until the grab.
        Assert.False(a.enabled);
        l.OnGrab();
        a.HostPress(); a.HostRelease();
        Assert.Single(m.photoList);
        a.HostPress(); a.HostRelease();
        Assert.Single(m.photoList);
        m.ClearAllPhotos();
        // Release disables the action, and a press after a manual Enable takes no photo.
        l.OnRelease();
        Assert.False(a.enabled);
        a.Enable(); a.HostPress();
        Assert.Empty(m.photoList);
    }

    [Fact]
    public void AutoHandMultiInputEventRelay_relays_each_action_after_delay_once()
    {
        Host.Reset();
        var r1 = InputRefs.Ref(out var a1);
        var r2 = InputRefs.Ref(out var a2);
        var log = new List<int>();
        var cfgs = new List<AutoHandMultiInputEventRelay.InputEventConfig>();
        foreach (var (r, k) in new[] { (r1, 1), (r2, 2) })
        {
            var cfg = new AutoHandMultiInputEventRelay.InputEventConfig { inputAction = r, onPerformed = new UnityEvent() };
            cfg.onPerformed.AddListener(() => log.Add(k));
            cfgs.Add(cfg);
        }
        var x = Scene.Add<AutoHandMultiInputEventRelay>(c => { Scene.Set(c, "inputEvents", cfgs); Scene.Set(c, "oneShot", true); Scene.Set(c, "enableDelay", 0.5f); });
        // During the 0.5 s enable delay a1 is ignored. After it, a2 relays and oneShot turns input
        // off, so a1 is ignored until EnableInput. DisableInput then blocks a2.
        a1.HostPress(); a1.HostRelease();
        Assert.False(x.IsInputEnabled());
        Host.Run(0.6f);
        a2.HostPress(); a2.HostRelease();
        a1.HostPress(); a1.HostRelease();
        x.EnableInput();
        a1.HostPress(); a1.HostRelease();
        x.DisableInput();
        a2.HostPress(); a2.HostRelease();
        Assert.Equal(new[] { 2, 1 }, log);
        // Disabling the relay also disables its actions.
        x.enabled = false;
        Assert.False(a1.enabled);
    }

    [Fact]
    public void BlendShapeIncrementOnInput_raises_weight_toward_target_and_fires_events()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a);
        var mesh = new Mesh();
        mesh.AddBlendShapeFrame("A", 100, null, null, null);
        mesh.AddBlendShapeFrame("B", 100, null, null, null);
        var smr = new GameObject("Face").AddComponent<SkinnedMeshRenderer>();
        smr.sharedMesh = mesh;
        // Shape B starts at 10, and shape A stays at 0 throughout.
        smr.SetBlendShapeWeight(1, 10f);
        int th = 0, max = 0;
        var b = Scene.Add<BlendShapeIncrementOnInput>(c =>
        {
            c.incrementActionRef = r; c.targetSmr = smr; c.blendShapeName = "B";
            c.addPerTrigger = 30f; c.increaseSpeedPerSec = 100f;
            c.OnThresholdReached.AddListener(() => th++); c.OnMaxReached.AddListener(() => max++);
        });
        // Two triggers of 30 set a target of 70. At 100 per second the weight is near 40 after 0.3
        // s and at 70 by 0.8 s.
        a.HostPress(); a.HostRelease(); a.HostPress(); a.HostRelease();
        Host.Run(0.3f);
        Assert.InRange(smr.GetBlendShapeWeight(1), 35f, 45f);
        Assert.Equal(0, th);
        Host.Run(0.5f);
        Assert.Equal(70f, smr.GetBlendShapeWeight(1));
        Assert.Equal(0f, smr.GetBlendShapeWeight(0));
        // Two more triggers raise the target to 130, which is clamped to 100.
        a.HostPress(); a.HostRelease(); a.HostPress(); a.HostRelease();
        Host.Run(0.5f);
        Assert.Equal(100f, smr.GetBlendShapeWeight(1));
        // From 20, re-armed events and an added 40 give 60. The totals end at two threshold events
        // and one max event.
        b.SetWeightImmediate(20f);
        b.ResetEventArms();
        b.AddAmount(40f);
        Host.Run(0.5f);
        Assert.Equal((2, 1), (th, max));
        // Disabling the component also disables its action.
        b.enabled = false;
        Assert.False(a.enabled);
    }

    [Fact]
    public void GrabTriggerActionGroup_fires_selected_group_on_trigger_edge_while_grabbing()
    {
        Host.Reset();
        var rg = InputRefs.Ref(out var grab, InputActionType.Value);
        var rt = InputRefs.Ref(out var trig, InputActionType.Value);
        grab.Enable(); trig.Enable();
        var log = new List<string>();
        GrabTriggerActionGroup.TriggerGroup G(string n, params string[] evs)
        {
            var g = new GrabTriggerActionGroup.TriggerGroup { groupName = n };
            foreach (var e in evs) { var ev = new UnityEvent(); ev.AddListener(() => log.Add(e)); g.events.Add(ev); }
            return g;
        }
        var x = Scene.Add<GrabTriggerActionGroup>(c =>
        {
            c.grabAction = rg; c.triggerAction = rt;
            c.triggerGroups.Add(G("A", "a")); c.triggerGroups.Add(G("B", "b1", "b2"));
            c.onTriggered.AddListener(() => log.Add("any"));
        });
        // A rising trigger without grab fires nothing. With grab held, a rising trigger edge fires
        // onTriggered and then group A's events.
        trig.HostSetValue(0.9f); Host.Run(0.1f);
        grab.HostSetValue(0.9f); trig.HostSetValue(0.1f); Host.Run(0.1f);
        trig.HostSetValue(0.9f); Host.Run(0.3f);
        Assert.Equal(new[] { "any", "a" }, log);
        trig.HostSetValue(0.2f); Host.Run(0.6f);
        // Z is unknown and leaves B selected.
        x.SelectGroupByName("B");
        x.SelectGroupByName("Z");
        trig.HostSetValue(0.9f); Host.Run(0.1f);
        grab.HostSetValue(0f); trig.HostSetValue(0.2f); Host.Run(0.7f);
        // Across the later rising edges, B fires once, with its two events in list order after
        // onTriggered.
        grab.HostSetValue(0.9f); trig.HostSetValue(0.9f); Host.Run(0.3f);
        Assert.Equal(new[] { "any", "a", "any", "b1", "b2" }, log);
        Assert.Equal("B", x.GetCurrentGroupName());
    }
}
