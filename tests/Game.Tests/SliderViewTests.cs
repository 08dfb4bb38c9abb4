/*
 * Tests slider-driven views and small UI helpers: circle scaling, a shake above a threshold, a
 * countdown with text, a dialog offset binder backed by a settings manager and PlayerPrefs, a
 * dropdown report, dialog text writers, and a gauge capped by unlocked stages. UI objects come
 * from UiParts and fields are set through Scene.Add before activation.
 */
using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

// Slider views, counters and dialog text.
public class SliderViewTests
{
    [Fact]
    public void CircularScaleSliderView_scales_circle_with_normalized_slider_value()
    {
        Host.Reset();
        // Value 15 in 10 to 20 normalizes to 0.5, which maps into scale 1 to 3 as 1 + 0.5 × 2 = 2.
        var sl = UiParts.Slider(10, 20); sl.value = 15f;
        var circle = UiParts.New<RectTransform>();
        var got = new List<float>();
        var v = Scene.Add<CircularScaleSliderView>(x => { Scene.Set(x, "targetSlider", sl); Scene.Set(x, "circleImageRect", circle); Scene.Set(x, "minScale", 1f); Scene.Set(x, "maxScale", 3f); x.OnNormalizedValueApplied.AddListener(got.Add); });
        Assert.Equal(Vector3.one * 2f, circle.localScale);
        sl.value = 20f;
        Assert.Equal(Vector3.one * 3f, circle.localScale);
        // Raw 0 is below the minimum of 10, so the slider holds 10 and the normalized value
        // applied is 0.
        v.SetSliderRawValue(0f);
        Assert.Equal(10f, sl.value);
        Assert.Equal(new[] { 0.5f, 1f, 0f }, got);
        // Without references the view turns itself off.
        Assert.False(Scene.Add<CircularScaleSliderView>().enabled);
    }

    [Fact]
    public void CircularSliderThresholdVibration_shakes_target_above_threshold_only()
    {
        Host.Reset();
        var sl = UiParts.Slider();
        var target = UiParts.New<RectTransform>();
        target.localPosition = new Vector3(5, 5, 0);
        var v = Scene.Add<CircularSliderThresholdVibration>(x => { Scene.Set(x, "targetSlider", sl); Scene.Set(x, "vibrationTarget", target); });
        Host.Run(0.2f);
        Assert.Equal(new Vector3(5, 5, 0), target.localPosition);
        // Above the threshold the target takes several distinct positions over 20 frames, all
        // within 3 units of its rest point (5,5,0).
        sl.value = 0.95f;
        var seen = new HashSet<Vector3>();
        for (int i = 0; i < 20; i++) { Host.Step(); seen.Add(target.localPosition); }
        Assert.True(seen.Count > 2);
        Assert.All(seen, p => Assert.True((p - new Vector3(5, 5, 0)).magnitude <= 3.001f));
        // Dropping below the threshold restores the rest position at once, without a step.
        sl.value = 0.5f;
        Assert.Equal(new Vector3(5, 5, 0), target.localPosition);
        sl.value = 1f;
        // ForceStopVibration stops the shake even though the value stays at 1.
        v.ForceStopVibration();
        Host.Run(0.2f);
        Assert.Equal(new Vector3(5, 5, 0), target.localPosition);
    }

    [Fact]
    public void CircularSliderThresholdVibration_shakes_again_after_the_object_is_reactivated()
    {
        Host.Reset();
        var sl = UiParts.Slider(); sl.value = 1f;
        var target = UiParts.New<RectTransform>();
        var v = Scene.Add<CircularSliderThresholdVibration>(x => { Scene.Set(x, "targetSlider", sl); Scene.Set(x, "vibrationTarget", target); });
        // Deactivating and reactivating above the threshold must let the shake start again.
        v.gameObject.SetActive(false);
        v.gameObject.SetActive(true);
        var seen = new HashSet<Vector3>();
        for (int i = 0; i < 20; i++) { Host.Step(); seen.Add(target.localPosition); }
        Assert.True(seen.Count > 2);
    }

    [Fact]
    public void CountdownEventTrigger_counts_down_shows_text_and_fires_once_at_min()
    {
        Host.Reset();
        var txt = UiParts.New<TextMeshProUGUI>();
        List<string> log = null;
        var c = Scene.Add<CountdownEventTrigger>(x => { Scene.Set(x, "maxValue", 3); Scene.Set(x, "counterText", txt); log = EventFields.Listen(x, "onMinValueReached"); });
        Assert.Equal("残り: 3", txt.text);
        c.DecrementCount(); c.DecrementCount();
        Assert.Equal("残り: 1", txt.text);
        Assert.Empty(log);
        // The third decrement reaches 0 and fires once; the fourth fires nothing more.
        c.DecrementCount(); c.DecrementCount();
        Assert.Single(log);
        Assert.Equal(0, c.GetCurrentCount());
        c.ResetCount();
        Assert.False(c.IsMinReached());
        // A count set below the minimum counts as min reached.
        c.SetCount(-5);
        Assert.True(c.IsMinReached());
        c.enabled = false;
        // While disabled, ResetCount does not restore the maximum, and the count reads 0.
        c.ResetCount();
        Assert.Equal(0, c.GetCurrentCount());
    }

