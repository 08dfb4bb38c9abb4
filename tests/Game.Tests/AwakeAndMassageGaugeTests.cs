/*
 * Exercises four gauge components. A singleton awake gauge clamps, decays and raises a max-reached
 * event. A massage gauge moves toward preset targets and fires threshold events. A threshold
 * controller applies crossing and once-only rules, and an accessor stores per-tag sensitivities.
 * Each test resets the host first, and the expected values treat Host.Run's argument as seconds.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class AwakeAndMassageGaugeTests
{
    [Fact]
    public void AwakeGaugeManagerClampsDecaysAndFiresAtMaxOncePerReach()
    {
        Host.Reset();
        List<string> log = null;
        // The listener is attached inside setup, so it is in place before start-up. Decay is set
        // to 10 per second but stays off until enableAutoDecrease is switched on.
        var g = Scene.Add<AwakeGaugeManager>(c => { Scene.Set(c, "decreasePerSecond", 10f); log = EventFields.Listen(c, "onMaxValueReached"); });
        var dup = Scene.Add<AwakeGaugeManager>();
        Host.Step();
        // The second AwakeGaugeManager is removed and the first stays Instance; == null goes
        // through Unity's overloaded check for destroyed objects.
        Assert.True(dup == null);
        Assert.Same(g, AwakeGaugeManager.Instance);
        // Adding 150 clamps at 100, and the max event appears only after the following step.
        g.Add(150f);
        Assert.Equal(100f, g.GetValue());
        Host.Step();
        Assert.Single(log);
        Host.Set(g, "enableAutoDecrease", true);
        Host.Run(1f);
        // 100 minus 10 per second over 1 second gives about 90.
        Assert.InRange(g.GetValue(), 89f, 91f);
        g.Add(-500f);
        Host.Run(0.5f);
        Assert.Equal(0f, g.GetValue());
        // Each +40 pushes the gauge up from 0 while decay pulls it down, and it clamps at 100 on
        // the third add. Staying at the max on the later adds does not fire again, so the count
        // moves from 1 to just 2.
        for (int i = 0; i < 5; i++) { g.Add(40f); Host.Step(); } // reached while decreasing: once
        Assert.Equal(2, log.Count);
    }

    [Fact]
    public void VRMassageGaugeControllerMovesToPresetTargetAndFiresThresholds()
    {
        Host.Reset();
        int hits = 0;
        var th = new ThresholdEvent { threshold = 30f, onThresholdReached = new UnityEvent() };
        th.onThresholdReached.AddListener(() => hits++);
        var g = Scene.Add<VRMassageGaugeController>(c => c.thresholdEvents = new List<ThresholdEvent> { th });
        var preset = ScriptableObject.CreateInstance<GaugeDeltaPreset>();
        preset.sensitivityDelta = 80f; preset.gaugeSpeed = 100f;
        // The preset moves the target +80 at 100 per second, so about 20 after 0.2 seconds and the
        // full 80 a second later.
        g.AddGaugeByPreset(preset);
        Host.Run(0.2f);
        Assert.InRange(g.GetValue(), 15f, 25f);
        Assert.Equal(0, hits);
        Host.Run(1f);
        Assert.Equal(80f, g.GetValue(), 3);
        // The second preset would aim past 100 and is clamped. The 30 threshold fired once in all,
        // on the first climb.
        g.AddGaugeByPreset(preset);
        Host.Run(1f);
        Assert.Equal(100f, g.GetValue(), 3);
        Assert.Equal(1, hits);
        g.ResetAwake();
        Assert.Equal(0f, g.GetValue());
        // A null preset is logged as a warning instead of throwing.
        g.AddGaugeByPreset(null);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
    }

    [Fact]
    public void ThresholdEventControllerFiresOnCrossingsAndOnceUntilReset()
    {
        Host.Reset();
        int hits = 0;
        var t = Scene.Add<ThresholdEventController>(c => { c.triggerOnlyOnce = false; c.enableDebugLog = false; });
        t.onThresholdReached.AddListener(() => hits++);
        // One rising and one falling crossing are counted while triggerOnlyOnIncrease is off,
        // giving 2.
        t.CheckAndTrigger(10f); t.CheckAndTrigger(30f); t.CheckAndTrigger(40f); t.CheckAndTrigger(20f);
        Assert.Equal(2, hits);
        t.triggerOnlyOnIncrease = true;
        // With increase-only on, 20 to 35 counts and 35 to 10 does not.
        t.CheckAndTrigger(35f); t.CheckAndTrigger(10f);
        Assert.Equal(3, hits);
        t.triggerOnlyOnce = true;
        // Once-only blocks the 10 to 50 crossing until ResetThreshold, after which the same value
        // fires.
        t.CheckAndTrigger(50f);
        Assert.Equal(3, hits);
        t.ResetThreshold();
        t.CheckAndTrigger(50f);
        Assert.Equal(4, hits);
    }

    [Fact]
    public void VRMassageGaugePublicAccessorClampsAndAddsUnknownTags()
    {
        Host.Reset();
        var a = Scene.Add<VRMassageGaugePublicAccessor>();
        // An unknown tag reads 0. Setting a tag adds it, negatives clamp to 0, and setting Head
        // again updates it in place, so only two entries exist.
        Assert.Equal(0f, a.GetSensitivity("Head"));
        a.SetSensitivity("Head", 150f);
        a.SetSensitivity("Hand", -5f);
        a.SetSensitivity("Head", 40f);
        Assert.Equal(40f, a.GetSensitivity("Head"));
        Assert.Equal(0f, a.GetSensitivity("Hand"));
        Assert.Equal(2, a.sensitivityList.Count);
    }
}
