/*
 * Checks gauge sliders, a fill pulse, a sequence of gauges, global gauge binders and per-part
 * gauge UIs. Each is created in a reset host scene and changed through its public methods or
 * sources, and the facts read slider values, text, colours, active flags and logged events.
 * Durations passed to Host.Run set the expected fills directly; for example, 3.2 seconds of
 * increase reads as "32".
 */
using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

// Gauge sliders fed by game sources, pulses and gauge sequences.
public class GaugeUiTests
{
    /// <summary>
    /// The object stays inactive while components are added and set up, so in Unity the gauge's
    /// Awake and OnEnable run only on activation, after its fields are wired. Passing active false
    /// builds a gauge that starts hidden.
    /// </summary>
    static TriggerGaugeSlider Gauge(System.Action<TriggerGaugeSlider> setup = null, bool active = true)
    {
        var go = new GameObject("gauge"); go.SetActive(false);
        go.AddComponent<Slider>();
        var g = go.AddComponent<TriggerGaugeSlider>();
        setup?.Invoke(g);
        go.SetActive(active);
        return g;
    }

    [Fact]
    public void GaugePulseOnIncrease_tints_fill_on_rises_only_then_restores()
    {
        Host.Reset();
        var sl = UiParts.Slider(0, 10);
        var fill = UiParts.New<RectTransform>();
        var img = fill.gameObject.AddComponent<Image>(); img.color = Color.black;
        sl.fillRect = fill;
        var p = Scene.Add<GaugePulseOnIncrease>(x => Scene.Set(x, "slider", sl));
        // A rise from 0 to 5 tints the black fill red within a frame, and 0.2 s later the fill is
        // back to black.
        sl.value = 5f;
        Host.Step();
        Assert.True(img.color.r > 0.8f);
        Host.Run(0.2f);
        Assert.Equal(Color.black, img.color);
        // Neither the drop to 2 nor the following 0.001 rise produces a tint.
        sl.value = 2f;
        sl.value = 2.001f;
        Host.Step();
        Assert.Equal(Color.black, img.color);
        // PulseRaw(0.5) gives a weaker tint than the rise to 5, with red above 0.4.
        p.PulseRaw(0.5f);
        Host.Step();
        Assert.True(img.color.r > 0.4f);
        // Disabling the component restores the original colour at once, without a frame.
        p.enabled = false;
        Assert.Equal(Color.black, img.color);
    }

    [Fact]
    public void GaugeSequenceManager_shows_one_gauge_at_a_time_in_order()
    {
        Host.Reset();
        // The null entry is a gap the manager has to step over, and the third gauge starts
        // inactive.
        var gs = new List<TriggerGaugeSlider> { Gauge(), null, Gauge(active: false) };
        var m = Scene.Add<GaugeSequenceManager>(x => Scene.Set(x, "gauges", gs));
        gs[0].AddGaugeValue(40f);
        // After the first frame only gauge 0 is shown, and the 40 added before that frame no
        // longer appears on its slider.
        Host.Step();
        Assert.True(gs[0].gameObject.activeSelf);
        Assert.False(gs[2].gameObject.activeSelf);
        Assert.Equal(0f, gs[0].GetComponent<Slider>().value);
        // Two calls move from gauge 0 past the null slot to gauge 2.
        m.ActivateNextGauge();
        m.ActivateNextGauge();
        Assert.False(gs[0].gameObject.activeSelf);
        Assert.True(gs[2].gameObject.activeSelf);
        // Calling again at the last gauge leaves it shown rather than wrapping around.
        m.ActivateNextGauge();
        Assert.True(gs[2].gameObject.activeSelf);
        // ActivateGauge jumps straight to an index and hides the other gauge.
        m.ActivateGauge(0);
        Assert.True(gs[0].gameObject.activeSelf);
        Assert.False(gs[2].gameObject.activeSelf);
    }