    [Fact]
    public void DialogPositionSliderBinder_drives_offset_from_slider_and_buttons()
    {
        Host.Reset();
        var s = Scene.Add<DialogPositionSettingsManager>(x => { Scene.Set(x, "minOffset", -1f); Scene.Set(x, "maxOffset", 1f); });
        var sl = UiParts.Slider(0, 9);
        var label = UiParts.New<TextMeshProUGUI>();
        var up = UiParts.New<Button>(); var reset = UiParts.New<Button>();
        Scene.Add<DialogPositionSliderBinder>(x => { Scene.Set(x, "targetSlider", sl); Scene.Set(x, "valueLabel", label); Scene.Set(x, "increaseButton", up); Scene.Set(x, "resetButton", reset); Scene.Set(x, "stepAmount", 0.5f); });
        // The asserted pairs (slider 0.5, offset 0), (0.75, +0.5) and (1, 1) lie on offset = 2 ×
        // value - 1 across the -1 to 1 range.
        Host.Step();
        Assert.Equal(0.5f, sl.value);
        Assert.Equal("0.00 m", label.text);
        sl.value = 0.75f;
        Assert.Equal(0.5f, s.VerticalOffset, 4);
        Assert.Equal("+0.50 m", label.text);
        // Two 0.5 steps from +0.5 would pass 1, but the offset stops at maxOffset 1.
        up.HostClick(); up.HostClick();
        Assert.Equal(1f, s.VerticalOffset);
        Assert.Equal(1f, sl.value);
        // Reset sets the offset to 0 and stores it; reading with a default of 9 shows that 0 was
        // written under that key.
        reset.HostClick();
        Assert.Equal(0.5f, sl.value);
        Assert.Equal(0f, PlayerPrefs.GetFloat("BG2_DialogVerticalOffset", 9f));
    }

    [Fact]
    public void DropdownSample_reports_selection_or_asks_for_one()
    {
        Host.Reset();
        var txt = UiParts.New<TextMeshProUGUI>();
        var plain = UiParts.New<TMP_Dropdown>(); var withPh = UiParts.New<TMP_Dropdown>();
        foreach (var d in new[] { plain, withPh }) d.options.AddRange(new[] { new TMP_Dropdown.OptionData("a"), new TMP_Dropdown.OptionData("b") });
        withPh.placeholder = UiParts.New<TextMeshProUGUI>();
        withPh.value = -1;
        var s = Scene.Add<DropdownSample>(x => { Scene.Set(x, "text", txt); Scene.Set(x, "dropdownWithoutPlaceholder", plain); Scene.Set(x, "dropdownWithPlaceholder", withPh); });
        // The placeholder dropdown at -1 counts as no selection, so the error text is shown.
        s.OnButtonClick();
        Assert.Equal("Error: Please make a selection", txt.text);
        plain.value = 1; withPh.value = 0;
        s.OnButtonClick();
        // The plain dropdown's index comes first, then the placeholder one's, joined by " - ".
        Assert.Equal("Selected values:\n1 - 0", txt.text);
    }

    [Fact]
    public void DynamicDialogResizer_and_SubDialog_write_dialog_text()
    {
        Host.Reset();
        var t = UiParts.New<Text>();
        var r = Scene.Add<DynamicDialogResizer>(x => { x.dialogText = t; x.dialogBackground = UiParts.New<RectTransform>(); });
        Host.Step();
        // After the first step the resizer has written its initial message.
        Assert.Equal("初期メッセージ", t.text);
        r.UpdateDialogSize("次");
        Assert.Equal("次", t.text);
        var sub = UiParts.New<TextMeshProUGUI>();
        var d = Scene.Add<SubDialog>(x => Scene.Set(x, "subText", sub));
        d.SetText("hello");
        Assert.Equal("hello", sub.text);
        Assert.True(d.gameObject.activeSelf);
        // Empty text hides the sub dialog, while one with no subText reference stays active.
        d.SetText("");
        Assert.False(d.gameObject.activeSelf);
        var bare = Scene.Add<SubDialog>();
        bare.SetText("");
        Assert.True(bare.gameObject.activeSelf);
    }

    [Fact]
    public void GaugeClampController_limits_slider_by_unlocked_stage()
    {
        Host.Reset();
        var go = new GameObject("g"); go.SetActive(false);
        var c = go.AddComponent<GaugeClampController>();
        // The test never adds a Slider, so this one came with the controller, and its max is set
        // before activation.
        var sl = go.GetComponent<Slider>(); sl.maxValue = 100f;
        go.SetActive(true);
        sl.value = 50f;
        // The first cap turns 50 into 30; each UnlockNext raises the cap to 60, then 90, then the
        // full 100.
        Assert.Equal(30f, sl.value);
        c.UnlockNext();
        sl.value = 80f;
        Assert.Equal(60f, sl.value);
        c.UnlockNext();
        sl.value = 95f;
        Assert.Equal(90f, sl.value);
        c.UnlockNext();
        sl.value = 100f;
        Assert.Equal(100f, sl.value);
        // ResetToLimitA pulls the value back down to the first cap of 30.
        c.ResetToLimitA();
        Assert.Equal(30f, sl.value);
        // With useLimitC off, unlocking A and B leaves 99 unclamped.
        Host.Set(c, "useLimitC", false);
        c.UnlockA(); c.UnlockB();
        sl.value = 99f;
        Assert.Equal(99f, sl.value);
    }
}
