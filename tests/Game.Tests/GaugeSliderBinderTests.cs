/*
 * Checks components that copy gauge and tag-point values into sliders, text labels and an exposure
 * offset, wiring private fields with Scene.Set as each component is created. Accumulators come
 * from UiParts.Acc, which gives every tag a maximum of 100 points, so points and percent coincide
 * unless a fact changes the maximum. Facts step the host once after changing points so per-frame
 * updates run before asserting.
 */
using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

static class UiParts
{
    /// <summary>
    /// Without a name, the object is named after the component type.
    /// </summary>
    public static T New<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();
    public static Slider Slider(float min = 0f, float max = 1f) { var s = New<Slider>(); s.minValue = min; s.maxValue = max; return s; }
    public static MultiTagOverlapPointAccumulatorSimple Acc(params string[] tags)
    {
        var cfgs = new MultiTagOverlapPointAccumulatorSimple.TagPointConfig[tags.Length];
        for (int i = 0; i < tags.Length; i++) cfgs[i] = new MultiTagOverlapPointAccumulatorSimple.TagPointConfig { targetTag = tags[i], maxPoint = 100f };
        // Each tag is capped at 100 points.
        return Scene.Add<MultiTagOverlapPointAccumulatorSimple>(a => a.tagConfigs = cfgs);
    }
}

// Gauges and the sliders that show them.
public class GaugeSliderBinderTests
{
    [Fact]
    public void AccumulatorTagsResetOnLevelUp_zeroes_tags_and_refreshes_gauge_and_binder()
    {
        Host.Reset();
        var acc = UiParts.Acc("A", "B");
        var sl = UiParts.Slider(0, 100);
        // The binder shows tag A on a 0 to 100 slider, where 40 of 100 points is 40 percent and
        // shows as 40.
        var binder = Scene.Add<TagPointsSliderBinder>(b => { Scene.Set(b, "accumulator", acc); Scene.Set(b, "bindings", new[] { new TagPointsSliderBinder.TagBinding { tagName = "A", slider = sl } }); });
        var sent = new List<float>();
        var gauge = Scene.Add<GlobalSensitivityGaugeSimple>(g => { g.accumulator = acc; g.onSensitivityValue100Changed.AddListener(sent.Add); });
        var r = Scene.Add<AccumulatorTagsResetOnLevelUp>(x => { Scene.Set(x, "sensitivityGauge", gauge); Scene.Set(x, "tagBinder", binder); });
        acc.AddPoint("A", 40f); acc.AddPoint("B", 30f);
        Host.Step();
        Assert.Equal(40f, sl.value);
        // Before SetAccumulator is called, the level-up leaves the points untouched, so A still
        // reads 40.
        r.OnLevelUp(2);
        Assert.Equal(40f, acc.GetCurrentPoint("A"));
        r.SetAccumulator(acc);
        int before = sent.Count;
        // Once the accumulator is set, level-up zeroes both tags and updates the bound slider at
        // once, without a frame step. It also makes the gauge report exactly one new value.
        r.OnLevelUp(2);
        Assert.Equal(0f, acc.GetCurrentPoint("A"));
        Assert.Equal(0f, acc.GetCurrentPoint("B"));
        Assert.Equal(0f, sl.value);
        Assert.Equal(before + 1, sent.Count);
    }

    [Fact]
    public void AwakeGaugeUI_copies_manager_value_to_slider_and_logs_missing_refs()
    {
        Host.Reset();
        var mgr = Scene.Add<AwakeGaugeManager>();
        var sl = UiParts.Slider(0, 100);
        Scene.Add<AwakeGaugeUI>(u => { u.awakeGaugeManager = mgr; u.gaugeSlider = sl; });
        // This instance has neither a manager nor a slider, and exactly two errors are expected
        // for it.
        Scene.Add<AwakeGaugeUI>();
        mgr.Add(35f);
        // The slider takes the manager's value after a frame: 35, then 35 + 10 = 45.
        Host.Step();
        Assert.Equal(35f, sl.value);
        Assert.Equal(2, Host.LogEntries.FindAll(e => e.type == LogType.Error).Count);
        mgr.Add(10f);
        Host.Step();
        Assert.Equal(45f, sl.value);
    }