    [Fact]
    public void TriggerGaugeSlider_fills_pauses_and_fires_thresholds_and_max()
    {
        Host.Reset();
        var txt = UiParts.New<TextMeshProUGUI>();
        var log = new List<string>();
        TriggerGaugeSlider.ThresholdSetting Th(float v, bool once)
        {
            var t = new TriggerGaugeSlider.ThresholdSetting { thresholdValue = v, triggerOnce = once, cooldown = 0f, onReached = new UnityEvent() };
            t.onReached.AddListener(() => log.Add("t" + v)); return t;
        }
        var g = Gauge(x => { Scene.Set(x, "gaugeValueText", txt); Scene.Set(x, "thresholds", new List<TriggerGaugeSlider.ThresholdSetting> { Th(30, true), Th(50, false) });
            x.OnGaugeMax.AddListener(() => log.Add("max")); x.OnGaugeStop.AddListener(() => log.Add("stop")); });
        var sl = g.GetComponent<Slider>();
        // Increase runs at 10 per second, so 3.2 s gives 32, past 30 but short of 50.
        g.StartIncrease();
        Host.Run(3.2f);
        Assert.Equal(new[] { "t30" }, log);
        Assert.Equal("32", txt.text);
        // Pausing logs "stop" and holds 32 for the next second. Resuming for 2 s then reaches 52
        // and fires t50.
        g.PauseGauge();
        Host.Run(1f);
        Assert.Equal(32f, sl.value, 0);
        g.ResumeGauge();
        Host.Run(2f);
        Assert.Equal(new[] { "t30", "stop", "t50" }, log);
        // StopGauge logs the second "stop". From 52, -30 gives 22, and the 80 added right away
        // leaves the value between 20 and 25.
        g.StopGauge();
        g.AddGaugeValue(-30f);
        g.AddGaugeValue(80f);
        Assert.InRange(sl.value, 20f, 25f);
        Host.Run(0.6f);
        // The 80 added 0.6 s later fills to 100, clamped. t50 fires again because it is not
        // once-only, then max fires, while t30 stays silent.
        g.AddGaugeValue(80f);
        Assert.Equal(100f, sl.value);
        Assert.Equal(new[] { "t30", "stop", "t50", "stop", "t50", "max" }, log);
        g.ResetGauge();
        // A blocked slow add changes nothing. Once unblocked, the 20 arrives at about 10 per
        // second: near 10 after 1 s and exactly 20 after 2.5 s, with no overshoot.
        g.SetSlowAddBlocked(true);
        g.AddGaugeValueSlow(20f);
        Host.Step();
        Assert.Equal(0f, sl.value);
        g.SetSlowAddBlocked(false);
        g.AddGaugeValueSlow(20f);
        Host.Run(1f);
        Assert.InRange(sl.value, 9f, 11f);
        Host.Run(1.5f);
        Assert.Equal(20f, sl.value, 3);
    }

    [Fact]
    public void GlobalGaugesSliderBinder_shows_awaken_and_sensitivity_and_resets_on_level_up()
    {
        Host.Reset();
        var acc = UiParts.Acc("A");
        var coord = Scene.Add<BrushLevelCoordinator3Way>();
        Scene.Add<GlobalSensitivityGaugeSimple>(g => g.accumulator = acc);
        var aw = UiParts.Slider(); var se = UiParts.Slider(0, 10);
        var awT = UiParts.New<TextMeshProUGUI>(); var seT = UiParts.New<TextMeshProUGUI>();
        // No source references are set, so the binder finds the coordinator and the gauge itself,
        // and no warning is logged.
        var b = Scene.Add<GlobalGaugesSliderBinder>(x => { Scene.Set(x, "awakenSlider", aw); Scene.Set(x, "sensitivitySlider", se); Scene.Set(x, "awakenText", awT); Scene.Set(x, "sensitivityText", seT); });
        // Awaken 42.7 shows as 0.427 on the 0 to 1 slider and as "42" in text, cut rather than
        // rounded.
        coord.ForceSetAwaken(42.7f);
        Assert.Equal(0.427f, aw.value, 3);
        Assert.Equal("42", awT.text);
        // 30 of 100 points shows as 3 on the 0 to 10 slider and as "30".
        acc.AddPoint("A", 30f);
        Host.Step();
        Assert.Equal(3f, se.value, 3);
        Assert.Equal("30", seT.text);
        // A level change clears awaken to 0 and the sensitivity text to "0".
        b.OnAnyLevelChanged_Int(2);
        Assert.Equal(0f, aw.value);
        Assert.Equal("0", seT.text);
        Assert.DoesNotContain(Host.LogEntries, e => e.type == LogType.Warning);
        // With auto-find off and nothing wired, this binder accounts for both expected warnings.
        Scene.Add<GlobalGaugesSliderBinder>(x => Scene.Set(x, "autoFindSources", false));
        Assert.Equal(2, Host.LogEntries.FindAll(e => e.type == LogType.Warning).Count);
    }

