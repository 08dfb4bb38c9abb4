/*
 * Tests components that watch or drive uGUI sliders: a mirror to read-only targets and labels, two
 * threshold monitors polled on an interval, an edge-triggered threshold trigger, an incrementer
 * that fires at max, an interval synchronizer writing the inverted value, a size mapper with
 * shake, and a TMP level counter. Fields are set before activation, and several tests end by
 * checking that a component with no configuration disables itself.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

// Slider watchers, mirrors, thresholds and counters.
public class SliderLogicTests
{
    /// <summary>
    /// Adds the Slider first so it exists when the component activates and reads its own slider.
    /// </summary>
    static T OnSlider<T>(Action<T> setup = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.AddComponent<Slider>();
        return Scene.On(go, setup);
    }

    [Fact]
    public void SliderMirrorDisplay_copies_source_value_to_targets_and_labels()
    {
        Host.Reset();
        var src = UiParts.Slider(0, 100); src.wholeNumbers = true; src.value = 10f;
        var t1 = UiParts.Slider(0, 100); var lab = UiParts.New<TextMeshProUGUI>();
        // MirrorTarget is a private nested type, so the target array is built by reflection; only
        // slot 0 is filled and slot 1 stays null.
        var mt = typeof(SliderMirrorDisplay).GetNestedType("MirrorTarget", BindingFlags.NonPublic);
        var arr = Array.CreateInstance(mt, 2);
        var a = Activator.CreateInstance(mt); Host.Set(a, "slider", t1); Host.Set(a, "valueLabel", lab); Host.Set(a, "suffix", "%");
        arr.SetValue(a, 0);
        int t1Events = 0; t1.onValueChanged.AddListener(_ => t1Events++);
        var got = new List<float>();
        var m = Scene.Add<SliderMirrorDisplay>(x => { Scene.Set(x, "sourceSlider", src); Scene.Set(x, "targets", arr); x.OnMirroredValueChanged.AddListener(got.Add); });
        // On activation each target becomes non-interactable and copies wholeNumbers from the
        // source, and its label shows the value with the % suffix.
        Assert.False(t1.interactable);
        Assert.True(t1.wholeNumbers);
        Assert.Equal("10%", lab.text);
        src.value = 42f;
        Assert.Equal(42f, t1.value);
        Assert.Equal("42%", lab.text);
        // Targets are written without raising their own onValueChanged, so listeners on a target
        // never see mirrored changes.
        Assert.Equal(0, t1Events);
        m.ApplyValue(7f);
        // The event fired for the initial 10 at activation, the source change to 42 and the direct
        // ApplyValue(7).
        Assert.Equal(new[] { 10f, 42f, 7f }, got);
        m.enabled = false;
        src.value = 50f;
        // While disabled the mirror no longer follows the source.
        Assert.Equal(7f, t1.value);
    }

    [Fact]
    public void SliderThresholdMonitor_fires_each_threshold_once_on_its_check_interval()
    {
        Host.Reset();
        var log = new List<string>();
        SliderThresholdMonitor.ThresholdConfig Cfg(float v) { var e = new UnityEvent(); e.AddListener(() => log.Add("" + v)); return new SliderThresholdMonitor.ThresholdConfig { Threshold = v, OnThresholdExceeded = e }; }
        var m = OnSlider<SliderThresholdMonitor>(x => Scene.Set(x, "_configs", new[] { Cfg(30), Cfg(60) }));
        var sl = m.GetComponent<Slider>();
        // uGUI's default maxValue is 1, so the monitor has set its slider to 100 by activation.
        Assert.Equal(100f, sl.maxValue);
        sl.value = 70f;
        // Crossings are not seen at once; the monitor checks on an interval, and the 0.25 s run
        // includes a check.
        Assert.Empty(log);
        Host.Run(0.25f);
        Assert.Equal(new[] { "30", "60" }, log);
        sl.value = 10f; Host.Run(0.3f); sl.value = 65f; Host.Run(0.3f);
        // Dropping to 10 and rising to 65 fires nothing more; after ResetThresholds, 65 fires both
        // 30 and 60 again.
        Assert.Equal(2, log.Count);
        m.ResetThresholds();
        Host.Run(0.3f);
        Assert.Equal(4, log.Count);
        // With no configs the monitor turns itself off.
        Assert.False(OnSlider<SliderThresholdMonitor>().enabled);
    }

    [Fact]
    public void SliderThresholdTrigger_reports_state_and_upward_crossings()
    {
        Host.Reset();
        var log = new List<string>();
        var d = new SliderThresholdTrigger.ThresholdData { thresholdValue = 50f, fireOnceStateBelow = true, onThresholdCrossed = new UnityEvent(), onStateAboveOrEqual = new UnityEvent(), onStateBelow = new UnityEvent() };
        d.onThresholdCrossed.AddListener(() => log.Add("cross"));
        d.onStateAboveOrEqual.AddListener(() => log.Add("above"));
        d.onStateBelow.AddListener(() => log.Add("below"));
        var t = OnSlider<SliderThresholdTrigger>(x => Scene.Set(x, "thresholds", new List<SliderThresholdTrigger.ThresholdData> { d }));
        var sl = t.GetComponent<Slider>(); sl.maxValue = 100f;
        // At activation the value 0 is below 50, so the state is reported once as below.
        Assert.Equal(new[] { "below" }, log);
        sl.value = 20f;
        sl.value = 60f;
        sl.value = 10f;
        sl.value = 50f;
        // Trace: 20 stays below without repeating, 60 reports above and an upward crossing, 10
        // drops below silently because of fireOnceStateBelow, and 50 counts as above-or-equal and
        // crosses again.
        Assert.Equal(new[] { "below", "above", "cross", "above", "cross" }, log);
        t.enabled = false; t.enabled = true;
        // Re-enabling reports the current state again, above for 50.
        Assert.Equal("above", log[^1]);
    }

    [Fact]
    public void SliderValueIncrementer_steps_slider_and_fires_on_reaching_max()
    {
        Host.Reset();
        var sl = UiParts.Slider();
        var txt = UiParts.New<TextMeshProUGUI>();
        int max = 0;
        // Max 3 with step 1.5: the second increment reaches 3, the third stays there, and
        // onMaxReached fires only once.
        var inc = Scene.Add<SliderValueIncrementer>(x => { Scene.Set(x, "targetSlider", sl); Scene.Set(x, "maxValue", 3f); Scene.Set(x, "incrementValue", 1.5f); Scene.Set(x, "valueText", txt); x.onMaxReached.AddListener(() => max++); });
        Assert.Equal(3f, sl.maxValue);
        inc.IncrementSliderValue();
        // The value label uses two decimals.
        Assert.Equal("1.50", txt.text);
        inc.IncrementSliderValue();
        inc.IncrementSliderValue();
        Assert.Equal(3f, sl.value);
        Assert.Equal(1, max);
        // With max raised to 5, the next steps go from 3 to 4.5 and then reach 5, firing again.
        inc.SetMaxValue(5f);
        inc.IncrementSliderValue(); inc.IncrementSliderValue();
        Assert.Equal(2, max);
        // With no slider an increment does nothing and fires nothing.
        inc.SetTargetSlider(null);
        inc.IncrementSliderValue();
        Assert.Equal(2, max);
    }

    [Fact]
    public void SliderValueIntervalSynchronizer_mirrors_inverted_value_at_intervals()
    {
        Host.Reset();
        var target = UiParts.Slider(0, 10);
        int targetEvents = 0; target.onValueChanged.AddListener(_ => targetEvents++);
        var s = OnSlider<SliderValueIntervalSynchronizer>(x => Scene.Set(x, "targetSlider", target));
        var src = s.GetComponent<Slider>(); src.maxValue = 10f;
        // Source 3 of 10 shows up on the target inverted as 10 - 3 = 7 once an interval passes.
        src.value = 3f;
        Host.Run(0.15f);
        Assert.Equal(7f, target.value);
        src.value = 8f;
        // One frame is too short for the next interval, so 7 remains; after 0.1 s more the target
        // shows 10 - 8 = 2.
        Host.Step();
        Assert.Equal(7f, target.value);
        Host.Run(0.1f);
        Assert.Equal(2f, target.value);
        // Writes to the target never raise its onValueChanged.
        Assert.Equal(0, targetEvents);
        Assert.False(OnSlider<SliderValueIntervalSynchronizer>().enabled);
    }

    [Fact]
    public void SliderValueSizeDeltaMapperWithShake_grows_shakes_and_fires_at_max()
    {
        Host.Reset();
        var sl = UiParts.Slider(0, 100);
        var size = UiParts.New<RectTransform>(); var root = UiParts.New<RectTransform>();
        root.anchoredPosition = new Vector2(10, 10);
        var log = new List<string>();
        var m = Scene.Add<SliderValueSizeDeltaMapperWithShake>(x => { Scene.Set(x, "targetSlider", sl); Scene.Set(x, "sizeTarget", size); Scene.Set(x, "shakeRoot", root);
            x.OnShakeStarted.AddListener(() => log.Add("shake")); x.OnSliderMaxReached.AddListener(() => log.Add("max")); });
        // Expected sizes: 40 at value 0, 60 at 85, and 120 at the maximum of 100, with no events
        // below max.
        Assert.Equal(new Vector2(40, 40), size.sizeDelta);
        sl.value = 85f;
        Assert.Equal(new Vector2(60, 60), size.sizeDelta);
        Assert.Empty(log);
        sl.value = 100f;
        Assert.Equal(new Vector2(120, 120), size.sizeDelta);
        // Reaching max moves shakeRoot off (10,10) and raises shake then max.
        Host.Run(0.2f);
        Assert.NotEqual(new Vector2(10, 10), root.anchoredPosition);
        Assert.Equal(new[] { "shake", "max" }, log);
        // ResetValue brings shakeRoot back to (10,10) and the size back to 40.
        m.ResetValue();
        Host.Run(0.2f);
        Assert.Equal(new Vector2(10, 10), root.anchoredPosition);
        Assert.Equal(new Vector2(40, 40), size.sizeDelta);
        // 500 is above the slider's max of 100, so it lands on max and fires shake and max again.
        m.SetSliderValue(500f);
        Assert.Equal(new[] { "shake", "max", "shake", "max" }, log);
    }

    [Fact]
    public void ThresholdEventTrigger_fires_each_threshold_once_until_reset()
    {
        Host.Reset();
        int hits = 0;
        var e = new UnityEvent(); e.AddListener(() => hits++);
        var t = OnSlider<ThresholdEventTrigger>(x => Scene.Set(x, "_thresholds", new[] { new ThresholdEventTrigger.ThresholdConfig { Threshold = 0.5f, OnThresholdExceeded = e } }));
        var sl = t.GetComponent<Slider>();
        // On the default 0 to 1 range, value 0 is under the 0.5 threshold, so nothing fires.
        Host.Run(0.3f);
        Assert.Equal(0, hits);
        sl.value = 0.6f;
        Host.Run(0.25f);
        Assert.Equal(1, hits);
        // Staying above 0.5 does not fire again until ResetThresholds.
        Host.Run(0.5f);
        Assert.Equal(1, hits);
        t.ResetThresholds();
        Host.Run(0.25f);
        Assert.Equal(2, hits);
        Assert.False(OnSlider<ThresholdEventTrigger>().enabled);
    }

    [Fact]
    public void TMPLevelIncrementer_counts_levels_from_its_events()
    {
        Host.Reset();
        var txt = UiParts.New<TextMeshProUGUI>();
        var l = Scene.Add<TMPLevelIncrementer>(x => { Scene.Set(x, "targetText", txt); Scene.Set(x, "startLevel", 1); });
        // The label shows the Lv prefix and startLevel 1 at activation.
        Assert.Equal("Lv1", txt.text);
        l.onLevelUp.Invoke(); l.onLevelUp.Invoke();
        Assert.Equal("Lv3", txt.text);
        // onReset returns the level to startLevel.
        l.onReset.Invoke();
        Assert.Equal(1, l.GetLevel());
        l.SetLevel(9);
        Assert.Equal("Lv9", txt.text);
        // Without a text target the level does not rise and stays at 0.
        var bare = Scene.Add<TMPLevelIncrementer>();
        bare.onLevelUp.Invoke();
        Assert.Equal(0, bare.GetLevel());
    }
}