    [Fact]
    public void AwakenGaugeSliderBinder_sets_range_clamps_and_labels_percent()
    {
        Host.Reset();
        var sl = UiParts.Slider(5, 7);
        var label = UiParts.New<TextMeshProUGUI>();
        // The binder replaces the slider's 5 to 7 range with 0 to 100 in whole numbers.
        var b = Scene.Add<AwakenGaugeSliderBinder>(x => { Scene.Set(x, "targetSlider", sl); Scene.Set(x, "percentLabelTMP", label); });
        Assert.Equal(100f, sl.maxValue);
        Assert.True(sl.wholeNumbers);
        // 42.4 rounds to 42 on the whole-number slider and the label reads "42%". 150 is clamped
        // to "100%".
        b.SetAwakenPercent(42.4f);
        Assert.Equal(42f, sl.value);
        Assert.Equal("42%", label.text);
        b.SetAwakenPercent(150f);
        Assert.Equal("100%", label.text);
        var sl01 = UiParts.Slider(0, 5);
        sl01.wholeNumbers = true;
        // With sliderUses0to100 off, the range becomes 0 to 1 and 25 percent becomes 0.25. The
        // exact 0.25 shows that the earlier wholeNumbers setting was turned off, since it would
        // otherwise round.
        var n = Scene.Add<AwakenGaugeSliderBinder>(x => { Scene.Set(x, "targetSlider", sl01); Scene.Set(x, "sliderUses0to100", false); Scene.Set(x, "percentageDecimalDigits", 1); });
        n.SetAwakenPercent(25f);
        Assert.Equal(1f, sl01.maxValue);
        Assert.Equal(0.25f, sl01.value);
    }

    [Fact]
    public void TagPointsSliderBinder_maps_tag_percent_and_raw_points_to_sliders_and_text()
    {
        Host.Reset();
        var acc = UiParts.Acc("A", "B");
        // A's maximum becomes 120, so 30 points are 25 percent. That is 2.5 on the 0 to 10 slider
        // and "25" in its text.
        acc.SetMaxPoint("A", 120f);
        var sa = UiParts.Slider(0, 10); var sb = UiParts.Slider(0, 100);
        var ta = UiParts.New<TextMeshProUGUI>(); var tb = UiParts.New<TextMeshProUGUI>();
        // The null entry in the bindings is skipped without stopping the other two.
        Scene.Add<TagPointsSliderBinder>(b => { Scene.Set(b, "accumulator", acc); Scene.Set(b, "bindings", new[] {
            new TagPointsSliderBinder.TagBinding { tagName = "A", slider = sa, valueText = ta },
            null,
            new TagPointsSliderBinder.TagBinding { tagName = "B", normalizedPercent = false, slider = sb, valueText = tb, decimalDigits = 1 } }); });
        // B binds raw points with one decimal digit, so 12.34 stays 12.34 on the slider and shows
        // as "12.3".
        acc.AddPoint("A", 30f); acc.AddPoint("B", 12.34f);
        Host.Step();
        Assert.Equal(2.5f, sa.value);
        Assert.Equal("25", ta.text);
        Assert.Equal(12.34f, sb.value, 3);
        Assert.Equal("12.3", tb.text);
        // A manual slider change survives the next frame while the points stay the same.
        sa.value = 9f;
        Host.Step();
        Assert.Equal(9f, sa.value);
    }

    [Fact]
    public void BrightnessSliderBinder_maps_slider_and_buttons_to_exposure_offset()
    {
        Host.Reset();
        var profile = ScriptableObject.CreateInstance<VolumeProfile>();
        profile.Add<ColorAdjustments>();
        var volume = UiParts.New<Volume>();
        volume.sharedProfile = profile;
        var m = Scene.Add<BrightnessManager>(x => Scene.Set(x, "brightnessOverrideVolume", volume));
        var sl = UiParts.Slider(3, 9);
        var label = UiParts.New<TextMeshProUGUI>();
        var up = UiParts.New<Button>(); var reset = UiParts.New<Button>();
        Scene.Add<BrightnessSliderBinder>(x => { Scene.Set(x, "targetSlider", sl); Scene.Set(x, "valueLabel", label); Scene.Set(x, "increaseButton", up); Scene.Set(x, "resetButton", reset); });
        // A value of 0.5 lies outside the slider's 3 to 9 range, so the binder has replaced that
        // range, and the middle value maps to offset 0.
        Host.Step();
        Assert.Equal(0.5f, sl.value);
        Assert.Equal("0", label.text);
        // 0.75 gives +1.5 and 1 gives +3, consistent with offset = (value - 0.5) * 6. The label
        // adds a plus sign for positive values.
        sl.value = 0.75f;
        Assert.Equal(1.5f, m.ExposureOffset);
        Assert.Equal("+1.5", label.text);
        // Four increase clicks from +1.5 reach +3, where the slider sits at its top value of 1.
        up.HostClick(); up.HostClick(); up.HostClick(); up.HostClick();
        Assert.Equal(3f, m.ExposureOffset);
        Assert.Equal(1f, sl.value);
        // Reset returns the offset to 0 and the slider to its middle.
        reset.HostClick();
        Assert.Equal(0f, m.ExposureOffset);
        Assert.Equal(0.5f, sl.value);
    }

    [Fact]
    public void BrightnessSliderBinder_disables_itself_without_manager()
    {
        Host.Reset();
        var b = Scene.Add<BrightnessSliderBinder>();
        // With no BrightnessManager in the scene, the binder disables itself and logs a warning
        // during its first frame.
        Host.Step();
        Assert.False(b.enabled);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
    }
}
