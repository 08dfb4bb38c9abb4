/*
 * Drives the haptic components through their public calls and host time, then inspects the
 * (duration, strength) pulses sent to the Hand on the same object. Most tests advance Host.Run in
 * small steps and compare rounded strengths, which exposes how each pulse samples a curve. The
 * first test shows loop pulses lasting 0.01 s, and the expected values elsewhere fit the same
 * spacing, so a loop of length d moves its phase by 0.01 / d per pulse. The fade tests also check
 * UnityEvent callbacks, and they check that StopFade halts a fade chained from inside
 * onFadeFinished.
 */
using System.Collections.Generic;
using System.Linq;
using Autohand;
using StandIn;
using UnityEngine;
using Xunit;

// Haptic jobs: pulses sent to the Autohand Hand (read back from Hand.HostHaptics).
public class HapticsTests
{
    static List<(float duration, float strength)> Pulses<T>(T c) where T : Component => c.GetComponent<Hand>().HostHaptics;

    [Fact]
    public void HandHapticController_plays_single_shot_and_curve_loop()
    {
        Host.Reset();
        // The single shot uses singleHapticDuration and singleHapticStrength unchanged, and the
        // loop runs a 0.04 s period at strength 0.5.
        var hc = Scene.Add<HandHapticController>(c => { c.singleHapticDuration = 0.2f; c.singleHapticStrength = 0.7f; c.loopHapticStrength = 0.5f; c.loopHapticDuration = 0.04f; });
        var p = Pulses(hc);
        hc.PlaySingleHaptic();
        Assert.Equal((0.2f, 0.7f), p.Single());
        p.Clear();

        hc.StartHapticLoop();
        // A second start while running doesn't add a second loop, because the strengths below
        // still climb in single steps with no repeats.
        hc.StartHapticLoop();
        Host.Run(0.07f);
        // Each 0.01 s pulse samples a quarter of the 0.04 s period further on, so strengths rise
        // by 0.5 × 0.25 = 0.125.
        Assert.Equal(new[] { 0f, 0.125f, 0.25f, 0.375f }, p.Take(4).Select(x => (float)System.Math.Round(x.strength, 3)));
        Assert.All(p, x => Assert.Equal(0.01f, x.duration));
        int n = p.Count;
        // Toggling a running loop stops it, and the count then stays fixed through another 0.1 s.
        hc.ToggleHapticLoop();
        Host.Run(0.1f);
        Assert.Equal(n, p.Count);
        // With isEnabled false even a single shot sends nothing.
        hc.isEnabled = false;
        hc.PlaySingleHaptic();
        Assert.Equal(n, p.Count);
    }

    [Fact]
    public void HandHapticSingle_plays_preset_by_index_or_name()
    {
        Host.Reset();
        var hs = Scene.Add<HandHapticSingle>();
        var p = Pulses(hs);
        // Only Strong and index 0 produce pulses: index 3 is out of range and logs its index, and
        // None adds nothing, which leaves exactly the two expected pulses in call order.
        hs.PlayHapticPresetByName("Strong");
        hs.PlayHapticPreset(0);
        hs.PlayHapticPreset(3);
        hs.PlayHapticPresetByName("None");
        Assert.Equal(new[] { (0.2f, 1f), (0.05f, 0.2f) }, p);
        Assert.Contains("[HandHapticSingle] 無効なプリセットインデックス: 3", Host.Log);
        // isEnabled false suppresses an otherwise valid index.
        hs.isEnabled = false;
        hs.PlayHapticPreset(1);
        Assert.Equal(2, p.Count);
    }

    [Fact]
    public void HandHapticLoop_repeats_cycles_timed_preset_stops_itself_and_ping_pong_rises()
    {
        Host.Reset();
        int stops = 0;
        var hl = Scene.Add<HandHapticLoop>(c =>
        {
            // Buzz loops a rising linear curve at 0.8 over 0.03 s, while Pulse is the timed preset
            // with a flat curve at 0.5.
            c.presets = new List<HandHapticLoop.LoopPreset> {
                new HandHapticLoop.LoopPreset("Buzz", 0.8f, 0.03f, AnimationCurve.Linear(0, 0, 1, 1), 0f, false, 0f),
                new HandHapticLoop.LoopPreset("Pulse", 0.5f, 0f, AnimationCurve.Linear(0, 1, 1, 1), 0f, true, 0.05f) };
            c.onStopTimed.AddListener(() => stops++);
        });
        var p = Pulses(hl);
        hl.StartLoopPresetByName("Buzz");
        Host.Run(0.1f);
        // Each 0.01 s pulse moves a third of the 0.03 s Buzz period, so strengths go 0, 0.8 × 1/3
        // ≈ 0.267 and 0.533, and the fourth pulse wraps back to 0.
        Assert.Equal(new[] { 0f, 0.267f, 0.533f, 0f, 0.267f }, p.Take(5).Select(x => (float)System.Math.Round(x.strength, 3)));

        // Starting Pulse replaces Buzz, and clearing after the call leaves only Pulse's output.
        hl.StartLoopPreset(1);
        p.Clear();
        Host.Run(0.3f);
        // Five pulses at 0.01 s fill 0.05 s, after which the loop stops by itself and onStopTimed
        // fires once even though 0.3 s elapse.
        Assert.Equal(5, p.Count);
        Assert.All(p, x => Assert.Equal(0.5f, x.strength));
        Assert.Equal(1, stops);

        // An invalid index is logged, and StartPingPongLoop with enablePingPongLoop still off
        // sends nothing, so the count stays at 5.
        hl.StartLoopPreset(9);
        Assert.Contains("[HandHapticLoop] 無効なプリセットインデックス: 9", Host.Log);
        hl.StartPingPongLoop();
        Host.Run(0.1f);
        Assert.Equal(5, p.Count);

        // The default ping-pong curve follows the phase up to full strength and back.
        hl.enablePingPongLoop = true;
        hl.pingPongPeriod = 0.1f;
        hl.StartPingPongLoop();
        Host.Run(0.2f);
        var pp = p.Skip(5).Select(x => x.strength).ToList();
        // A peak near 1 and a rising first step show the phase climbing within the 0.1 s period.
        Assert.True(pp.Max() > 0.9f);
        Assert.True(pp[1] > pp[0]);
    }

