using System;
using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

// Rising and patterned slider pulses, event groups and photo selection.
public class PulseEventTests
{
    /// <summary>
    /// more runs after the defaults, so a caller can override any of them or add listeners.
    /// </summary>
    static UISliderRisingPulseControllerMultiStage Rising(Slider sl, float speed, Action<UISliderRisingPulseControllerMultiStage> more = null) =>
        Scene.Add<UISliderRisingPulseControllerMultiStage>(x => { Scene.Set(x, "targetSlider", sl); Scene.Set(x, "riseSpeed", speed); Scene.Set(x, "maxPulseAmplitude", 0f); more?.Invoke(x); });

    [Fact]
    public void UISliderRisingPulseControllerMultiStage_rises_fires_stages_and_cycles()
    {
        Host.Reset();
        var sl = UiParts.Slider(0, 100);
        var lab = UiParts.New<TextMeshProUGUI>();
        var stages = new List<int>(); int cycles = 0, atMax = 0;
        // Uses ByAbsolute reset; the second run below checks that the value starts again near 0
        // and that one cycle is counted.
        var r = Rising(sl, 50f, x => { Scene.Set(x, "valueLabel", lab); Scene.Set(x, "resetMode", UISliderRisingPulseControllerMultiStage.ResetMode.ByAbsolute);
            x.OnStageTriggeredIndex.AddListener(stages.Add); x.OnCycleCompleted.AddListener(() => cycles++); x.OnReachedMaxWithoutReset.AddListener(() => atMax++); });
        // At 50 per second, 1.05 s gives about 52.5, hence the 50–54 range; stages 0 and 1 have
        // fired by then.
        Host.Run(1.05f);
        Assert.InRange(sl.value, 50f, 54f);
        Assert.Equal(new[] { 0, 1 }, stages);
        // The label shows the slider value rounded to a whole number.
        Assert.Equal(Mathf.RoundToInt(sl.value).ToString(), lab.text);
        // Another 52.5 would pass 100: stages 2 and 3 fire, one cycle completes and the value
        // starts again low.
        Host.Run(1.05f);
        Assert.Equal(new[] { 0, 1, 2, 3 }, stages);
        Assert.Equal(1, cycles);
        Assert.InRange(sl.value, 0f, 10f);
        // Mode 0 makes the value stop at the top: 99 plus 0.1 s at 50 per second is 104, held at
        // 100, and the reached-max event fires once.
        r.SetResetModeByInt(0);
        r.SetValue(99f);
        Host.Run(0.1f);
        Assert.Equal(100f, sl.value);
        Assert.Equal(1, atMax);
        // After StopPulse the value no longer rises: 100 − 40 stays at 60 through 0.2 s.
        r.StopPulse();
        r.AddValue(-40f);
        Host.Run(0.2f);
        Assert.Equal(60f, sl.value);
    }

    [Fact]
    public void UISliderLimitRangeController_stops_rise_at_limit_fluctuates_and_resumes()
    {
        Host.Reset();
        // target's value of 80 is the limit for src's rise.
        var src = UiParts.Slider(0, 100); var target = UiParts.Slider(0, 100); target.value = 80f;
        var rise = Rising(src, 100f);
        var log = new List<string>();
        var c = Scene.Add<UISliderLimitRangeController>(x => { Scene.Set(x, "sourceController", rise); Scene.Set(x, "targetSlider", target); Scene.Set(x, "fluctuationSpeed", 1000f);
            x.OnLimitReached.AddListener(() => log.Add("limit")); x.OnResumeRise.AddListener(() => log.Add("resume")); });
        // At 100 per second, src reaches 80 within the first second and is held there.
        Host.Run(1f);
        Assert.InRange(src.value, 80f, 82f);
        float held = src.value;
        // While src is held it does not move, the target slider is moved within 70..80, and the
        // limit event fires once.
        Host.Run(2f);
        Assert.Equal(held, src.value);
        Assert.InRange(target.value, 70f, 80f);
        Assert.Equal(new[] { "limit" }, log);
        rise.SetValue(10f);
        // Resuming from 10 gives about 15 after 0.5 s, which matches 10 per second rather than the
        // source's 100.
        c.ResumeRise(10f);
        Host.Run(0.5f);
        Assert.InRange(src.value, 14f, 16f);
        Assert.Equal(new[] { "limit", "resume" }, log);
        // A limit controller with no source or target set ends up disabled.
        Assert.False(Scene.Add<UISliderLimitRangeController>().enabled);
    }

