/*
 * Covers the awaken-gauge feeders and the tag accumulators that work from physics overlaps.
 * Contact, overlap-memory, box and sphere feeders add to a BrushLevelCoordinator3Way. Beside them
 * sit a tag-triggered event relay, a debug resetter, level and penalty rules, and an auto riser.
 * Bodies are small box colliders placed at the origin, or moved far away to end contact. The host
 * runs for spans of seconds so per-second rates can be checked against ranges.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class AwakenGaugeTests
{
    /// <summary>
    /// Layer 8 is the layer the feeders watch in these tests; bodies on layer 0 act as non-matching
    /// controls.
    /// </summary>
    static GameObject Body(Vector3 pos, int layer = 8, string tag = null, float size = 0.2f)
    {
        var go = new GameObject("Body") { layer = layer };
        if (tag != null) go.tag = tag;
        go.transform.position = pos;
        go.AddComponent<BoxCollider>().size = Vector3.one * size;
        return go;
    }

    /// <summary>
    /// Far enough from every detector here that moving a body to it ends its contact.
    /// </summary>
    static readonly Vector3 Far = new Vector3(50, 0, 0);

    /// <summary>
    /// The accumulator field is set even when null, so a coordinator can be built with or without
    /// one.
    /// </summary>
    static BrushLevelCoordinator3Way Coord(MultiTagOverlapPointAccumulatorSimple acc = null) =>
        Scene.Add<BrushLevelCoordinator3Way>(c => Scene.Set(c, "accumulator", acc));

    [Fact]
    public void AwakenOnLayerContactAddsOnEnterAndPerSecondForLayerContacts()
    {
        Host.Reset();
        var coord = Coord();
        Scene.Add<AwakenOnLayerContact>(c =>
        {
            // 1 << 8 sets bit 8 of the mask, so only layer 8 bodies count.
            Scene.Set(c, "coordinator", coord); Scene.Set(c, "contactLayers", (LayerMask)(1 << 8));
            Scene.Set(c, "addOnEnter", 5f); Scene.Set(c, "addPerSecond", 10f);
            // A trigger collider plus a Rigidbody lets the feeder receive trigger callbacks from
            // plain body colliders.
            c.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            c.gameObject.AddComponent<Rigidbody>();
        });
        // This layer-0 body overlaps the feeder but adds nothing over half a second.
        Body(Vector3.zero, layer: 0);
        Host.Run(0.5f);
        Assert.Equal(0f, coord.GetCurrentAwaken100());
        var hand = Body(Vector3.zero);
        Host.Run(1f);
        // 5 on enter plus 10 per second for 1 second gives about 15.
        Assert.InRange(coord.GetCurrentAwaken100(), 14.5f, 15.2f);
        hand.transform.position = Far;
        Host.Run(0.1f);
        float left = coord.GetCurrentAwaken100();
        Host.Run(1f);
        // Once the hand has left, the value stays put, with neither further per-second adds nor
        // decay.
        Assert.Equal(left, coord.GetCurrentAwaken100());
    }

    [Fact]
    public void AwakenOnLayerOverlapAddsOncePerNewContactAndRemembersContacts()
    {
        Host.Reset();
        var coord = Coord();
        // The watched collider is 1 unit wide, so bodies at plus or minus 0.3 overlap it.
        var watched = Body(Vector3.zero, layer: 0, size: 1f).GetComponent<Collider>();
        Scene.Add<AwakenOnLayerOverlap>(c =>
        {
            Scene.Set(c, "coordinator", coord); Scene.Set(c, "watchedColliders", new List<Collider> { watched });
            Scene.Set(c, "contactLayers", (LayerMask)(1 << 8)); Scene.Set(c, "addOnEnter", 5f);
        });
        var a = Body(new Vector3(0.3f, 0, 0));
        Host.Run(0.5f);
        // One new contact adds 5 once, not every frame of the half second.
        Assert.Equal(5f, coord.GetCurrentAwaken100());
        // The feeder keeps current contacts in a memory component on the watched collider.
        var memory = watched.GetComponent<AwakenOnLayerOverlapMemory>();
        Assert.Contains(a.GetComponent<Collider>(), memory.previous);
        Body(new Vector3(-0.3f, 0, 0));
        Host.Run(0.1f);
        Assert.Equal(10f, coord.GetCurrentAwaken100());
        Assert.Equal(2, memory.previous.Count);
        a.transform.position = Far;
        Host.Run(0.1f);
        // Leaving removes a from memory, so its return counts as a new contact and adds another 5,
        // giving 15.
        Assert.Single(memory.previous);
        a.transform.position = Vector3.zero;
        Host.Run(0.1f);
        Assert.Equal(15f, coord.GetCurrentAwaken100());
    }

    [Fact]
    public void AwakenOnLayerOverlapBoxArmsWhenClearAndLocksEnterUntilExitAndCooldown()
    {
        Host.Reset();
        var coord = Coord();
        int enters = 0;
        var box = Scene.Add<AwakenOnLayerOverlapBox>(c =>
        {
            Scene.Set(c, "coordinator", coord);
            c.boxHalfExtents = Vector3.one * 0.5f; c.targetLayer = 1 << 8; c.addOnEnter = 5f; c.addEnterCooldown = 0.2f;
        });
        box.onAddOnEnter.AddListener(() => enters++);
        var t = Body(Vector3.zero);
        // A body that is already inside when the box starts adds nothing: the box must see a clear
        // frame before an enter can count.
        Host.Run(0.2f);
        Assert.Equal(0f, coord.GetCurrentAwaken100());
        void Move(Vector3 p, float s) { t.transform.position = p; Host.Run(s); }
        Move(Far, 0.1f);
        // A clear frame and then a re-entry give the first add of 5.
        Move(Vector3.zero, 0.5f);
        Assert.Equal(5f, coord.GetCurrentAwaken100());
        Move(Far, 0.05f);
        // This re-entry comes 0.6 seconds after the first add, past the 0.2-second cooldown, so it
        // adds (10).
        Move(Vector3.zero, 0.05f);
        Assert.Equal(10f, coord.GetCurrentAwaken100());
        Move(Far, 0.05f);
        // This one comes only about 0.1 seconds after the last add, inside the cooldown, so
        // nothing is added.
        Move(Vector3.zero, 0.05f);
        Assert.Equal(10f, coord.GetCurrentAwaken100());
        // onAddOnEnter fires only for adds that happened, so it counts 2.
        Assert.Equal(2, enters);
    }

    [Fact]
    public void AwakenOnLayerOverlapSphereAddsPerContactOnEnterAndStay()
    {
        Host.Reset();
        var coord = Coord();
        var s = Scene.Add<AwakenOnLayerOverlapSphere>(c =>
        {
            Scene.Set(c, "coordinator", coord);
            // With oncePerFrameWhileTouching off, each touching body adds on its own.
            c.detectionRadius = 0.5f; c.targetLayer = 1 << 8; c.addOnEnter = 2f; c.addPerSecond = 10f; c.oncePerFrameWhileTouching = false;
        });
        var a = Body(new Vector3(0.2f, 0, 0));
        Body(new Vector3(-0.2f, 0, 0));
        Body(Vector3.zero, layer: 0);
        Host.Run(1f);
        // Two layer-8 bodies give 2×2 on enter plus 2×10 over 1 second, about 24; the layer-0 body
        // adds nothing.
        Assert.InRange(coord.GetCurrentAwaken100(), 23.5f, 24.5f);
        a.transform.position = Far;
        Host.Run(1f);
        // With one body left, the next second adds about 10 more, giving about 34.
        Assert.InRange(coord.GetCurrentAwaken100(), 33.3f, 34.7f);
        // A zero radius touches nothing, so the value stops rising.
        s.detectionRadius = 0f;
        float v = coord.GetCurrentAwaken100();
        Host.Run(0.5f);
        Assert.Equal(v, coord.GetCurrentAwaken100());
    }

    /// <summary>
    /// Accumulator that sees every layer (~0) within a 0.5 radius.
    /// </summary>
    static MultiTagOverlapPointAccumulatorSimple SimpleAcc(params MultiTagOverlapPointAccumulatorSimple.TagPointConfig[] cfgs) =>
        Scene.Add<MultiTagOverlapPointAccumulatorSimple>(c =>
        {
            c.tagConfigs = cfgs;
            Scene.Set(c, "detectionRadius", 0.5f); Scene.Set(c, "targetLayer", (LayerMask)~0);
        });

    [Fact]
    public void BrushAreaEventTriggerFiresOnMatchingTouchTransitions()
    {
        Host.Reset();
        // Mouth is level 1 and Eye level 3, and the trigger listens for Eye.
        var acc = SimpleAcc(new() { targetTag = "Mouth", bodyLevel = 1 }, new() { targetTag = "Eye", bodyLevel = 3 });
        var coord = Coord(acc);
        var trig = Scene.Add<BrushAreaEventTrigger>(c => { Scene.Set(c, "coordinator", coord); Scene.Set(c, "targetTag", "Eye"); });
        var log = new List<string>();
        Host.Get<UnityEvent>(trig, "onTriggerEnter").AddListener(() => log.Add("in"));
        Host.Get<UnityEvent>(trig, "onTriggerExit").AddListener(() => log.Add("out"));
        Body(Vector3.zero, 0, "Mouth");
        Host.Run(0.1f);
        // A Mouth touch matches nothing the trigger listens for, so no event.
        Assert.Empty(log);
        var eye = Body(Vector3.zero, 0, "Eye");
        Host.Run(0.1f);
        eye.transform.position = Far;
        Host.Run(0.1f);
        Assert.Equal(new[] { "in", "out" }, log);
        // In AnyHigherLevel mode Eye fires in again, and calling SetActive(false) on the trigger
        // emits out while Eye still touches.
        Scene.Set(trig, "mode", BrushAreaEventTrigger.TriggerMode.AnyHigherLevel);
        eye.transform.position = Vector3.zero;
        Host.Run(0.1f);
        trig.SetActive(false);
        Host.Run(0.1f);
        Assert.Equal(new[] { "in", "out", "in", "out" }, log);
    }

    [Fact]
    public void DebugGaugeResetterResetsAwakenAndSensitivityGauges()
    {
        Host.Reset();
        var mouth = new MultiTagOverlapPointAccumulatorSimple.TagPointConfig { targetTag = "Mouth", currentPoint = 50f, isLocked = true };
        var cheek = new MultiTagOverlapPointAccumulatorSimple.TagPointConfig { targetTag = "Cheek", currentPoint = 60f };
        var acc = SimpleAcc(mouth, cheek);
        var coord = Coord(acc);
        float shown = -1f;
        var ui = Scene.Add<GlobalSensitivityGaugeSimple>(c => { c.accumulator = acc; c.onSensitivityValue100Changed.AddListener(v => shown = v); });
        int resets = 0;
        var r = Scene.Add<DebugGaugeResetter>(c => { c.coordinator = coord; c.accumulator = acc; c.sensitivityUI = ui; });
        r.onAfterReset.AddListener(() => resets++);
        Host.Step();
        Assert.Equal(60f, shown, 3);
        coord.ForceSetAwaken(60f);
        // Resetting awaken to 0 also clears Mouth's lock.
        r.ResetAwakenGauge();
        Assert.Equal(0f, coord.GetCurrentAwaken100());
        Assert.False(mouth.isLocked);
        acc.ForceSetCurrentSensitivityLevel(3);
        // The sensitivity reset zeroes every tag's points and drops the level from 3 to 1.
        // Progress and the UI read 0 only after the next step.
        r.ResetSensitivityGauge();
        Assert.Equal(0f, mouth.currentPoint + cheek.currentPoint);
        Assert.Equal(1, acc.GetCurrentSensitivityLevel());
        Host.Step();
        Assert.Equal(0f, acc.GetCurrentSensitivityProgress100());
        Assert.Equal(0f, shown);
        coord.ForceSetAwaken(30f);
        r.ResetBothGauges();
        Assert.Equal(0f, coord.GetCurrentAwaken100());
        // The count goes from 2 to 4, so one ResetBothGauges call raises onAfterReset twice.
        Assert.Equal(4, resets);
    }

    [Fact]
    public void MultiTagOverlapPointAccumulatorFillsTagGaugesLevelsUpAndPenalisesLowLevelTouches()
    {
        Host.Reset();
        var log = new List<string>();
        UnityEvent Ev(string s) { var e = new UnityEvent(); e.AddListener(() => log.Add(s)); return e; }
        // Mouth fills at 50 per second after a 0.2-second delay; Eye requires level 3.
        var mouth = new MultiTagOverlapPointAccumulator.TagPointConfig { targetTag = "Mouth", pointIncreaseRate = 50f, delayBeforeAdding = 0.2f, onMaxPointReached = Ev("max") };
        var eye = new MultiTagOverlapPointAccumulator.TagPointConfig { targetTag = "Eye", requiredLevel = 3, onPenalty = Ev("penalty") };
        var acc = Scene.Add<MultiTagOverlapPointAccumulator>(c =>
        {
            Scene.Set(c, "detectionRadius", 0.5f); Scene.Set(c, "targetLayer", (LayerMask)~0);
            c.tagConfigs = new List<MultiTagOverlapPointAccumulator.TagPointConfig> { mouth, eye };
        });
        Host.Get<UnityEvent>(acc, "onAnyTagEnter").AddListener(() => log.Add("enter"));
        Host.Get<UnityEvent>(acc, "onAnyTagExit").AddListener(() => log.Add("exit"));
        Host.Get<UnityEvent<int>>(acc, "onLevelUp").AddListener(l => log.Add("lv" + l));
        var m = Body(Vector3.zero, 0, "Mouth");
        Host.Run(1.2f);
        // (1.2 − 0.2) seconds × 50 gives about 50.
        Assert.InRange(mouth.currentPoint, 45f, 52f);
        Host.Run(1.2f);
        // The next 1.2 seconds cap Mouth at 100, logging max and then lv2.
        Assert.Equal(100f, mouth.currentPoint);
        var e = Body(Vector3.zero, 0, "Eye");
        Host.Run(0.5f);
        // Touching Eye below level 3 earns no points and fires its penalty instead.
        Assert.Equal(0f, eye.currentPoint);
        m.transform.position = Far; e.transform.position = Far;
        Host.Step();
        // Each tag logs its own enter, and both exits arrive in the same step once the bodies
        // leave.
        Assert.Equal(new[] { "enter", "max", "lv2", "enter", "penalty", "exit", "exit" }, log);
    }

    [Fact]
    public void JalvevelGaugeAutoRiserRaisesGaugesOnlyWhileEnabled()
    {
        Host.Reset();
        var preset = ScriptableObject.CreateInstance<JalvevelGaugePreset>();
        // Both gauges share a max of 100 and have no thresholds.
        preset.sensitivity = preset.awakening = new JalvevelGaugePreset.GaugeConfig { maxValue = 100f, thresholds = new JalvevelGaugePreset.ThresholdDef[0] };
        var gauge = Scene.Add<JalvevelGaugeSystem>(c => c.initialPreset = preset);
        // The awakening rate is set but has no effect until SetAffectAwakening(true).
        var riser = Scene.Add<JalvevelGaugeAutoRiser>(c => { c.gaugeSystem = gauge; c.sensitivityRisePerSecond = 10f; c.awakeningRisePerSecond = 5f; });
        float s0 = gauge.SensitivityValue, a0 = gauge.AwakeningValue;
        Host.Run(1f);
        Assert.InRange(gauge.SensitivityValue - s0, 9.5f, 10.5f);
        Assert.Equal(a0, gauge.AwakeningValue);
        riser.StopRise();
        Host.Step();
        float s1 = gauge.SensitivityValue;
        Host.Run(0.5f);
        Assert.Equal(s1, gauge.SensitivityValue);
        riser.SetAffectAwakening(true);
        // With a rate of −3, sensitivity stays at s1 while the riser, restarted by ToggleRise,
        // raises awakening by about 5 per second.
        riser.SetSensitivityRisePerSecond(-3f);
        riser.ToggleRise();
        Host.Run(1f);
        Assert.Equal(s1, gauge.SensitivityValue);
        Assert.InRange(gauge.AwakeningValue - a0, 4.5f, 5.5f);
    }
}
