/*
 * Tests two random bone movers, a layer applier, an animation-event relay and a real-time delayed
 * event sequence. Each test resets Host, builds objects with EventFields.Go, configures the
 * component in the Scene.Add callback, and advances time with Host.Step or Host.Run. The tests
 * then check transforms, listener counters and Host.Log entries. AvatarBoneRandomMover admits one
 * caller at a time until its motion ends or the caller is released. DelayedUnityEventNofungus
 * reports its lifecycle through started, stopped and completed events.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

public class BoneJobsTests
{
    [Fact]
    public void AvatarBoneRandomMoverMovesBonesForOneCallerAtATime()
    {
        Host.Reset();
        // A fixed seed makes the random offsets repeatable; the checks still use ranges, not exact
        // values.
        Random.InitState(11);
        var bone = EventFields.Go("Bone").transform;
        bone.localPosition = new Vector3(0, 1, 0);
        var preset = new AvatarBoneRandomMover.Preset { presetName = "nod", moveRange = new Vector3(0.1f, 0, 0) };
        // Rotation on x only goes in the positive direction, up to 20°.
        preset.x.maxDegree = 20; preset.x.direction = AvatarBoneRandomMover.Preset.Direction.PlusOnly;
        int actions = 0;
        var m = Scene.Add<AvatarBoneRandomMover>(c => { c.targetBones.Add(bone); c.presets.Add(preset); c.repeatCount = 2; c.duration = 0.5f; c.onRandomAction.AddListener(() => actions++); });
        Host.Step();
        // The unknown "shake" name produces the single warning checked at the end; applying "nod"
        // leaves the component disabled until an action starts.
        m.ApplyPresetByName("shake");
        m.ApplyPresetByName("nod");
        Assert.False(m.enabled);
        var a = EventFields.Go("HandA"); var b = EventFields.Go("HandB"); var c2 = EventFields.Go("HandC");
        // While HandA's action runs, HandB is refused, so onRandomAction fires only once.
        m.TryRandomAction(a);
        m.TryRandomAction(b);
        Assert.Equal(1, actions);
        Host.Run(0.5f);
        // Mid-motion, x moves within the 0.1 range (the bounds allow up to 0.2), x rotation is
        // positive, and y stays at its rest value 1.
        Assert.InRange(Mathf.Abs(bone.localPosition.x), 0.001f, 0.2f);
        Assert.InRange(bone.localEulerAngles.x, 0.01f, 40f);
        Assert.Equal(1f, bone.localPosition.y, 4);
        // By 2.1 s, past two repeats of 0.5 s, the bone is back at rest and the component is
        // disabled again.
        Host.Run(1.6f);
        Assert.Equal(new Vector3(0, 1, 0), bone.localPosition);
        Assert.False(m.enabled);
        m.TryRandomAction(b);
        Assert.Equal(2, actions);
        // With trigger randomisation at min = max = 2, c2's first call only counts, and its second
        // call starts the action.
        m.ReleaseAction(b);
        m.useTriggerRandom = true; m.minTriggerCount = 2; m.maxTriggerCount = 2;
        m.TryRandomAction(c2);
        Assert.Equal(2, actions);
        m.TryRandomAction(c2);
        Assert.Equal(3, actions);
        Assert.Single(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("shake"));
    }

    [Fact]
    public void AvatarBoneRandomMoverLetsAnotherCallerInAfterAShortMotion()
    {
        Host.Reset();
        var preset = new AvatarBoneRandomMover.Preset { presetName = "nod", moveRange = new Vector3(0.1f, 0, 0) };
        int actions = 0;
        var m = Scene.Add<AvatarBoneRandomMover>(c => { c.targetBones.Add(EventFields.Go("Bone").transform); c.presets.Add(preset); c.repeatCount = 1; c.duration = 0.2f; c.onRandomAction.AddListener(() => actions++); });
        Host.Step();
        m.ApplyPresetByName("nod");
        m.TryRandomAction(EventFields.Go("HandA"));
        // A single 0.2 s repeat ends well within 2 s, and HandB is then accepted without HandA
        // being released.
        Host.Run(2f);
        Assert.False(m.enabled);
        m.TryRandomAction(EventFields.Go("HandB"));
        Assert.Equal(2, actions);
    }

    [Fact]
    public void SimpleBoneRandomMoverRunsPresetCyclesAndSnapsBack()
    {
        Host.Reset();
        Random.InitState(2);
        var bone = EventFields.Go("Bone").transform;
        var preset = new SimpleBoneRandomMover.Preset { presetName = "bob", moveRange = new Vector3(0, 0.1f, 0) };
        int actions = 0;
        var m = Scene.Add<SimpleBoneRandomMover>(c => { c.targetBones.Add(bone); c.presets.Add(preset); c.repeatCount = 1; c.duration = 0.5f; c.onRandomAction.AddListener(() => actions++); });
        m.ApplyPresetByName("bob");
        Assert.Equal("bob", m.currentPresetName);
        // Activate starts the cycle directly, without a caller object.
        m.Activate();
        Host.Run(0.5f);
        Assert.InRange(Mathf.Abs(bone.localPosition.y), 0.001f, 0.2f);
        // The yaw set mid-motion survives the snap-back, because the snap-back restores only the
        // position to zero.
        bone.localRotation = Quaternion.Euler(0, 30, 0);
        Host.Run(0.6f);
        Assert.Equal(Vector3.zero, bone.localPosition);
        Assert.Equal(30f, bone.localEulerAngles.y, 2);
        m.Activate();
        Host.Run(0.3f);
        // Applying a new preset mid-run returns the bone to zero at once; each of the two Activate
        // calls counted one action.
        m.ApplyPreset(new SimpleBoneRandomMover.Preset());
        Assert.Equal(Vector3.zero, bone.localPosition);
        Assert.Equal(2, actions);
    }

    [Fact]
    public void LayerOverrideApplierOverwritesHierarchyLayersNowAndWithRetries()
    {
        Host.Reset();
        var root = EventFields.Go("Root"); var child = EventFields.Go("Child", false); var leaf = EventFields.Go("Leaf");
        child.transform.SetParent(root.transform); leaf.transform.SetParent(child.transform);
        int applied = 0;
        var l = Scene.Add<LayerOverrideApplier>(c => { Scene.Set(c, "targetRoot", root); Scene.Set(c, "layerIndex", 4); Scene.Set(c, "enableDebugLog", true); c.OnApplied.AddListener(() => applied++); });
        // ApplyNow writes layer 4 to the root and to each descendant.
        l.ApplyNow();
        Assert.True(root.layer == 4 && child.layer == 4 && leaf.layer == 4);
        l.SetLayerName("UI");
        leaf.layer = 9;
        // UI resolves to layer 5; the delayed apply hasn't run at 0.03 s, so the hand-set leaf
        // layer 9 is still there.
        l.ApplyWithConfiguredDelay();
        Host.Run(0.03f);
        Assert.Equal(9, leaf.layer);
        Host.Run(0.2f);
        Assert.True(root.layer == 5 && leaf.layer == 5);
        // One call came from ApplyNow, and the other three came from the delayed apply and its
        // retries.
        Assert.Equal(4, applied);
        l.SetLayerName("NoSuchLayer");
        // An unknown layer name leaves the layers as they are and logs a warning naming it.
        l.ApplyNow();
        Assert.Equal(5, leaf.layer);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("NoSuchLayer"));
    }

    [Fact]
    public void AnimationEventUnityRelayExtendedHonoursFireOnceAndCooldown()
    {
        Host.Reset();
        var log = new List<string>();
        AnimationEventUnityRelayExtended.NamedEvent E(string key, bool once)
        {
            // Each entry logs its own key when invoked; "hit" overrides the default so that it
            // fires only once.
            var e = new AnimationEventUnityRelayExtended.NamedEvent { key = key, overrideFireOnce = once, fireOnce = once, onInvoke = new UnityEngine.Events.UnityEvent() };
            e.onInvoke.AddListener(() => log.Add(key));
            return e;
        }
        var r = Scene.Add<AnimationEventUnityRelayExtended>(c => { Scene.Set(c, "events", new[] { E("step", false), E("hit", true) }); Scene.Set(c, "defaultCooldownSeconds", 0.5f); });
        Host.Step();
        // Trace: the first Invoke0 logs "step" and the second falls inside the 0.5 s cooldown; the
        // first "hit" logs and the second is refused; Invoke5 has no entry, so nothing happens.
        r.Invoke0(); r.Invoke0();
        r.InvokeByKey("hit"); r.InvokeByKey("hit");
        r.Invoke5();
        Assert.Equal(new[] { "step", "hit" }, log);
        Host.Run(0.6f);
        // After the cooldown, Invoke0 logs "step" again, but Invoke1 ("hit") has already fired
        // once and is skipped.
        r.Invoke0(); r.Invoke1();
        r.ResetAllFiredFlags();
        Host.Run(0.6f);
        Host.Set(r, "fallbackInvokeAllIfKeyNotFound", true);
        // With fired flags reset and the fallback on, an unknown key invokes every entry, adding
        // "step" and "hit".
        r.InvokeByKey("unknown");
        Assert.Equal(new[] { "step", "hit", "step", "step", "hit" }, log);
    }

    [Fact]
    public void DelayedUnityEventNofungusRunsStepsOnRealTimeInOrder()
    {
        Host.Reset();
        // Time runs at half speed, but the step delays are expected in real seconds.
        Time.timeScale = 0.5f;
        var logger = Scene.Add<TriggerLoggerSafe>();
        DelayedUnityEventNofungus.DelayedEvent Step(float delay, string text)
        {
            var e = new DelayedUnityEventNofungus.DelayedEvent { delaySeconds = delay };
            // Steps with text get a persistent OutputLog listener; the runtime-only listener on
            // the third step is never logged, as the check at 337 confirms.
            if (text != null) e.onInvoke.HostAddPersistentListener(logger, "OutputLog", text);
            else e.onInvoke.AddListener(() => Debug.Log("runtime-only"));
            return e;
        }
        var life = new List<string>();
        var d = Scene.Add<DelayedUnityEventNofungus>(c =>
        {
            // The second step has a negative delay, so "b" appears together with "a" at about 0.5
            // s.
            Scene.Set(c, "events", new List<DelayedUnityEventNofungus.DelayedEvent> { Step(0.5f, "a"), Step(-1f, "b"), Step(0.5f, null) });
            c.onSequenceStarted.AddListener(() => life.Add("started"));
            c.onSequenceCompleted.AddListener(() => life.Add("completed"));
            c.onSequenceStopped.AddListener(() => life.Add("stopped"));
        });
        d.StartSequence();
        Host.Run(0.4f);
        Assert.DoesNotContain("[TriggerLoggerSafe] a", Host.Log);
        Host.Run(0.2f);
        Assert.Contains("[TriggerLoggerSafe] b", Host.Log);
        Host.Run(0.6f);
        Assert.DoesNotContain("runtime-only", Host.Log);
        // The second run is cut off at 0.2 s, before a's 0.5 s delay, by a restart that reports
        // stopped and then started. "a" then comes once from InvokeAllImmediately and once from
        // the restarted run, for three in total.
        d.StartSequence();
        Host.Run(0.2f);
        d.StartSequence();
        d.InvokeAllImmediately();
        Host.Run(1.2f);
        Assert.Equal(new[] { "started", "completed", "started", "stopped", "started", "completed" }, life);
        Assert.Equal(3, Host.Log.FindAll(l => l == "[TriggerLoggerSafe] a").Count);
    }

    [Fact]
    public void DelayedUnityEventNofungusStartsAgainAfterTheObjectWasDeactivatedMidSequence()
    {
        Host.Reset();
        int started = 0;
        var d = Scene.Add<DelayedUnityEventNofungus>(c =>
        {
            Scene.Set(c, "events", new List<DelayedUnityEventNofungus.DelayedEvent> { new DelayedUnityEventNofungus.DelayedEvent { delaySeconds = 1f } });
            // With neither stop-on-disable nor restart-if-running set, deactivating mid-sequence
            // still has to allow a fresh start that counts as a second start.
            Scene.Set(c, "stopOnDisable", false); Scene.Set(c, "restartIfRunning", false);
            c.onSequenceStarted.AddListener(() => started++);
        });
        d.StartSequence();
        Host.Step();
        d.gameObject.SetActive(false);
        d.gameObject.SetActive(true);
        d.StartSequence();
        Assert.Equal(2, started);
    }
}