    [Fact]
    public void UISliderPulseFixedPattern_loops_a_seeded_pattern_frame_by_frame()
    {
        Host.Reset();
        var sl = UiParts.Slider(0, 50);
        var lab = UiParts.New<TextMeshProUGUI>();
        var got = new List<float>();
        // A pattern of 3 steps at 2 frames per step repeats every 6 frames; useSeed makes
        // regeneration reproduce the same values.
        var p = Scene.Add<UISliderPulseFixedPattern>(x => { Scene.Set(x, "targetSlider", sl); Scene.Set(x, "valueLabel", lab); Scene.Set(x, "useSeed", true);
            Scene.Set(x, "patternLength", 3); Scene.Set(x, "framesPerStep", 2); x.OnAppliedValue.AddListener(got.Add); });
        for (int i = 0; i < 12; i++) Host.Step();
        Assert.True(got.Count >= 12);
        // Each applied value equals the one 6 frames later.
        for (int i = 0; i + 6 < got.Count; i++) Assert.Equal(got[i], got[i + 6]);
        // The first two frames belong to the same step.
        Assert.Equal(got[0], got[1]);
        // Every value is a whole number inside the slider's 0..50 range.
        Assert.All(got, v => Assert.True(v >= 0f && v <= 50f && v == Mathf.Round(v)));
        Assert.Equal(((int)sl.value).ToString(), lab.text);
        var first = new List<float>(got.GetRange(0, 6));
        p.StopPulse();
        int n = got.Count;
        // After StopPulse, no further values are applied.
        Host.Run(0.2f);
        Assert.Equal(n, got.Count);
        // Regenerating with the seed and restarting must reproduce the first 6 values.
        p.GeneratePattern(); got.Clear();
        p.StartPulse();
        for (int i = 0; i < 6; i++) Host.Step();
        Assert.Equal(first, got.GetRange(0, 6));
    }

    [Fact]
    public void UnityEventGroupCycler_runs_groups_in_turn_with_delays()
    {
        Host.Reset();
        var log = new List<string>();
        UnityEventGroupCycler.TimedUnityEvent Ev(string n, float d) { var e = new UnityEvent(); e.AddListener(() => log.Add(n)); return new UnityEventGroupCycler.TimedUnityEvent { name = n, delaySeconds = d, action = e }; }
        // G0 holds a at no delay, a null entry, and b after 0.5 s; G1 holds c.
        var groups = new List<UnityEventGroupCycler.EventGroup> {
            new UnityEventGroupCycler.EventGroup { groupName = "G0", events = { Ev("a", 0f), null, Ev("b", 0.5f) } },
            new UnityEventGroupCycler.EventGroup { groupName = "G1", events = { Ev("c", 0f) } } };
        var lab = UiParts.New<TextMeshProUGUI>();
        var c = Scene.Add<UnityEventGroupCycler>(x => { Scene.Set(x, "groups", groups); Scene.Set(x, "currentGroupLabel", lab); });
        // Before any trigger, the label shows group 0.
        Assert.Equal("Current Group: [0] G0", lab.text);
        c.TriggerNextGroup();
        Host.Step();
        // a runs at once, and the null entry does not stop b from running later.
        Assert.Equal(new[] { "a" }, log);
        // This trigger arrives while b is still pending. The log after 0.6 s holds only a and b,
        // so under the default busy mode it starts nothing, while the label names group 1.
        c.TriggerNextGroup();
        Assert.Equal("Current Group: [1] G1", lab.text);
        Host.Run(0.6f);
        Assert.Equal(new[] { "a", "b" }, log);
        c.TriggerNextGroup();
        Host.Step();
        // G1 runs c, and the label wraps back to group 0.
        Assert.Equal("c", log[^1]);
        Assert.Equal("Current Group: [0] G0", lab.text);
        // With InterruptAndAdvance, a trigger during a pending delay cancels it and runs the next
        // group, so b never runs and c does.
        Host.Set(c, "busyMode", UnityEventGroupCycler.BusyTriggerMode.InterruptAndAdvance);
        log.Clear();
        c.TriggerGroupByIndex(0);
        Host.Step();
        c.TriggerNextGroup();
        Host.Run(1f);
        Assert.Equal(new[] { "a", "c" }, log);
        // Disabling the cycler leaves the label showing group 0.
        c.enabled = false;
        Assert.Equal("Current Group: [0] G0", lab.text);
    }

