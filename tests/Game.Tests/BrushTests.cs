/*
 * Tests components that compare a brush level from point accumulators with a touched body's level.
 * Contact drives awaken gauges, point rates and particle sets, or pulses an Animator float. A
 * touch is a tagged sphere collider at the origin; the layer mask -1 lets the overlap checks see
 * it. Moving the sphere to x=5 ends contact, and changing its tag changes which accumulator entry
 * it matches.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class BrushTests
{
    /// <summary>
    /// The tag decides which accumulator entry matches; the collider sits at the origin, where the
    /// components look for overlaps.
    /// </summary>
    static GameObject Finger(string tag)
    {
        var f = new GameObject("Finger") { tag = tag };
        f.AddComponent<SphereCollider>().radius = 0.05f;
        return f;
    }

    static ParticleSystem Fx(string name) => new GameObject(name).AddComponent<ParticleSystem>();

    static MultiTagOverlapPointAccumulatorSimple Simple(params (string tag, int lv)[] tags)
    {
        var cfgs = new MultiTagOverlapPointAccumulatorSimple.TagPointConfig[tags.Length];
        for (int i = 0; i < tags.Length; i++)
            cfgs[i] = new MultiTagOverlapPointAccumulatorSimple.TagPointConfig { targetTag = tags[i].tag, bodyLevel = tags[i].lv };
        // A mask of -1 sets every bit, so colliders on any layer count.
        return Scene.Add<MultiTagOverlapPointAccumulatorSimple>(x => { x.tagConfigs = cfgs; Host.Set(x, "targetLayer", (LayerMask)(-1)); });
    }

    [Fact]
    public void BrushLevelCoordinator_ScalesAwakenAndPointsByBrushVersusBodyLevel()
    {
        Host.Reset();
        var acc = Scene.Add<MultiTagOverlapPointAccumulator>(x => x.tagConfigs = new List<MultiTagOverlapPointAccumulator.TagPointConfig>
        {
            new MultiTagOverlapPointAccumulator.TagPointConfig { targetTag = "Low", requiredLevel = 1 },
            new MultiTagOverlapPointAccumulator.TagPointConfig { targetTag = "High", requiredLevel = 2 },
        });
        var low = Fx("Lower");
        var high = Fx("Higher");
        var rel = new List<BrushLevelCoordinator.LevelRelation>();
        int max = 0;
        var c = Scene.Add<BrushLevelCoordinator>(x =>
        {
            Host.Set(x, "accumulator", acc);
            Host.Set(x, "targetLayer", (LayerMask)(-1));
            Host.Set(x, "particlesLower", new List<ParticleSystem> { low });
            // A null in the higher particle list must be tolerated when particles are switched.
            Host.Set(x, "particlesHigher", new List<ParticleSystem> { high, null });
            Host.Get<UnityEvent<BrushLevelCoordinator.LevelRelation>>(x, "onRelationChanged").AddListener(rel.Add);
            Host.Get<UnityEvent>(x, "onAwakenMax").AddListener(() => max++);
        });
        Host.Step();
        var finger = Finger("High");
        Host.Run(1f);
        // A High touch needs level 2 against brush level 1, so the brush is lower and the gauge
        // grows at a quarter rate: 2.5 over 1 s implies a base of 10 per second.
        Assert.Equal(2.5f, Host.Get<float>(c, "awakenCurrent"), 1);   // lower brush: x0.25
        Assert.True(low.isPlaying);
        // The High entry's point rate is 5, half of the untouched rate 10 seen at 434.
        Assert.Equal(5f, acc.tagConfigs[1].pointIncreaseRate);
        acc.AddPoint("Low", 100f);    // brush Lv2
        finger.tag = "Low";
        Host.Run(1f);
        Assert.Equal(BrushLevelCoordinator.LevelRelation.BrushHigher, rel[rel.Count - 1]);
        // Low needs level 1 against brush level 2, so the brush is higher: the point rate triples
        // to 30, and the gauge gains about 10×5 = 50 on top of 2.5.
        Assert.Equal(30f, acc.tagConfigs[0].pointIncreaseRate);
        Assert.InRange(Host.Get<float>(c, "awakenCurrent"), 50f, 53f); // higher brush: x5
        Assert.True(high.isPlaying);
        Assert.False(low.isPlaying);
        Host.Run(1f);
        // The gauge caps at 100 and onAwakenMax fires once.
        Assert.Equal(100f, Host.Get<float>(c, "awakenCurrent"));
        Assert.Equal(1, max);
        finger.transform.position = new Vector3(5f, 0f, 0f);
        Host.Step();
        // With no contact, the relation reports None, the rate returns to 10 and the higher
        // particles stop.
        Assert.Equal(BrushLevelCoordinator.LevelRelation.None, rel[rel.Count - 1]);
        Assert.Equal(10f, acc.tagConfigs[0].pointIncreaseRate);
        Assert.False(high.isPlaying);
        // Resetting to the maximum fires onAwakenMax again.
        c.ResetAwakenTo(100f);
        Assert.Equal(2, max);
    }

    [Fact]
    public void BrushLevelCoordinator3Way_FillsAwakenOnContactAndPicksParticlesByLevel()
    {
        Host.Reset();
        var acc = Simple(("A", 1), ("B", 3));
        var low = Fx("Lower");
        var high = Fx("Higher");
        var rel = new List<BrushLevelCoordinator3Way.LevelRelation>();
        var levels = new List<int>();
        int max = 0, maxLv = 0;
        var c = Scene.Add<BrushLevelCoordinator3Way>(x =>
        {
            Host.Set(x, "accumulator", acc);
            Host.Set(x, "maxBrushLevel", 2);
            Host.Set(x, "awakenBaseIncreaseRate", 20f);
            Host.Set(x, "particlesLower", new List<ParticleSystem> { low });
            Host.Set(x, "particlesHigher", new List<ParticleSystem> { high });
            Host.Get<UnityEvent<BrushLevelCoordinator3Way.LevelRelation>>(x, "onRelationChanged").AddListener(rel.Add);
            Host.Get<UnityEvent<int>>(x, "onBrushLevelChanged").AddListener(levels.Add);
            Host.Get<UnityEvent>(x, "onAwakenMax").AddListener(() => max++);
            Host.Get<UnityEvent>(x, "onMaxBrushLevelReached").AddListener(() => maxLv++);
        });
        Host.Step();
        var finger = Finger("B");
        Host.Run(1f);
        // Body level 3 against brush level 1 is lower, and after 1 s the gauge shows the base rate
        // of 20 per second, to 0 decimals.
        Assert.Equal(20f, c.GetCurrentAwaken100(), 0);
        Assert.True(low.isPlaying);
        acc.AddPoint("A", 100f);      // brush Lv2 = max
        finger.tag = "A";
        Host.Run(0.1f);
        // Adding points raises the brush through levels 1 and 2; reaching maxBrushLevel 2 fires
        // onMaxBrushLevelReached once.
        Assert.Equal(new[] { 1, 2 }, levels);
        Assert.Equal(1, maxLv);
        Assert.Equal(100f, c.GetCurrentAwaken100());   // contact at max level fills the gauge
        Assert.Equal(1, max);
        Assert.True(high.isPlaying);
        Assert.False(low.isPlaying);
        finger.transform.position = new Vector3(5f, 0f, 0f);
        Host.Run(1.5f);               // the level-up bonus drains 30 over 1 s
        Assert.InRange(c.GetCurrentAwaken100(), 70f, 76f);
        Assert.False(high.isPlaying);
        // Contact went from lower (tag B) to higher (tag A, brush at max) and then to None when
        // the finger moved away.
        Assert.Equal(new[] { BrushLevelCoordinator3Way.LevelRelation.BrushLower, BrushLevelCoordinator3Way.LevelRelation.BrushHigher,
            BrushLevelCoordinator3Way.LevelRelation.None }, rel);
        c.ResetAwakenTo(100f);
        Assert.Equal(2, max);
    }

    [Fact]
    public void TouchAnimatorFloatByAccumulatorWithTagsAndPulse_PulsesTheFloatWhileTouched()
    {
        Host.Reset();
        var acc = Simple(("A", 1));
        var a = Animators.Anim("TouchValue");
        var log = new List<string>();
        var touch = new List<bool>();
        var p = Scene.Add<TouchAnimatorFloatByAccumulatorWithTagsAndPulse>(x =>
        {
            Host.Set(x, "accumulator", acc);
            Host.Set(x, "targetAnimator", a);
            // An interval of 0 evaluates touches every frame; the fall speed is 4 units per
            // second.
            Host.Set(x, "evaluateInterval", 0f);
            Host.Set(x, "fallSpeedPerSec", 4f);
            Host.Get<UnityEvent>(x, "onRiseStarted").AddListener(() => log.Add("rise"));
            Host.Get<UnityEvent>(x, "onTargetReached").AddListener(() => log.Add("top"));
            Host.Get<UnityEvent>(x, "onPostReachHoldFinished").AddListener(() => log.Add("hold"));
            Host.Get<UnityEvent>(x, "onRetriggerDelayStarted").AddListener(() => log.Add("wait"));
            Host.Get<UnityEvent<bool>>(x, "onTouchAnyActiveChanged").AddListener(touch.Add);
        });
        Host.Step();
        Finger("A");
        Host.Run(0.3f);
        Assert.Equal(new[] { "rise" }, log);
        // Touch starts the rise, and after 0.3 s the float is only part of the way up.
        Assert.InRange(a.GetFloat("TouchValue"), 0.01f, 0.3f);
        Host.Run(0.5f);
        Assert.Equal(new[] { "rise", "top" }, log);
        Assert.Equal(1f, a.GetFloat("TouchValue"));
        Host.Run(0.3f);
        Assert.Equal(new[] { "rise", "top", "hold" }, log);
        // After the hold, the float falls at 4 per second from 1, landing between 0.5 and 0.95
        // here.
        Assert.InRange(a.GetFloat("TouchValue"), 0.5f, 0.95f);
        Host.Run(0.3f);
        Assert.Equal(new[] { "rise", "top", "hold", "wait" }, log);
        // Once it is back at 0, the retrigger delay starts before another rise.
        Assert.Equal(0f, a.GetFloat("TouchValue"));
        Host.Run(0.5f);
        // With the finger still touching, the delay ends in a new rise.
        Assert.Equal("rise", log[log.Count - 1]);
        p.SetUseWatchedTags(true);
        // Spaces are trimmed and empty entries are ignored, so the watch list holds only B and the
        // A finger stops counting.
        p.SetWatchedTagsCSV(" B ,, ");    // A no longer counts
        Host.Run(0.5f);
        Assert.Equal(0f, a.GetFloat("TouchValue"));
        // The touch state is reported off, then on, then off once the filter excludes the A
        // finger.
        Assert.Equal(new[] { false, true, false }, touch);
    }
}