    [Fact]
    public void MultiTagPointGaugeUI_shows_tag_points_and_hides_gauges()
    {
        Host.Reset();
        var acc = Scene.Add<MultiTagOverlapPointAccumulator>(a => a.tagConfigs.AddRange(new[] {
            new MultiTagOverlapPointAccumulator.TagPointConfig { targetTag = "Head" }, new MultiTagOverlapPointAccumulator.TagPointConfig { targetTag = "Hand" } }));
        var s1 = UiParts.Slider(0, 100); var s2 = UiParts.Slider(0, 100);
        var t1 = UiParts.New<TextMeshProUGUI>(); var l2 = UiParts.New<TextMeshProUGUI>();
        var ui = Scene.Add<MultiTagPointGaugeUI>(x => { x.pointAccumulator = acc; x.gaugeUIs.AddRange(new[] {
            new MultiTagPointGaugeUI.TagGaugeUI { tagName = "Head", slider = s1, valueText = t1 },
            new MultiTagPointGaugeUI.TagGaugeUI { tagName = "Hand", slider = s2, label = l2 } }); });
        // Raw points go to 0 to 100 sliders, so 42.9 stays 42.9 while the text reads "42".
        acc.AddPoint("Head", 42.9f); acc.AddPoint("Hand", 10f);
        Host.Step();
        Assert.Equal(42.9f, s1.value, 3);
        Assert.Equal("42", t1.text);
        Assert.Equal(10f, s2.value);
        // Hiding "Hand" deactivates its slider and label, and its slider stops following points
        // while hidden.
        ui.HideGauge("Hand");
        Assert.False(s2.gameObject.activeSelf);
        Assert.False(l2.gameObject.activeSelf);
        acc.AddPoint("Hand", 20f);
        Host.Step();
        Assert.Equal(10f, s2.value);
        // Showing all gauges again brings the slider up to the current 10 + 20 = 30 after a frame.
        ui.SetAllGaugesVisible(true);
        Host.Step();
        Assert.Equal(30f, s2.value);
    }

    [Fact]
    public void SensitivityGaugeUIManager_mirrors_each_gauge_and_part_name()
    {
        Host.Reset();
        var g1 = Scene.Add<VRMassageGaugeController>();
        var preset = ScriptableObject.CreateInstance<GaugeDeltaPreset>();
        // At speed 1000, the delta of 40 is fully applied within the 0.2 s run.
        preset.sensitivityDelta = 40f; preset.gaugeSpeed = 1000f;
        var s1 = UiParts.Slider(0, 100); var s2 = UiParts.Slider(0, 100);
        var lab = UiParts.New<TextMeshProUGUI>();
        var group = new GameObject("grp"); group.SetActive(false);
        // The manager activates the inactive group, mirrors the gauge to its slider and writes
        // partName to the label. The second set has no gauge, and its slider stays at 0.
        Scene.Add<SensitivityGaugeUIManager>(x => x.allGauges.AddRange(new[] {
            new SensitivityGaugeUIManager.GaugeUISet { gauge = g1, slider = s1, labelTMP = lab, groupObject = group, partName = "むね" },
            new SensitivityGaugeUIManager.GaugeUISet { slider = s2 } }));
        g1.AddGaugeByPreset(preset);
        Host.Run(0.2f);
        Assert.True(group.activeSelf);
        Assert.Equal(40f, s1.value, 3);
        Assert.Equal("むね", lab.text);
        Assert.Equal(0f, s2.value);
    }
}
