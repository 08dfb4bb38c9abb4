/*
 * Tests components that drive or watch Animator parameters, layers, states and controllers, plus
 * point accumulators read through animators. The Animators helper builds animators whose
 * controller has the named float parameters and a looping Idle state. Scene.Add and Scene.On
 * attach the component under test with a setup callback; Host.Step and Host.Run advance frames and
 * seconds. The expected values are written for a step of 1/60 s: one step of a 10-per-second layer
 * fade, for example, gives 10/60. Results are read back through GetFloat, GetBool, GetLayerWeight,
 * event logs and Host.Log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;

// Builds animators as the host loads them: a controller with float parameters and an "Idle" loop.
static class Animators
{
    /// <summary>
    /// Each call makes a new object named Anim with its own controller, so parameters added to one
    /// animator do not appear on another.
    /// </summary>
    public static Animator Anim(params string[] floats)
    {
        var a = new GameObject("Anim").AddComponent<Animator>();
        a.runtimeAnimatorController = Ctrl(floats);
        return a;
    }

    public static RuntimeAnimatorController Ctrl(params string[] floats)
    {
        var c = new RuntimeAnimatorController { name = "Ctrl" };
        foreach (var f in floats) c.AddParameter(f, AnimatorControllerParameterType.Float);
        c.AddState("Idle", length: 1f, loop: true);
        return c;
    }

    /// <summary>
    /// Adds to the controller the animator already holds. Use it for parameter types other than
    /// float, such as Trigger or Bool.
    /// </summary>
    public static void Params(Animator a, AnimatorControllerParameterType t, params string[] names)
    {
        foreach (var n in names) a.runtimeAnimatorController.AddParameter(n, t);
    }

    // A component on the animator's own object (inactive while set up).
    public static T On<T>(Action<T> setup, out Animator a, params string[] floats) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        a = go.AddComponent<Animator>();
        a.runtimeAnimatorController = Ctrl(floats);
        return Scene.On(go, setup);
    }
}

public class AnimatorTests
{
    [Fact]
    public void AnimateHandOnInput_SmoothsTriggerAndGripIntoEveryAnimator()
    {
        Host.Reset();
        var a1 = Animators.Anim("Trigger_R", "Grip_R");
        var a2 = Animators.Anim("Trigger_R");
        var pinch = new InputAction("pinch");
        var grip = new InputAction("grip");
        Scene.Add<AnimateHandOnInput>(x =>
        {
            x.targetAnimators = new List<Animator> { a1, a2 };
            x.pinchAnimationAction_R = new InputActionProperty(pinch);
            x.gripAnimationAction_R = new InputActionProperty(grip);
            x.smoothing = 0.5f;
        });
        // The first step enables both actions. It also reports that a2 lacks Grip_R, both as a
        // line with Not Found and as a warning.
        Host.Step();
        Assert.True(pinch.enabled && grip.enabled);
        Assert.Contains(Host.Log, l => l.Contains("'Grip_R'") && l.Contains("Not Found"));
        pinch.HostSetValue(1f);
        grip.HostSetValue(0.4f);
        Host.Step();
        // With smoothing 0.5 each parameter moves halfway in one step: 0 toward 1 gives 0.5, and 0
        // toward 0.4 gives 0.2.
        Assert.Equal(0.5f, a1.GetFloat("Trigger_R"));
        Assert.Equal(0.2f, a1.GetFloat("Grip_R"));
        Assert.Equal(0.5f, a2.GetFloat("Trigger_R"));
        // After 0.25 s, about 15 more steps, both parameters must have reached their inputs.
        Host.Run(0.25f);
        Assert.Equal(1f, a1.GetFloat("Trigger_R"));
        Assert.Equal(0.4f, a1.GetFloat("Grip_R"), 4);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("'Grip_R'"));
    }

    [Fact]
    public void AnimateHandOnInput_FollowsInputAgainAfterReenable()
    {
        Host.Reset();
        var a = Animators.Anim("Trigger_R");
        var pinch = new InputAction("pinch");
        var h = Scene.Add<AnimateHandOnInput>(x =>
        {
            x.targetAnimators = new List<Animator> { a };
            x.pinchAnimationAction_R = new InputActionProperty(pinch);
            x.gripAnimationAction_R = new InputActionProperty(new InputAction("grip"));
            x.smoothing = 1f;
        });
        Host.Step();
        // Toggling the component must leave the pinch action driving the animator. With smoothing
        // 1 a single step copies the input straight across.
        h.enabled = false;
        h.enabled = true;
        pinch.HostSetValue(1f);
        Host.Step();
        Assert.Equal(1f, a.GetFloat("Trigger_R"));
    }

    [Fact]
    public void AnimatorExtensions_HasParameterOfType_MatchesNameAndType()
    {
        Host.Reset();
        var a = Animators.Anim("Grip");
        Animators.Params(a, AnimatorControllerParameterType.Trigger, "Fire");
        Assert.True(a.HasParameterOfType("Grip", AnimatorControllerParameterType.Float));
        Assert.False(a.HasParameterOfType("Fire", AnimatorControllerParameterType.Float));
        Assert.False(a.HasParameterOfType("Nope", AnimatorControllerParameterType.Float));
        // Both name and type must match. A null animator gives false instead of throwing, because
        // the extension is called with a null receiver.
        Assert.False(((Animator)null).HasParameterOfType("Grip", AnimatorControllerParameterType.Float));
    }

    [Fact]
    public void AnimatorActivator_EnablesTheTargetAnimatorAfterTheDelay()
    {
        Host.Reset();
        var target = new GameObject("T");
        var anim = target.AddComponent<Animator>();
        anim.enabled = false;
        Scene.Add<AnimatorActivator>(x => { x.targetObject = target; x.delay = 0.5f; });
        // An activator with no target must run without effect or error.
        Scene.Add<AnimatorActivator>();   // no target: nothing to do
        Host.Run(0.4f);
        Assert.False(anim.enabled);
        Host.Run(0.2f);
        Assert.True(anim.enabled);
    }

    [Fact]
    public void AnimatorBoolSetter_KeepsOneBoolTrueAndThrottlesTheLoop()
    {
        Host.Reset();
        var a = Animators.Anim();
        Animators.Params(a, AnimatorControllerParameterType.Bool, "A", "B", "C");
        var s = Scene.Add<AnimatorBoolSetter>(x => { x.animator = a; x.boolNames = new[] { "A", "B", "C" }; });
        Host.Step();
        // Lists the names of the bools that are true, in order, so "AB" means A and B are both
        // set.
        string On() => string.Concat(new[] { "A", "B", "C" }.Where(a.GetBool));
        s.NextLoopBool();
        // The second call comes within minInterval and is dropped. A 0.25 s pause is enough to let
        // the next call through.
        s.NextLoopBool();             // within minInterval: skipped
        Assert.Equal("A", On());
        Host.Run(0.25f);
        s.NextLoopBool();
        Assert.Equal("B", On());
        s.SetOnlyOneBoolByIndex(2);
        s.SetOnlyOneBoolByIndex(7);   // out of range: ignored
        Assert.Equal("C", On());
        Host.Run(0.25f);
        // From index 2, the last, the loop wraps back to 0.
        s.NextLoopBool();             // wraps to 0
        Assert.Equal("A", On());
        // Unlike SetOnlyOneBoolByIndex, this sets B without clearing A, and the current index
        // follows it to 1.
        s.SetBoolByIndex(1, true);
        Assert.Equal("AB", On());
        Assert.Equal(1, s.GetCurrentIndex());
    }

    [Fact]
    public void AnimatorControllerSwitcher_SwitchesByIndexAndNameThenRestores()
    {
        Host.Reset();
        var a = Animators.Anim();
        var orig = a.runtimeAnimatorController;
        var battle = new RuntimeAnimatorController { name = "Battle" };
        var sit = new RuntimeAnimatorController { name = "Sit" };
        var log = new List<string>();
        var s = Scene.Add<AnimatorControllerSwitcher>(x =>
        {
            x.targetAnimator = a;
            x.controllerList = new[] { battle, null, sit };
            x.OnControllerSwitched.AddListener(() => log.Add("sw"));
            x.OnControllerRestored.AddListener(() => log.Add("re"));
        });
        s.SwitchController(2);
        Assert.Same(sit, a.runtimeAnimatorController);
        // An index past the end and an unknown name change nothing and fire no event. The name
        // search passes over the null entry in the list.
        s.SwitchController(5);
        s.SwitchControllerByName("Nope");
        Assert.Same(sit, a.runtimeAnimatorController);
        s.SwitchControllerByName("Battle");
        Assert.Same(battle, a.runtimeAnimatorController);
        s.RestoreOriginalController();
        Assert.Same(orig, a.runtimeAnimatorController);
        // Only the two successful switches and the restore reach the listeners.
        Assert.Equal(new[] { "sw", "sw", "re" }, log);
    }

    [Fact]
    public void AnimatorFloatThresholdTrigger_FiresOncePerRiseAboveThreshold()
    {
        Host.Reset();
        var a = Animators.Anim("BlendValue");
        int fired = 0;
        var t = Scene.Add<AnimatorFloatThresholdTrigger>(x => { x.animator = a; x.onThresholdCrossed.AddListener(() => fired++); });
        // 0.6 and 0.9 each fire on a rise above the threshold, while 0.7 stays above and fires
        // nothing. The default threshold therefore lies between 0.5 and 0.6.
        foreach (var v in new[] { 0.6f, 0.7f, 0.5f, 0.9f }) { a.SetFloat("BlendValue", v); Host.Step(); }
        Assert.Equal(2, fired);
        t.SetThreshold(2f);
        // A threshold above 1 is clamped to 1.
        Assert.Equal(1f, t.threshold);
    }

    [Fact]
    public void AnimatorFloatWatcher_FiresOnRisingFramesPastTargetWhileConditionObjectActive()
    {
        Host.Reset();
        var a = Animators.Anim("BlendValue");
        var gate = new GameObject("Gate");
        int fired = 0;
        Scene.Add<AnimatorFloatWatcher>(x =>
        {
            x.targetAnimator = a; x.activationConditionObject = gate;
            x.compareMode = AnimatorFloatWatcher.CompareMode.GreaterThan;
            x.triggerDirection = AnimatorFloatWatcher.TriggerDirection.Positive;
            x.onConditionMet.AddListener(() => fired++);
        });
        // The first step only records the starting value.
        Host.Step();
        // The value rises to 0.6 and fires. It repeats at 0.6 and does not fire, rises again to
        // 0.8 and fires, then falls to 0.3 and does not fire. So every rising frame past the
        // target counts, not only the crossing.
        foreach (var v in new[] { 0.6f, 0.6f, 0.8f, 0.3f }) { a.SetFloat("BlendValue", v); Host.Step(); }
        Assert.Equal(2, fired);
        gate.SetActive(false);
        Host.Step();
        gate.SetActive(true);
        a.SetFloat("BlendValue", 0.9f);
        // After the gate object is reactivated, the first frame only records a new baseline. The
        // 0.9 it sees does not fire, and the rise to 1 on the next frame does.
        Host.Step();                  // new baseline only
        Assert.Equal(2, fired);
        a.SetFloat("BlendValue", 1f);
        Host.Step();
        Assert.Equal(3, fired);
    }

    [Fact]
    public void AnimatorMultiFloatWatcher_FiresEachWatchOncePerMatchAndSkipsMissingParameters()
    {
        Host.Reset();
        var a = Animators.Anim("A", "B");
        var log = new List<string>();
        AnimatorMultiFloatWatcher.FloatParameterWatch W(string p, AnimatorMultiFloatWatcher.CompareMode m, float v,
            AnimatorMultiFloatWatcher.TriggerDirection d)
        {
            var w = new AnimatorMultiFloatWatcher.FloatParameterWatch { parameterName = p, compareMode = m, triggerValue = v, triggerDirection = d, onTriggered = new UnityEvent() };
            w.onTriggered.AddListener(() => log.Add(p));
            return w;
        }
        Scene.Add<AnimatorMultiFloatWatcher>(x =>
        {
            x.targetAnimator = a;
            x.parameterWatches.Add(W("A", AnimatorMultiFloatWatcher.CompareMode.Equal, 1f, AnimatorMultiFloatWatcher.TriggerDirection.Both));
            x.parameterWatches.Add(W("B", AnimatorMultiFloatWatcher.CompareMode.LessThan, 0.2f, AnimatorMultiFloatWatcher.TriggerDirection.Negative));
            // X is not a parameter of this controller, so its watch is skipped.
            x.parameterWatches.Add(W("X", AnimatorMultiFloatWatcher.CompareMode.GreaterThan, -1f, AnimatorMultiFloatWatcher.TriggerDirection.Both));
        });
        Host.Step();
        a.SetFloat("A", 1f); a.SetFloat("B", 0.5f);
        // A matches 1 and fires once. The second step does not repeat it, and B at 0.5 is not
        // below 0.2.
        Host.Step(); Host.Step();
        a.SetFloat("A", 0.5f); a.SetFloat("B", 0.1f);
        // B falls to 0.1, below 0.2 and moving down, so the Negative direction fires.
        Host.Step();
        a.SetFloat("A", 0.97f);
        // A returns from 0.5 to 0.97 and fires again, so Equal accepts a gap of at least 0.03.
        Host.Step();
        Assert.Equal(new[] { "A", "B", "A" }, log);
    }

    [Fact]
    public void AnimatorOptimizationController_HidesAvatarWithAnimatorOffAndShowsItBack()
    {
        Host.Reset();
        var c = Animators.On<AnimatorOptimizationController>(null, out var a);
        c.SetAvatarActive(false);
        Assert.False(c.gameObject.activeSelf);
        Assert.False(a.enabled);
        // Hiding the avatar deactivates its object, disables the Animator and switches culling to
        // CullUpdateTransforms. Showing it restores AlwaysAnimate.
        Assert.Equal(AnimatorCullingMode.CullUpdateTransforms, a.cullingMode);
        c.SetAvatarActive(true);
        Assert.True(c.gameObject.activeSelf);
        Assert.True(a.enabled);
        Assert.Equal(AnimatorCullingMode.AlwaysAnimate, a.cullingMode);
    }

    [Fact]
    public void AnimatorParameterLogger_LogsStartValueThenOnlyChanges()
    {
        Host.Reset();
        Animators.On<AnimatorParameterLogger>(null, out var a, "Trigger_R");
        Host.Step();
        Host.Step();
        a.SetFloat("Trigger_R", 0.5f);
        Host.Step();
        Host.Step();
        var lines = Host.Log.Where(l => l.StartsWith("[AnimatorParameterLogger]")).ToList();
        // One line holds the value on the first step and one the change to 0.5. Steps with no
        // change add nothing.
        Assert.Equal(2, lines.Count);
        Assert.Contains("Trigger_R = 0", lines[0]);
        Assert.EndsWith("Trigger_R = 0.5", lines[1]);
    }

    [Fact]
    public void AnimatorStateDebugLogger_LogsEachStateChangeOfAnExistingLayer()
    {
        Host.Reset();
        Animators.On<AnimatorStateDebugLogger>(null, out var a);
        // This logger watches layer 5, which its animator does not have.
        Animators.On<AnimatorStateDebugLogger>(x => Scene.Set(x, "_targetLayerIndex", 5), out var far);
        a.runtimeAnimatorController.AddState("Walk", length: 1f, loop: true);
        far.runtimeAnimatorController.AddState("Walk", length: 1f, loop: true);
        Host.Step();
        a.Play("Walk"); far.Play("Walk");
        Host.Step();
        a.Play("Idle"); far.Play("Idle");
        Host.Step();
        Host.Step();
        // The two lines match the two state changes of the layer-0 logger, Idle to Walk and Walk
        // to Idle. The logger on the missing layer adds none.
        Assert.Equal(2, Host.Log.Count(l => l.Contains("AnimatorStateDebugLogger")));
    }

    [Fact]
    public void AxisToAnimatorParameterSync_MapsClampedHeightToTheParameter()
    {
        Host.Reset();
        var a = Animators.Anim("HandUpValue");
        var hand = new GameObject("Hand").transform;
        hand.position = new Vector3(0f, 0.5f, 0f);
        int changed = 0;
        Scene.Add<AxisToAnimatorParameterSync>(x =>
        {
            x.targetTransform = hand; x.targetAnimator = a; x.clampY = true; x.clampMaxY = 2f;
            x.onParameterChanged.AddListener(() => changed++);
        });
        Host.Step();
        // With the range capped at 2, a height of 0.5 is expected as 0.25, that is 0.5 / 2.
        Assert.Equal(0.25f, a.GetFloat("HandUpValue"));
        Host.Step();
        hand.position = new Vector3(0f, 3f, 0f);
        Host.Step();
        // The clamp writes back to the transform, pulling y from 3 to 2, and the parameter reads
        // 1.
        Assert.Equal(2f, hand.position.y);
        Assert.Equal(1f, a.GetFloat("HandUpValue"));
        // The step where nothing moved does not fire the event, leaving one event per change.
        Assert.Equal(2, changed);
    }

    [Fact]
    public void BlendTreeAnimatorParameterRouter_FollowsTheParameterThatMovedMost()
    {
        Host.Reset();
        var r = Animators.On<BlendTreeAnimatorParameterRouter>(x =>
        {
            x.smoothing = 0.5f;
            Scene.Set(x, "parameters", new List<TargetFloatParameter>
            {
                new TargetFloatParameter { parameterName = "In1" }, new TargetFloatParameter { parameterName = "In2" },
                new TargetFloatParameter { parameterName = "Missing" },
            });
        }, out var a, "In1", "In2", "Blend");
        Host.Step();
        a.SetFloat("In2", 0.8f);
        Host.Step();
        // With smoothing 0.5, Blend moves halfway to In2's 0.8, giving 0.4 and then 0.6.
        Assert.Equal(0.4f, a.GetFloat("Blend"), 4);
        Host.Step();
        Assert.Equal(0.6f, a.GetFloat("Blend"), 4);
        a.SetFloat("In1", 0.3f);
        // In1 moves by 0.3 and In2 by 0.005, so the router switches to In1.
        a.SetFloat("In2", 0.805f);    // below snapThreshold: noise
        Host.Step();
        // 0.15 is half of In1's 0.3, not a halfway step from 0.6. The blend restarts from 0 when
        // the source changes.
        Assert.Equal(0.15f, a.GetFloat("Blend"), 4);
        Assert.Equal("In1", Host.Get<string>(r, "lastInputParam"));
    }

    [Fact]
    public void DABlendValue_CopiesPinchAndGripIntoTheHandAnimator()
    {
        Host.Reset();
        var a = Animators.Anim("Trigger", "Grip");
        var pinch = new InputAction("pinch");
        var grip = new InputAction("grip");
        // The test enables the actions itself, and the values are copied unsmoothed on the next
        // step.
        pinch.Enable(); grip.Enable();
        Scene.Add<DABlendValue>(x =>
        {
            x.handAnimator = a; x.pinchAnimationAction = new InputActionProperty(pinch); x.gripAnimationAction = new InputActionProperty(grip);
        });
        pinch.HostSetValue(0.7f);
        grip.HostSetValue(0.2f);
        Host.Step();
        Assert.Equal(0.7f, a.GetFloat("Trigger"));
        Assert.Equal(0.2f, a.GetFloat("Grip"));
    }

    [Fact]
    public void DualGripSimpleBlend1D_SumsBothGripsClampedToOne()
    {
        Host.Reset();
        var a = Animators.Anim("Grip");
        var seen = new List<float>();
        var b = Scene.Add<DualGripSimpleBlend1D>(x => { Scene.Set(x, "targetAnimator", a); x.OnBlendValueChanged.AddListener(seen.Add); });
        b.SetLeftGrip(0.3f);
        // Left 0.3 plus right 0 gives 0.3.
        Assert.Equal(0.3f, a.GetFloat("Grip"));
        b.SetRightGrip(0.9f);
        b.SetRightGrip(0.9005f);      // within applyThreshold: dropped
        // 0.3 + 0.9 = 1.2 is clamped to 1. The 0.9005 update is within applyThreshold and applies
        // nothing.
        Assert.Equal(1f, a.GetFloat("Grip"));
        b.SetLeftGrip(-1f);
        // A left grip of -1 is clamped to 0 before summing, so the blend is 0 + 0.9.
        Assert.Equal(0.9f, a.GetFloat("Grip"), 4);
        // The three reported values are 0.3, 1 and 0.9.
        Assert.Equal(3, seen.Count);
    }

    [Fact]
    public void ExternalFloatToAnimatorMapper_DividesTheExternalValueIntoTheParameter()
    {
        Host.Reset();
        var a = Animators.Anim("animValue");
        var m = Scene.Add<ExternalFloatToAnimatorMapper>(x => { x.targetAnimator = a; x.scaleFactor = 100f; x.externalInputValue = 50f; });
        Host.Step();
        // 50 / scaleFactor 100 gives 0.5, and 75 gives 0.75 below.
        Assert.Equal(0.5f, a.GetFloat("animValue"));
        m.SetExternalValue(75f);
        Host.Step();
        Assert.Equal(0.75f, a.GetFloat("animValue"));
        m.scaleFactor = 0f;           // guarded: no division by zero
        m.SetExternalValue(10f);
        Host.Step();
        Assert.Equal(0.75f, a.GetFloat("animValue"));
    }

    [Fact]
    public void NPCHandAnimationController_DrivesShieldAndSwordLayers()
    {
        Host.Reset();
        var a = Animators.Anim("ShieldBlend");
        Animators.Params(a, AnimatorControllerParameterType.Trigger, "SwordAttack");
        // Base layer 0 comes with the controller, so RightHand is index 1 and LeftHand index 2.
        a.runtimeAnimatorController.AddLayer("RightHand");
        a.runtimeAnimatorController.AddLayer("LeftHand");
        var events = new List<string>();
        var n = Scene.Add<NPCHandAnimationController>(x =>
        {
            x.npcAnimator = a;
            x.OnShieldBlendChanged.AddListener(() => events.Add("shield"));
            x.OnSwordAttackTriggered.AddListener(() => events.Add("sword"));
        });
        var bad = Scene.Add<NPCHandAnimationController>(x => { x.npcAnimator = a; x.leftHandLayerName = "Nope"; });
        Host.Step();
        // A layer name missing from the controller turns that instance off on its first step.
        Assert.False(bad.enabled);
        n.SetShieldBlend(0.7f);
        n.TriggerSwordAttack();
        Assert.Equal(1f, a.GetLayerWeight(1));
        Assert.Equal(1f, a.GetLayerWeight(2));
        Assert.Equal(0.7f, a.GetFloat("ShieldBlend"));
        // GetBool reads the SwordAttack trigger as set.
        Assert.True(a.GetBool("SwordAttack"));
        n.ResetHandLayers();
        Assert.Equal(0f, a.GetLayerWeight(1) + a.GetLayerWeight(2));
        Assert.Equal(new[] { "shield", "sword" }, events);
    }

    [Fact]
    public void PistonController_EasesTowardTheActiveHandleThenFollowsIt()
    {
        Host.Reset();
        var piston = Animators.On<PistonController>(null, out var a, "PistonProgress");
        var anchorA = new GameObject("A").transform;
        var anchorB = new GameObject("B").transform;
        // With anchors at z = 0 and z = 2, a handle at z = 1 sits at progress 0.5.
        anchorB.position = new Vector3(0f, 0f, 2f);
        var handle = Scene.Add<PistonGrabBridge>(x =>
        {
            Scene.Set(x, "controller", piston); Scene.Set(x, "anchorA", anchorA); Scene.Set(x, "anchorB", anchorB);
            Scene.Set(x, "myHandleName", "H");
            x.transform.position = new Vector3(0f, 0f, 1f);
        });
        piston.SetTargetByName("Other");  // not registered: ignored
        piston.StartSmoothSync();          // no active handle: ignored
        Host.Step();
        Assert.Equal(0f, a.GetFloat("PistonProgress"));
        piston.SetTargetByName("H");
        piston.StartSmoothSync();
        Host.Step();
        // One step of an easing rate of 8 per second from 0 toward 0.5 gives 0.5 × 8 / 60 ≈ 0.067.
        Assert.Equal(0.5f * 8f / 60f, a.GetFloat("PistonProgress"), 3);
        Host.Run(2f);
        Assert.Equal(0.5f, a.GetFloat("PistonProgress"), 2);
        // Progress from the active handle H is applied at once, and a report from any other name
        // is ignored.
        piston.ReceiveProgress("H", 0.9f);
        piston.ReceiveProgress("Other", 0.1f);
        Assert.Equal(0.9f, a.GetFloat("PistonProgress"));
    }

    [Fact]
    public void VRAnimatorLayerController_FadesTheLayerWeightInAndOut()
    {
        Host.Reset();
        var go = new GameObject("Avatar");
        // The object is inactive while the Animator, controller, extra layer and component are
        // added, then activated with all of them in place.
        go.SetActive(false);
        var a = go.AddComponent<Animator>();
        a.runtimeAnimatorController = Animators.Ctrl();
        a.runtimeAnimatorController.AddLayer("Overlay Layer");
        var c = go.AddComponent<VRAnimatorLayerController>();
        go.SetActive(true);
        // This animator's controller has no Overlay Layer, so the component disables itself.
        var bad = Animators.On<VRAnimatorLayerController>(null, out _);   // no such layer
        Assert.False(bad.enabled);
        c.EnableLayer();
        Host.Step();
        // A fade of 10 per second gives 10/60 after one step. Twelve more steps pass 1 and stay
        // clamped there.
        Assert.Equal(10f / 60f, a.GetLayerWeight(1), 4);
        Host.Run(0.2f);
        Assert.Equal(1f, a.GetLayerWeight(1));
        c.ToggleLayer();
        Host.Run(0.2f);
        Assert.Equal(0f, a.GetLayerWeight(1));
    }

    [Fact]
    public void AnimatorBoundVisibilityOverride_SwitchesTargetsOnceOrForcesEveryFrame()
    {
        Host.Reset();
        var t1 = new GameObject("T1");
        var t2 = new GameObject("T2");
        var child = new GameObject("Mesh");
        child.transform.SetParent(t2.transform);
        var rend = child.AddComponent<MeshRenderer>();
        var log = new List<string>();
        var o = Animators.On<AnimatorBoundVisibilityOverride>(x =>
        {
            Scene.Set(x, "targets", new[] { t1, null, t2 });
            Host.Get<UnityEvent>(x, "onTurnedOn").AddListener(() => log.Add("on"));
            Host.Get<UnityEvent>(x, "onTurnedOff").AddListener(() => log.Add("off"));
        }, out var a);
        o.SetOffOnce();
        // Turning off the targets must leave the Animator enabled. The null entry between t1 and
        // t2 is passed over.
        Assert.False(t1.activeSelf || t2.activeSelf);
        Assert.True(a.enabled);
        o.SetOnOnce();
        Assert.True(t1.activeSelf && t2.activeSelf);
        o.SetControlMode(1);
        o.ForceOffStart();
        Host.Step();
        Assert.False(rend.enabled);
        rend.enabled = true;          // something else turns it on
        Host.Step();
        // In force mode each step turns the renderers under the targets off again after anything
        // else re-enables them.
        Assert.False(rend.enabled);
        o.StopForce();
        rend.enabled = true;
        Host.Step();
        Assert.True(rend.enabled);
        o.ForceOnStart();
        Host.Step();
        Host.Step();
        // Each one-shot call or force start fires one event. The two steps after ForceOnStart add
        // only a single on.
        Assert.Equal(new[] { "off", "on", "off", "on" }, log);
    }

    [Fact]
    public void AnimatorEventSequence_FiresTimedEventsWithTheAnimatorStopped()
    {
        Host.Reset();
        var log = new List<string>();
        AnimatorEventSequence.TimedUnityEvent E(float delay, string name)
        {
            var e = new AnimatorEventSequence.TimedUnityEvent { delay = delay, unityEvent = new UnityEvent() };
            e.unityEvent.AddListener(() => log.Add(name));
            return e;
        }
        var s = Animators.On<AnimatorEventSequence>(x =>
        {
            // The null entry is skipped. e2's zero delay makes it fire right after e1, so each
            // delay counts from the previous event: e1 at 0.5 s, e2 at 0.5 s, e3 at 1.5 s.
            Scene.Set(x, "eventSequence", new List<AnimatorEventSequence.TimedUnityEvent> { E(0.5f, "e1"), null, E(0f, "e2"), E(1f, "e3") });
            Host.Get<UnityEvent>(x, "onSequenceStarted").AddListener(() => log.Add("start"));
            Host.Get<UnityEvent>(x, "onSequenceFinished").AddListener(() => log.Add("end"));
        }, out var a);
        s.RunSequence();
        s.RunSequence();              // already running: dropped
        // The Animator stays stopped while the sequence runs and is enabled again once it ends.
        Assert.False(a.enabled);
        Host.Run(0.55f);
        Assert.Equal(new[] { "start", "e1", "e2" }, log);
        Assert.True(s.IsRunning);
        Host.Run(1f);
        Assert.Equal(new[] { "start", "e1", "e2", "e3", "end" }, log);
        Assert.True(a.enabled);
        Assert.False(s.IsRunning);
    }

    [Fact]
    public void AnimatorEventSequence_RunsAgainAfterDeactivationMidSequence()
    {
        Host.Reset();
        int fired = 0;
        var e = new AnimatorEventSequence.TimedUnityEvent { delay = 0.5f, unityEvent = new UnityEvent() };
        e.unityEvent.AddListener(() => fired++);
        var s = Animators.On<AnimatorEventSequence>(x => Scene.Set(x, "eventSequence", new List<AnimatorEventSequence.TimedUnityEvent> { e }), out var a);
        s.RunSequence();
        Host.Run(0.2f);
        s.gameObject.SetActive(false);
        s.gameObject.SetActive(true);
        // Deactivating the object mid-run stops the sequence and turns the Animator back on.
        Assert.True(a.enabled);
        s.RunSequence();
        Host.Run(0.6f);
        // The new run fires its event once, so the interrupted run's pending event never fires
        // too.
        Assert.Equal(1, fired);
    }

    [Fact]
    public void MultiTagAnimatorPointAccumulator_AddsPointsOnlyWhileInTheNamedState()
    {
        Host.Reset();
        var a = Animators.Anim();
        a.runtimeAnimatorController.AddState("Rub", length: 1f, loop: true);
        var acc = Scene.Add<MultiTagOverlapPointAccumulator>(x => x.tagConfigs = new List<MultiTagOverlapPointAccumulator.TagPointConfig>
        {
            new MultiTagOverlapPointAccumulator.TagPointConfig { targetTag = "A" },
            new MultiTagOverlapPointAccumulator.TagPointConfig { targetTag = "B" },
        });
        Scene.Add<MultiTagAnimatorPointAccumulator>(x =>
        {
            x.targetAnimator = a; x.targetPointAccumulator = acc; x.targetStateNames = new[] { "", "Rub" };
            x.targetTags = new[] { "A", "B" }; x.pointIncreasePerSec = new[] { 60f, 30f };
        });
        Host.Run(0.5f);
        // While the animator is in Idle no points accrue.
        Assert.Equal(0f, acc.GetCurrentPoint("A"));
        a.Play("Rub");
        Host.Run(0.5f);
        // In Rub, 0.5 s at 60 and 30 points per second gives 30 for A and 15 for B.
        Assert.Equal(30f, acc.GetCurrentPoint("A"), 0);
        Assert.Equal(15f, acc.GetCurrentPoint("B"), 0);
    }

    [Fact]
    public void TagPointToAnimatorSync_MapsTagPointsPerTagAndAsASum()
    {
        Host.Reset();
        var a = Animators.Anim("ValA", "SumValue");
        var acc = Scene.Add<MultiTagOverlapPointAccumulator>(x => x.tagConfigs = new List<MultiTagOverlapPointAccumulator.TagPointConfig>
        {
            new MultiTagOverlapPointAccumulator.TagPointConfig { targetTag = "A" },
            new MultiTagOverlapPointAccumulator.TagPointConfig { targetTag = "B" },
        });
        var s = Scene.Add<TagPointToAnimatorSync>(x =>
        {
            x.pointSource = acc; x.targetAnimator = a;
            x.syncSettings = new List<TagPointToAnimatorSync.SyncSetting>
            {
                new TagPointToAnimatorSync.SyncSetting { sourceTag = "A", animatorParam = "ValA" },
                new TagPointToAnimatorSync.SyncSetting { sourceTag = "B", animatorParam = "Missing" },
            };
        });
        acc.AddPoint("A", 50f);
        Host.Step();
        // 50 points on A is expected to map to 0.5 on ValA.
        Assert.Equal(0.5f, a.GetFloat("ValA"));
        // A sync setting whose parameter is missing from the controller is skipped without a
        // warning.
        Assert.DoesNotContain(Host.LogEntries, e => e.type == LogType.Warning);
        s.syncMode = TagPointToAnimatorSync.SyncMode.Sum;
        acc.AddPoint("B", 30f);
        Host.Step();
        // In Sum mode the parameter is still 0 on the first step after the switch. It reaches (50
        // + 30) → 0.8 within 0.3 s.
        Assert.Equal(0f, a.GetFloat("SumValue"));
        Host.Run(0.3f);
        Assert.Equal(0.8f, a.GetFloat("SumValue"), 4);
    }
}