    [Fact]
    public void UnityEventGroupCycler_runs_zero_delay_groups_on_every_trigger()
    {
        Host.Reset();
        int n = 0;
        var e = new UnityEvent(); e.AddListener(() => n++);
        var groups = new List<UnityEventGroupCycler.EventGroup> {
            new UnityEventGroupCycler.EventGroup { events = { new UnityEventGroupCycler.TimedUnityEvent { action = e } } } };
        var c = Scene.Add<UnityEventGroupCycler>(x => Scene.Set(x, "groups", groups));
        // Two triggers with no frame between them both run the zero-delay event, so such a group
        // does not leave the cycler busy.
        c.TriggerNextGroup();
        c.TriggerNextGroup();
        Assert.Equal(2, n);
    }

    [Fact]
    public void GrabReleaseUnityEventListRouter_routes_grab_and_release_to_active_list()
    {
        Host.Reset();
        var log = new List<string>();
        UnityEvent E(string n) { var e = new UnityEvent(); e.AddListener(() => log.Add(n)); return e; }
        var boom = new UnityEvent(); boom.AddListener(() => throw new InvalidOperationException("x"));
        var lab = UiParts.New<TextMeshProUGUI>();
        // defaultActiveIndex 5 is past the two lists, yet the label shows Hand, the first list.
        // Its grab list puts a null entry and a throwing event between g1 and g2.
        var r = Scene.Add<GrabReleaseUnityEventListRouter>(x => { x.activeListLabelText = lab; x.defaultActiveIndex = 5; x.eventLists = new[] {
            new GrabReleaseUnityEventListRouter.EventList { label = "Hand", onGrabEvents = new[] { E("g1"), null, boom, E("g2") }, onReleaseEvents = new[] { E("r1") } },
            new GrabReleaseUnityEventListRouter.EventList { label = "" } }; });
        Assert.Equal("Hand", lab.text);
        r.InvokeGrab(); r.InvokeRelease();
        // g2 still runs after the null entry and the exception; the two warnings match those two
        // entries.
        Assert.Equal(new[] { "g1", "g2", "r1" }, log);
        Assert.Equal(2, Host.LogEntries.FindAll(e => e.type == LogType.Warning).Count);
        r.NextList();
        // The second list has an empty label, so its name falls back to Index1.
        Assert.Equal("Index1", r.GetActiveLabel());
        r.InvokeGrab();
        // That list has no events, so the log stays at 3 entries.
        Assert.Equal(3, log.Count);
        r.SetActiveListByLabel("Hand");
        Assert.Equal("Hand", lab.text);
        // PrevList from index 0 wraps to the last list.
        r.PrevList();
        Assert.Equal("Index1", lab.text);
    }

    [Fact]
    public void VRPhotoSelectorUI_shows_remaining_shots_thumbnails_and_selects_photos()
    {
        Host.Reset();
        var cam = UiParts.New<Camera>();
        // photoLimit 3 sets the number of shots shown as remaining below.
        var mgr = Scene.Add<VRPhotoCaptureManager>(m => { m.photoCamera = cam; m.photoWidth = 4; m.photoHeight = 4; m.photoLimit = 3; });
        var count = UiParts.New<TextMeshProUGUI>();
        var thumbs = new[] { UiParts.New<RawImage>(), UiParts.New<RawImage>() };
        var buttons = new[] { UiParts.New<Button>(), UiParts.New<Button>() };
        var ph = new Texture2D(1, 1);
        var picked = new List<Texture2D>();
        var ui = Scene.Add<VRPhotoSelectorUI>(u => { u.photoManager = mgr; u.photoCountText = count; u.thumbnailImages = thumbs; u.selectButtons = buttons; u.placeholderTexture = ph; u.enableDebugLog = true; u.onPhotoSelected.AddListener(picked.Add); });
        Host.Step();
        // The count shows shots left: 3 before any photo, and 2 after one.
        Assert.Equal("3", count.text);
        Assert.Same(ph, thumbs[0].texture);
        // An empty slot shows the placeholder at alpha 0.3; a filled slot shows the photo in
        // white.
        Assert.Equal(0.3f, thumbs[0].color.a, 3);
        mgr.TakePhoto();
        Assert.Equal("2", count.text);
        Assert.Same(mgr.photoList[0], thumbs[0].texture);
        Assert.Equal(Color.white, thumbs[0].color);
        // Slot 1 has no photo yet: clicking it logs an error and selects nothing.
        buttons[1].HostClick();
        Assert.Empty(picked);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Error);
        buttons[0].HostClick();
        Assert.Equal(new[] { mgr.photoList[0] }, picked);
        Assert.Same(mgr.photoList[0], ui.GetSelectedPhoto());
    }
}