    [Fact]
    public void HandHapticSimpleFadeController_fades_to_zero_and_stops_loop()
    {
        Host.Reset();
        // The object stays inactive while the loop, the fade, optionalHandHapticLoop and the
        // listeners are wired, so neither component enables half-configured.
        var go = new GameObject("Hand");
        go.SetActive(false);
        var loop = go.AddComponent<HandHapticLoop>();
        var fade = go.AddComponent<HandHapticSimpleFadeController>();
        fade.fadeDuration = 0.05f;
        fade.fadeCurve = AnimationCurve.Linear(0, 1, 1, 0);
        fade.optionalHandHapticLoop = loop;
        var log = new List<string>();
        fade.onFadeStarted.AddListener(s => log.Add("start" + s));
        fade.onFadeFinished.AddListener(() => log.Add("done"));
        go.SetActive(true);
        var p = Pulses(fade);

        loop.StartLoopPreset(1);
        p.Clear();
        // The requested 1.5 is reported as 1 by onFadeStarted, and from there the 1→0 curve over
        // 0.05 s drops 0.2 per 0.01 s pulse.
        fade.StartFade(1.5f);
        Host.Run(0.2f);
        Assert.Equal(new[] { 1f, 0.8f, 0.6f, 0.4f, 0.2f }, p.Take(5).Select(x => (float)System.Math.Round(x.strength, 3)));
        // At most one further pulse may follow the fifth before the fade finishes.
        Assert.True(p.Count <= 6);
        Assert.Equal(new[] { "start1", "done" }, log);

        // A zero-strength fade starts and finishes within the same call.
        fade.StartFade(0f);
        Assert.Equal(new[] { "start1", "done", "start0", "done" }, log);

        bool chain = true;           // a listener chains a second fade, which StopFade still stops
        fade.onFadeFinished.AddListener(() => { if (chain) { chain = false; fade.StartFadeSeconds(1f, 1f); } });
        fade.StartFade(1f);
        Host.Run(0.2f);
        // StopFade after the chained fade has begun leaves no pulses in the next 0.1 s.
        fade.StopFade();
        p.Clear();
        Host.Run(0.1f);
        Assert.Empty(p);
    }

    [Fact]
    public void HandHapticFadeController_drives_by_slider_then_fades_from_it()
    {
        Host.Reset();
        int done = 0;
        var fc = Scene.Add<HandHapticFadeController>(c =>
        {
            c.proportionalMin = 0.8f; c.proportionalMax = 0.2f;
            c.fadeDuration = 0.03f; c.fadeCurve = AnimationCurve.Linear(0, 1, 1, 0);
            c.onFadeFinished.AddListener(() => done++);
        });
        var p = Pulses(fc);
        // Slider 0.5 lies midway between proportionalMin and proportionalMax, giving strength 0.5
        // whichever end maps to which.
        fc.SetSliderValue(0.5f);
        Host.Run(0.05f);
        // At least three pulses in 0.05 s show the slider keeps driving a continuous output.
        Assert.True(p.Count >= 3);
        Assert.All(p, x => Assert.Equal(0.5f, x.strength, 3));

        fc.mappingMode = HandHapticFadeController.SliderMappingMode.Threshold;
        // In Threshold mode slider 0.6 produces one pulse at 0.6 per Step.
        fc.SetSliderValue(0.6f);
        p.Clear();
        Host.Step();
        Assert.Equal(0.6f, p.Single().strength, 3);

        // Slider 0.1 produces nothing for 0.05 s in the same mode.
        fc.SetSliderValue(0.1f);
        p.Clear();
        Host.Run(0.05f);
        Assert.Empty(p);

        fc.SetSliderValue(0.9f);
        p.Clear();
        // The fade starts at 1 and falls a third per 0.01 s pulse over its 0.03 s on the 1→0
        // curve, and onFadeFinished then fires once.
        fc.StartFadeFromCurrent();
        Host.Run(0.1f);
        Assert.Equal(new[] { 1f, 0.667f, 0.333f }, p.Take(3).Select(x => (float)System.Math.Round(x.strength, 3)));
        Assert.Equal(1, done);

        // The listener acts on the second finish and chains a 1 s slow fade.
        fc.onFadeFinished.AddListener(() => { if (done == 2) fc.StartSlowFadeSeconds(1f); });
        fc.StartFadeFromStrength(1f);
        Host.Run(0.1f);              // the listener chains a 1 s fade, which StopFade still stops
        fc.StopFade();
        p.Clear();
        Host.Run(0.1f);
        Assert.Empty(p);
    }
}
