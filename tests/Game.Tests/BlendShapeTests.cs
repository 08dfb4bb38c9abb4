/*
 * Builds faces from meshes whose blend shapes exist only by name, then drives the host for set
 * spans of seconds and reads weights back through the renderer. Helpers make either a standalone
 * renderer or one on the same object as the component. Components on the face are configured while
 * inactive, so start-up sees the renderer and settings. Several tests also check log text for
 * rejected entries. Near allows a tolerance where frame timing decides the value.
 */
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// Blend shape drivers: overrides, ping-pongs, tweens, linkers and point latches.
public class BlendShapeTests
{
    static Mesh ShapeMesh(params string[] shapes)
    {
        var mesh = new Mesh { name = "FaceMesh" };
        // One frame at weight 100 with no vertex deltas is enough for the shape to get an index
        // and take weights.
        foreach (var s in shapes) mesh.AddBlendShapeFrame(s, 100, null, null, null);
        return mesh;
    }

    static SkinnedMeshRenderer Face(params string[] shapes)
    {
        var smr = new GameObject("Face").AddComponent<SkinnedMeshRenderer>();
        smr.sharedMesh = ShapeMesh(shapes);
        return smr;
    }

    /// <summary>
    /// setup runs before activation, so the component's start-up already sees its settings and the
    /// renderer on the same object.
    /// </summary>
    static T OnFace<T>(Action<T> setup, params string[] shapes) where T : Component
    {
        var go = new GameObject("Face");
        go.SetActive(false);
        go.AddComponent<SkinnedMeshRenderer>().sharedMesh = ShapeMesh(shapes);
        var c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    static float W(Component c, string shape)
    {
        var smr = c.GetComponent<SkinnedMeshRenderer>();
        // Resolves the index by name, so tests read weights without depending on shape order.
        return smr.GetBlendShapeWeight(smr.sharedMesh.GetBlendShapeIndex(shape));
    }

    /// <summary>
    /// The default 0.6 tolerance absorbs step error in time-driven weights.
    /// </summary>
    static void Near(float want, float got, float tol = 0.6f) => Assert.True(Math.Abs(want - got) <= tol, $"{want} vs {got}");

    [Fact]
    public void BlendShapeOverrider_applies_entries_in_order_and_skips_bad_ones()
    {
        Host.Reset();
        var smr = Face("Blink", "Smile");
        var o = Scene.Add<BlendShapeOverrider>(x => x.enableDebugLog = true);
        o.blendShapes.Add(new BlendShapeOverrider.BlendShapeSetting { skinnedMeshRenderer = smr, blendShapeName = "Smile", weight = 60 });
        // The unknown name and the entry without a renderer are logged and skipped, while later
        // entries still apply, so the second Smile (80) wins over 60.
        o.blendShapes.Add(new BlendShapeOverrider.BlendShapeSetting { skinnedMeshRenderer = smr, blendShapeName = "Nope" });
        o.blendShapes.Add(new BlendShapeOverrider.BlendShapeSetting { blendShapeName = "Blink" });
        o.blendShapes.Add(new BlendShapeOverrider.BlendShapeSetting { skinnedMeshRenderer = smr, blendShapeName = "Smile", weight = 80 });
        o.ApplyBlendShapes();
        Assert.Equal(80f, W(smr, "Smile"));
        Assert.Equal(0f, W(smr, "Blink"));
        Assert.Contains("[BlendShapeOverrider] BlendShape 'Nope' が見つかりません：Face", Host.Log);
        Assert.Contains("[BlendShapeOverrider] 無効な設定が含まれています（RendererまたはName未設定）", Host.Log);
    }

    [Fact]
    public void BlendShapePingPongController_drives_each_shape_on_a_sine_with_phase()
    {
        Host.Reset();
        var smr = Face("A", "B");
        var p = Scene.Add<BlendShapePingPongController>(x => { x.targetRenderer = smr; x.enableDebugLog = true; });
        p.blendShapes.Add(new BlendShapePingPongController.BlendShapePingPong { blendShapeName = "A" });
        // B is addressed by index with a half-cycle phase. The Gone entry fails its name lookup,
        // which is logged.
        p.blendShapes.Add(new BlendShapePingPongController.BlendShapePingPong { blendShapeIndex = 1, fromValue = 20, toValue = 60, phaseOffset = 0.5f });
        p.blendShapes.Add(new BlendShapePingPongController.BlendShapePingPong { blendShapeName = "Gone", blendShapeIndex = 7 });
        Host.Run(0.5f);
        // At 0.5 seconds A is at its top, 100, and B, half a cycle behind between 20 and 60, is at
        // 40. A second later A is at 0.
        Near(100f, W(smr, "A"));
        Near(40f, W(smr, "B"));
        Assert.Contains("[BlendShapePingPongController] BlendShape名 'Gone' が見つかりません: FaceMesh", Host.Log);
        Host.Run(1f);
        Near(0f, W(smr, "A"));
        // With ping-pong off, A stays where it was.
        p.enablePingPong = false;
        Host.Run(0.5f);
        Near(0f, W(smr, "A"));
    }

    [Fact]
    public void BlendshapeTweenUnityEvent_tweens_interrupts_and_fires_events()
    {
        Host.Reset();
        var smr = Face("Open", "Blink");
        var log = new List<string>();
        UnityEvent Ev(string n) { var e = new UnityEvent(); e.AddListener(() => log.Add(n)); return e; }
        var t = Scene.Add<BlendshapeTweenUnityEvent>(x =>
        {
            x.ConfigureTargetByName(smr, "Blink");
            Scene.Set(x, "duration", 0.5f);
            // A null slot among the start events is tolerated.
            Scene.Set(x, "onStartEvents", new[] { Ev("start"), null });
            Scene.Set(x, "onCompleteEvents", new[] { Ev("done") });
            Scene.Set(x, "onStoppedEvents", new[] { Ev("stop") });
        });
        // Stopping with nothing playing logs no stop, so the log begins with start.
        t.StopTween();
        t.Play();
        // Play applies no weight at once; progress comes from steps.
        Assert.Equal(0f, W(smr, "Blink"));
        Host.Run(0.25f);
        Near(50f, W(smr, "Blink"), 2f);
        // Playing mid-tween interrupts: stop fires, start fires again, and the fresh 0.5-second
        // tween reaches 100 and logs done.
        t.Play();
        Host.Run(0.6f);
        Assert.Equal(100f, W(smr, "Blink"));
        Assert.Equal(new[] { "start", "stop", "start", "done" }, log);
        // A zero duration jumps straight to 20 and leaves the other shape at 0.
        t.PlayFromTo(100f, 20f, 0f);
        Assert.Equal(20f, W(smr, "Blink"));
        Assert.Equal(0f, W(smr, "Open"));

        t.ConfigureTarget(smr, 5);
        Scene.Set(t, "enableDebugLog", true);
        t.SetWeightImmediate(10f);
        // Index 5 on a two-shape mesh is logged as out of range and not applied.
        Assert.Contains("[BlendshapeTweenUnityEvent] blendShapeIndex(5) が範囲外です。count=2", Host.Log);
    }

    [Fact]
    public void BlendshapeTweenUnityEvent_plays_again_after_the_object_was_deactivated_mid_tween()
    {
        Host.Reset();
        var smr = Face("Open", "Blink");
        // With interrupts off, a Play after the object is switched off and on mid-tween is still
        // expected to reach 100.
        var t = Scene.Add<BlendshapeTweenUnityEvent>(x => { x.ConfigureTargetByName(smr, "Blink"); Scene.Set(x, "interruptIfPlaying", false); });
        t.Play();
        Host.Run(0.1f);
        t.gameObject.SetActive(false);
        t.gameObject.SetActive(true);
        t.Play();
        Host.Run(0.3f);
        Assert.Equal(100f, W(smr, "Blink"));
    }

    static VRBlendShapeAnimatorLinker Linker(Action<VRBlendShapeAnimatorLinker> more = null) => OnFace<VRBlendShapeAnimatorLinker>(x =>
    {
        // A is stored at 30, the missing shape is logged at start-up, and B is list index 2.
        Scene.Set(x, "controlledShapes", new List<VRBlendShapeAnimatorLinker.BlendShapeMap>
        {
            new VRBlendShapeAnimatorLinker.BlendShapeMap { shapeName = "A", weight = 30 },
            new VRBlendShapeAnimatorLinker.BlendShapeMap { shapeName = "Missing" },
            new VRBlendShapeAnimatorLinker.BlendShapeMap { shapeName = "B" },
        });
        more?.Invoke(x);
    }, "A", "B");

    [Fact]
    public void VRBlendShapeAnimatorLinker_keeps_stored_weights_over_animation()
    {
        Host.Reset();
        var l = Linker();
        var smr = l.GetComponent<SkinnedMeshRenderer>();
        Assert.Contains("[Face] BlendShape 'Missing' not found in Mesh.", Host.Log);
        Host.Step();
        Assert.Equal(30f, W(l, "A"));
        // Weights clamp to 0..100, so 150 becomes 100 and −5 becomes 0.
        l.SetWeight("B", 150f);
        Assert.Equal(100f, W(l, "B"));
        // The default target is A, and this adds 10 to it, 30 → 40.
        l.AddWeightToTargetIndex();
        Assert.Equal(40f, W(l, "A"));
        l.SetTargetListIndex(2);
        l.SetWeightToTargetIndex(-5f);
        Assert.Equal(0f, W(l, "B"));
        smr.SetBlendShapeWeight(0, 5f);
        // While updating every frame, the stored 40 overwrites the outside 5 on the next step.
        // Once that is off, the outside value stays.
        Host.Step();
        Assert.Equal(40f, W(l, "A"));
        l.SetUpdateEveryFrame(false);
        smr.SetBlendShapeWeight(0, 5f);
        Host.Step();
        Assert.Equal(5f, W(l, "A"));
    }

    [Fact]
    public void VRBlendShapeWeightLerper_bounces_linker_weight_between_min_and_max()
    {
        Host.Reset();
        var l = Linker(x =>
        {
            var lerper = x.gameObject.AddComponent<VRBlendShapeWeightLerper>();
            // The lerper on the linker object bounces A between 20 and 80.
            Scene.Set(lerper, "minWeight", 20f); Scene.Set(lerper, "maxWeight", 80f);
        });
        var lerp = l.GetComponent<VRBlendShapeWeightLerper>();
        lerp.PlayLerp();
        Host.Run(0.5f);
        // A climbs 20 → 50 in half a second and reaches 80 at 1 second, which is 60 per second. It
        // then falls 15 in the next 0.25 seconds to 65.
        Near(50f, W(l, "A"));
        Host.Run(0.5f);
        Near(80f, W(l, "A"));
        Host.Run(0.25f);
        Near(65f, W(l, "A"), 1.5f);
        lerp.StopLerp();
        var held = W(l, "A");
        Host.Run(0.5f);
        Assert.Equal(held, W(l, "A"));
        // Resetting puts A straight back at minWeight.
        lerp.ResetLerp();
        Assert.Equal(20f, W(l, "A"));
    }

    [Fact]
    public void VRBlendShapeMultiPingPong_plays_one_round_trip_or_loops()
    {
        Host.Reset();
        var p = OnFace<VRBlendShapeMultiPingPong>(x => Scene.Set(x, "animations", new List<VRBlendShapeMultiPingPong.AnimationSettings>
        {
            new VRBlendShapeMultiPingPong.AnimationSettings { shapeName = "A", minWeight = 10, maxWeight = 90 },
            new VRBlendShapeMultiPingPong.AnimationSettings { shapeName = "B", loop = true },
            new VRBlendShapeMultiPingPong.AnimationSettings { shapeName = "Nope" },
        }), "A", "B");
        Assert.Contains("[Face] BlendShape 'Nope' not found in Mesh.", Host.Log);
        p.PlayAll();
        Host.Run(0.25f);
        // A goes 10 → 90 in 0.5 seconds and back in another 0.5, so by 1.25 seconds one round trip
        // is done and it rests at 10. B keeps looping.
        Near(50f, W(p, "A"));
        Host.Run(0.25f);
        Near(90f, W(p, "A"));
        Host.Run(0.75f);
        Assert.Equal(10f, W(p, "A"));
        Near(50f, W(p, "B"), 2f);
        // Stop(1) freezes B by index, and A stays at 10.
        p.Stop(1);
        var b = W(p, "B");
        Host.Run(0.2f);
        Assert.Equal(b, W(p, "B"));
        Assert.Equal(10f, W(p, "A"));
    }

    static MultiTagOverlapPointAccumulatorSimple Accumulator(params (string tag, float max)[] tags) =>
        Scene.Add<MultiTagOverlapPointAccumulatorSimple>(x => x.tagConfigs = Array.ConvertAll(tags,
            t => new MultiTagOverlapPointAccumulatorSimple.TagPointConfig { targetTag = t.tag, maxPoint = t.max }));

    [Fact]
    public void BlendshapeByTagPointLatcher_raises_weights_from_tag_points_and_holds_them()
    {
        Host.Reset();
        var acc = Accumulator(("A", 200f), ("B", 100f));
        var smr = Face("S0", "S1");
        var seen = new List<float>();
        var a = new BlendshapeByTagPointLatcher.Mapping { targetTag = "A", skinnedMesh = smr, onBlendValueChanged = new UnityEvent<float>() };
        a.onBlendValueChanged.AddListener(seen.Add);
        // B maps raw points: 20 of a scaleMax of 50 gives 20/50 × 80 = 32. A is normalized: 50/200
        // × 100 = 25.
        var b = new BlendshapeByTagPointLatcher.Mapping { targetTag = "B", skinnedMesh = smr, blendShapeIndex = 1, useNormalized = false, scaleMax = 50f, maxBlendValue = 80f };
        var l = Scene.Add<BlendshapeByTagPointLatcher>(x =>
        {
            Scene.Set(x, "sourceAccumulator", acc); Scene.Set(x, "evaluateInterval", 0f);
            // The null mapping is skipped.
            Scene.Set(x, "mappings", new[] { a, null, b });
        });
        acc.AddPoint("A", 50f);
        acc.AddPoint("B", 20f);
        Host.Step();
        Assert.Equal(25f, W(smr, "S0"));
        Assert.Equal(32f, W(smr, "S1"));
        // Weights latch upward only: A falling to 20 points keeps 25, and B at 90 points passes
        // scaleMax and caps at 80.
        acc.AddPoint("A", -30f);
        acc.AddPoint("B", 70f);
        Host.Step();
        Assert.Equal(25f, W(smr, "S0"));
        Assert.Equal(80f, W(smr, "S1"));
        l.ResetAllLatched();
        // Clearing latches zeroes the weights and reports A's value as 0.
        Assert.Equal(0f, W(smr, "S1"));
        acc.AddPoint("A", 10f);
        Host.Step();
        // A now has 30 points and, with its latch cleared, gets 30/200 × 100 = 15.
        Near(15f, W(smr, "S0"), 1e-4f);
        Assert.Equal(new[] { 25f, 0f }, seen.GetRange(0, 2));
        // A's listener saw three values: 25, then 0 from the reset, then one more.
        Assert.Equal(3, seen.Count);
    }

    [Fact]
    public void GlobalSensitivityGaugeSimple_relays_level_and_progress_changes_only()
    {
        Host.Reset();
        var acc = Accumulator(("A", 500f));
        var levels = new List<int>();
        var progress = new List<float>();
        var g = Scene.Add<GlobalSensitivityGaugeSimple>(x =>
        {
            x.accumulator = acc;
            x.onSensitivityLevelChanged.AddListener(levels.Add);
            x.onSensitivityValue100Changed.AddListener(progress.Add);
        });
        // Start-up reports level 1 and progress 0 once each.
        Assert.Equal(new[] { 1 }, levels);
        Assert.Equal(new[] { 0f }, progress);
        acc.AddPoint("A", 50f);
        Host.Step();
        // A second step at unchanged points relays nothing, so 50 appears once.
        Host.Step();
        // 110 points reads as level 2 with progress 10, just as 50 read as progress 50.
        acc.AddPoint("A", 60f);
        Host.Step();
        Assert.Equal(new[] { 1, 2 }, levels);
        Assert.Equal(new[] { 0f, 50f, 10f }, progress);
        // The force reset emits 0 at once. The next step re-reads the unchanged accumulator and
        // emits 10 again.
        g.ForceResetToZeroAndNotify();
        Host.Step();
        Assert.Equal(new[] { 0f, 50f, 10f, 0f, 10f }, progress);
        Assert.Equal(10f, g.GetCurrentSensitivityProgress100(), 3);
        g.SetAccumulator(null);
        // With no accumulator, progress reads 0.
        Assert.Equal(0f, g.GetCurrentSensitivityProgress100());
    }
}
