/*
 * Checks gauge risers and point-driven triggers by building components in a reset host scene,
 * driving input, transforms and physics contact frame by frame, then asserting gauge values, blend
 * shape weights and event counts. Each fact starts with Host.Reset so logs and scene objects from
 * earlier facts don't leak in. Host.Step advances single frames and Host.Run advances spans of
 * time. Expected values are ranges because they build up over many frames.
 */
using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class GaugeRiserTests
{
    /// <summary>
    /// Decay and the rise mixer are switched off so the gauge changes only through the component
    /// under test. It then holds its value during idle spans, which lets later asserts compare
    /// against earlier readings.
    /// </summary>
    static JalvevelGaugeSystem PlainGauge() => JalvevelTests.Gauge(c => { c.enableDecayPerSecondSensitivity = false; c.enableRiseMixer = false; });

    [Fact]
    public void MovementDrivenGaugeRiser_adds_while_held_and_moving_scaled_when_concurrent()
    {
        Host.Reset();
        var g = PlainGauge();
        var r = InputRefs.Ref(out var a);
        var hand = new GameObject("Hand").transform;
        // Each call adds another riser watching the same hand and action, so the second call makes
        // two risers run together.
        MovementDrivenGaugeRiser Riser(bool sensOnly) => Scene.Add<MovementDrivenGaugeRiser>(c =>
        {
            c.jalvevelTarget = g; c.action = r; c.watchedObjects = new[] { hand }; c.sensitivityOnly = sensOnly;
        });
        // Every frame moves the hand 0.1 along x before stepping, so the watched object is in
        // motion on each stepped frame.
        void Move(int frames) { for (int i = 0; i < frames; i++) { hand.position += new Vector3(0.1f, 0, 0); Host.Step(); } }
        int rises = 0;
        var r1 = Riser(false);
        r1.onGaugeRise.AddListener(() => rises++);
        Move(30);
        // Movement alone, with the action not pressed, must add nothing.
        Assert.Equal(0f, g.SensitivityValue);
        a.HostPress();
        Move(60);
        // Sixty held, moving frames give about 10 sensitivity and 6 awakening from one riser.
        Assert.InRange(g.SensitivityValue, 9.5f, 10.5f);
        Assert.InRange(g.AwakeningValue, 5.5f, 6.5f);
        // Half a second with the action held but the hand still must leave sensitivity unchanged.
        Host.Run(0.5f);
        Assert.InRange(g.SensitivityValue, 9.5f, 10.5f);
        Riser(true);
        Move(60);
        // With both risers active, another 60 frames lift sensitivity by about 10, the same as one
        // riser alone. Awakening rises by only about 3 (6 to 9), half the single-riser gain, and
        // the second riser is sensitivity-only.
        Assert.InRange(g.SensitivityValue, 19f, 21f);
        Assert.InRange(g.AwakeningValue, 8.5f, 9.5f);
        a.HostRelease();
        // After release, movement adds nothing again.
        Move(30);
        Assert.InRange(g.SensitivityValue, 19f, 21f);
        // 120 = 60 + 60: the first riser's event fires once for each frame that is both held and
        // moving. It does not fire in the 30 frames before pressing, in the idle half second or
        // after release.
        Assert.Equal(120, rises);
    }

    [Fact]
    public void MultiSourceGaugeSlider_combines_sources_thresholds_and_max_action()
    {
        Host.Reset();
        var s2 = InputRefs.Ref(out var s2l);
        var s3l = InputRefs.Ref(out var l3); var s3r = InputRefs.Ref(out var r3);
        var mx = InputRefs.Ref(out var max);
        var slider = new GameObject("S").AddComponent<Slider>();
        var text = new GameObject("T").AddComponent<TextMeshProUGUI>();
        // triggerOnce means a later crossing of 30 must not log "th" a second time.
        var th = new MultiSourceGaugeSlider.ThresholdSetting { thresholdValue = 30, triggerOnce = true, onReached = new UnityEvent() };
        var log = new List<string>();
        th.onReached.AddListener(() => log.Add("th"));
        var m = Scene.Add<MultiSourceGaugeSlider>(c =>
        {
            Scene.Set(c, "gaugeSlider", slider); Scene.Set(c, "gaugeValueText", text);
            Scene.Set(c, "source2LeftAction", s2); Scene.Set(c, "source3LeftAction", s3l); Scene.Set(c, "source3RightAction", s3r);
            Scene.Set(c, "maxActionInput", mx);
            Host.Get<List<MultiSourceGaugeSlider.ThresholdSetting>>(c, "thresholds").Add(th);
            c.OnGaugeMax.AddListener(() => log.Add("max"));
            c.OnMaxActionTriggered.AddListener(() => log.Add("act"));
            c.OnGaugeStop.AddListener(() => log.Add("stop"));
        });
        // Source 3 is pressed left, right, left, and together the three presses put the slider at
        // exactly 10.
        l3.HostPress(); l3.HostRelease();
        r3.HostPress(); r3.HostRelease();
        l3.HostPress(); l3.HostRelease();
        Assert.Equal(10f, slider.value);
        // One source-2 press adds about 5 over the following second, taking 10 to about 15.
        s2l.HostPress(); s2l.HostRelease();
        Host.Run(1f);
        Assert.InRange(slider.value, 14.8f, 15.2f);
        // 15 + 20 = 35 crosses the 30 threshold, so only "th" is logged so far.
        m.AddValueFromSource1(20f);
        Assert.Equal(new[] { "th" }, log);
        // At 100 per second, source 4 fills the rest within a second. The text then shows "100"
        // and OnGaugeMax logs "max" once.
        m.SetSource4IncreaseSpeed(100f);
        m.ActivateSource4();
        Host.Run(1f);
        Assert.Equal("100", text.text);
        // Before UnlockMaxAction the max input does nothing, so only the press after unlocking
        // logs "act".
        max.HostPress(); max.HostRelease();
        m.UnlockMaxAction();
        max.HostPress(); max.HostRelease();
        // Each PauseGauge logs "stop", including the one after ResetGauge. The paused, reset gauge
        // ignores the source-1 add and stays at 0.
        m.PauseGauge();
        m.ResetGauge();
        m.PauseGauge();
        m.AddValueFromSource1(5f);
        Assert.Equal(0f, slider.value);
        Assert.Equal(new[] { "th", "max", "act", "stop", "stop" }, log);
    }

    [Fact]
    public void TagContactGaugeAutoRiser_rises_while_a_tagged_body_touches()
    {
        Host.Reset();
        var g = PlainGauge();
        var onOff = new List<bool>();
        var x = Scene.Add<TagContactGaugeAutoRiser>(c =>
        {
            c.gameObject.AddComponent<Rigidbody>();
            c.gameObject.AddComponent<BoxCollider>();
            // Foot is not among the target tags, so its contact must not turn rising on.
            c.gaugeSystem = g; c.targetTags = new[] { "", "Hand" }; c.sensitivityRisePerSecond = 5f;
            c.onTurnOn.AddListener(() => onOff.Add(true)); c.onTurnOff.AddListener(() => onOff.Add(false));
        });
        // Bodies are created away from the riser at x = 9 and moved onto it afterwards, so contact
        // starts only when the test moves them.
        GameObject Body(string tag) { var b = new GameObject(tag) { tag = tag }; b.transform.position = new Vector3(9, 0, 0); b.AddComponent<BoxCollider>(); return b; }
        var foot = Body("Foot"); var hand = Body("Hand");
        foot.transform.position = Vector3.zero;
        Host.Run(0.5f);
        Assert.Empty(onOff);
        hand.transform.position = Vector3.zero;
        // One second at 5 per second gives about 5.
        Host.Run(1f);
        Assert.InRange(g.SensitivityValue, 4.7f, 5.1f);
        // Moving the hand away turns rising off, and with decay disabled the value holds.
        hand.transform.position = new Vector3(9, 0, 0);
        Host.Run(0.5f);
        float v = g.SensitivityValue;
        Assert.InRange(v, 4.7f, 5.1f);
        // ToggleRise turns rising on with no contact. Over 0.2 s at 5 per second it adds about 1
        // before StopRise turns it off, completing the on, off, on, off sequence.
        x.ToggleRise();
        Host.Run(0.2f);
        x.StopRise();
        Assert.InRange(g.SensitivityValue - v, 0.9f, 1.1f);
        Assert.Equal(new[] { true, false, true, false }, onOff);
    }

    [Fact]
    public void TagContactGaugeAutoRiser_turns_off_when_the_touching_body_is_destroyed()
    {
        Host.Reset();
        var onOff = new List<bool>();
        Scene.Add<TagContactGaugeAutoRiser>(c =>
        {
            c.gameObject.AddComponent<Rigidbody>();
            c.gameObject.AddComponent<BoxCollider>();
            c.gaugeSystem = PlainGauge(); c.targetTags = new[] { "Hand" };
            c.onTurnOn.AddListener(() => onOff.Add(true)); c.onTurnOff.AddListener(() => onOff.Add(false));
        });
        // The hand starts at the origin on the riser, so rising turns on during the first run.
        var hand = new GameObject("Hand") { tag = "Hand" };
        hand.AddComponent<BoxCollider>();
        Host.Run(0.2f);
        // Destroying the touching body turns rising off even though the body never moved away.
        Object.Destroy(hand);
        Host.Run(0.2f);
        Assert.Equal(new[] { true, false }, onOff);
    }

    [Fact]
    public void TagPointThresholdWithBlendShapes_fires_once_and_maps_points_to_weights()
    {
        Host.Reset();
        var acc = Scene.Add<MultiTagOverlapPointAccumulator>(c =>
        {
            // Casting ~0 to LayerMask selects every layer, so the finger's collider is counted.
            Scene.Set(c, "targetLayer", (LayerMask)~0);
            c.tagConfigs.Add(new MultiTagOverlapPointAccumulator.TagPointConfig { targetTag = "Smile", pointIncreaseRate = 100f, delayBeforeAdding = 0f });
        });
        var mesh = new Mesh();
        mesh.AddBlendShapeFrame("Blink", 100, null, null, null);
        mesh.AddBlendShapeFrame("Smile", 100, null, null, null);
        var smr = new GameObject("Face").AddComponent<SkinnedMeshRenderer>();
        smr.sharedMesh = mesh;
        int hits = 0;
        // The padded tag "Smile " and blend shape name " Smile " still match "Smile", as the
        // weight and hit asserts show. The "Nope" mapping names no shape on the mesh and logs a
        // warning that names it.
        var ev = new TagPointThresholdWithBlendShapes.TagThresholdEvent { targetTag = "Smile ", triggerThreshold = 50f, onThresholdReached = new UnityEvent() };
        ev.onThresholdReached.AddListener(() => hits++);
        var t = Scene.Add<TagPointThresholdWithBlendShapes>(c =>
        {
            c.pointSource = acc;
            c.thresholdEvents.Add(ev);
            c.blendShapeMappings.Add(new TagPointThresholdWithBlendShapes.BlendShapeMapping { skinnedMeshRenderer = smr, targetTag = "Smile", blendShapeName = " Smile " });
            c.blendShapeMappings.Add(new TagPointThresholdWithBlendShapes.BlendShapeMapping { skinnedMeshRenderer = smr, targetTag = "Smile", blendShapeName = "Nope" });
        });
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("Nope"));
        var toucher = new GameObject("Finger") { tag = "Smile" };
        toucher.AddComponent<SphereCollider>();
        // At 100 points per second, 0.3 s gives about 30 points. The Smile shape at index 1 then
        // sits between 25 and 32, still under the 50 threshold.
        Host.Run(0.3f);
        Assert.InRange(smr.GetBlendShapeWeight(1), 25f, 32f);
        Assert.Equal(0, hits);
        // By 0.7 s the points pass 50 and the event fires once. Blink at index 0 is untouched.
        Host.Run(0.4f);
        Assert.Equal(1, hits);
        Assert.Equal(0f, smr.GetBlendShapeWeight(0));
        // Resetting triggers while points are still above 50 lets the event fire again on the next
        // frame.
        t.ResetAllTriggers();
        Host.Step();
        Assert.Equal(2, hits);
    }
}
