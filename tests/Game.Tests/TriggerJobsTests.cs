/*
 * Tests components that turn motion or repeated calls into UnityEvents: a per-frame local axis
 * delta watcher, a scrub accumulator that emits one call per step of travel, a piston threshold
 * with a direction, activation change events, a random trigger that fires once per cycle, and a
 * toggler with inverted targets. Movement tests set localPosition and then call Host.Step, so each
 * frame's delta is the difference between consecutive values in the array.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class TriggerJobsTests
{
    [Fact]
    public void LocalAxisDeltaThresholdWatcherFiresOnFastFramesOnly()
    {
        Host.Reset();
        var t = Scene.Add<LocalAxisDeltaThresholdWatcher>(c => { Scene.Set(c, "watchAxis", LocalAxisDeltaThresholdWatcher.Axis.Y); Scene.Set(c, "deltaThreshold", 0.05f); });
        int hits = 0;
        t.onDeltaThresholdExceeded.AddListener(() => hits++);
        // This first step records the starting position as the baseline.
        Host.Step();
        // The Y deltas are 0.01, 0.01, 0.08, about -0.05 and 0. Only the 0.08 rise and the roughly
        // 0.05 drop count, so the size of the change is compared and the threshold value itself is
        // included.
        foreach (var y in new[] { 0.01f, 0.02f, 0.1f, 0.05f, 0.05f })
        {
            t.transform.localPosition = new Vector3(5f, y, 0f);
            Host.Step();
        }
        Assert.Equal(2, hits);
        // A move made while disabled must not fire after re-enabling, so the baseline is taken
        // again.
        t.enabled = false;
        t.transform.localPosition = new Vector3(0, 3f, 0);
        t.enabled = true;
        Host.Step();
        Assert.Equal(2, hits);
    }

    [Fact]
    public void LocalScrubAccumulatorEmitsOneCallPerStepOfTravel()
    {
        Host.Reset();
        var steps = new List<float>();
        var s = Scene.Add<LocalScrubAccumulator>(c => { Scene.Set(c, "distanceStep", 0.1f); Scene.Set(c, "deadzone", 0.01f); });
        s.onStepReached.AddListener(steps.Add);
        Host.Step();
        // Of the Z moves, 0.005 and 0.005 fall inside the 0.01 deadzone and are ignored. The move
        // of about 0.25 yields two steps, and the move of 0.1 back yields one more, so travel in
        // either direction adds up. Each call reports the 0.1 step size.
        foreach (var z in new[] { 0.005f, 0.255f, 0.155f, 0.16f })
        {
            s.transform.localPosition = new Vector3(0, 0, z);
            Host.Step();
        }
        Assert.Equal(new[] { 0.1f, 0.1f, 0.1f }, steps);
        // After ResetAccumulator, a jump of about 5 units in one step emits nothing.
        s.ResetAccumulator();
        s.transform.localPosition = new Vector3(0, 0, 5f);
        Host.Step();
        Assert.Equal(3, steps.Count);
    }

    [Fact]
    public void PistonEventTriggerFiresOnCrossingInItsDirection()
    {
        Host.Reset();
        int hits = 0;
        var p = Scene.Add<PistonEventTrigger>(c => Scene.Set(c, "threshold", 0.9f));
        p.onTriggerFired.AddListener(() => hits++);
        // Positive direction: 0.95 crosses 0.9 upward, 0.98 stays above, 0.2 falls back, and 0.91
        // crosses again, for two hits.
        foreach (var v in new[] { 0.5f, 0.95f, 0.98f, 0.2f, 0.91f }) p.Evaluate(v);
        Assert.Equal(2, hits);
        // Negative fires on the fall from 0.91 to 0.1.
        Host.Set(p, "direction", PistonEventTrigger.TriggerDirection.Negative);
        p.Evaluate(0.1f);
        Assert.Equal(3, hits);
        // Once fireOnlyOnce is set, the rise to 1 is ignored until ResetTrigger. After that, 0.5
        // followed by 1 fires once more.
        Host.Set(p, "direction", PistonEventTrigger.TriggerDirection.Both);
        Host.Set(p, "fireOnlyOnce", true);
        p.Evaluate(1f);
        Assert.Equal(3, hits);
        p.ResetTrigger();
        p.Evaluate(0.5f); p.Evaluate(1f);
        Assert.Equal(4, hits);
    }

    [Fact]
    public void OnActiveStateUnityEventTriggerFiresOnActivationChanges()
    {
        Host.Reset();
        var log = new List<string>();
        var t = Scene.Add<OnActiveStateUnityEventTrigger>(c =>
        {
            // Both also fires on the first enable at creation, which gives the leading "on". After
            // the switch to OnDisableOnly, the final re-activation adds nothing.
            c.triggerTiming = OnActiveStateUnityEventTrigger.TriggerTiming.Both;
            c.onEnabledOnce.AddListener(() => log.Add("on"));
            c.onDisabledOnce.AddListener(() => log.Add("off"));
        });
        t.gameObject.SetActive(false);
        t.gameObject.SetActive(true);
        t.triggerTiming = OnActiveStateUnityEventTrigger.TriggerTiming.OnDisableOnly;
        t.gameObject.SetActive(false);
        t.gameObject.SetActive(true);
        Assert.Equal(new[] { "on", "off", "on", "off" }, log);
    }

    [Fact]
    public void RandomIntervalEventTriggerFiresOncePerCycleNeverBackToBack()
    {
        Host.Reset();
        // A fixed seed keeps the random picks repeatable from run to run.
        Random.InitState(3);
        var fired = new List<int>();
        int call = 0;
        var t = Scene.Add<RandomIntervalEventTrigger>(c => { Scene.Set(c, "callsPerCycle", 3); Scene.Set(c, "minIntervalBetweenFires", 1); EventFields.Ev(c, "onFireEvent").AddListener(() => fired.Add(call)); });
        // Sixty calls at 3 per cycle make 20 cycles with exactly one fire inside each cycle's call
        // range. With a minimum interval of 1, consecutive fires are at least 2 calls apart.
        for (call = 0; call < 60; call++) t.TriggerEvent();
        Assert.Equal(20, fired.Count);
        for (int i = 0; i < 20; i++) Assert.InRange(fired[i], i * 3, i * 3 + 2);
        for (int i = 1; i < 20; i++) Assert.True(fired[i] - fired[i - 1] >= 2);
        // An interval of 5 with the other settings at default is rejected: an error is logged and
        // the component disables itself.
        var bad = Scene.Add<RandomIntervalEventTrigger>(c => Scene.Set(c, "minIntervalBetweenFires", 5));
        Assert.False(bad.enabled);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Error);
    }

    [Fact]
    public void GameObjectTogglerFlipsTargetsWithInvertedOnes()
    {
        Host.Reset();
        var a = EventFields.Go("a"); var b = EventFields.Go("b");
        // The middle entry has no target and must be skipped. The first Toggle turns a off and b,
        // which is inverted, on.
        var t = Scene.Add<GameObjectToggler>(c => Scene.Set(c, "targets", new List<GameObjectToggler.ToggleTarget>
        {
            new GameObjectToggler.ToggleTarget { target = a }, new GameObjectToggler.ToggleTarget(), new GameObjectToggler.ToggleTarget { target = b, invertToggle = true }
        }));
        int toggles = 0;
        t.OnToggle.AddListener(() => toggles++);
        t.Toggle();
        Assert.False(a.activeSelf); Assert.True(b.activeSelf);
        t.Toggle();
        Assert.True(a.activeSelf); Assert.False(b.activeSelf);
        // After ForceOff, the next Toggle gives a on and b off. OnToggle counts only the three
        // Toggle calls.
        t.ForceOff();
        t.Toggle();
        Assert.True(a.activeSelf); Assert.False(b.activeSelf);
        Assert.Equal(3, toggles);
    }

    [Fact]
    public void GameObjectTogglerFirstToggleFlipsWhenTheFirstTargetIsInverted()
    {
        Host.Reset();
        var a = EventFields.Go("a", false); var b = EventFields.Go("b");
        var t = Scene.Add<GameObjectToggler>(c => Scene.Set(c, "targets", new List<GameObjectToggler.ToggleTarget>
        {
            new GameObjectToggler.ToggleTarget { target = a, invertToggle = true }, new GameObjectToggler.ToggleTarget { target = b }
        }));
        // Even with the first target inverted and inactive, the first Toggle flips each target
        // from its current state.
        t.Toggle();
        Assert.True(a.activeSelf); Assert.False(b.activeSelf);
    }
}
