/*
 * Drives AnalogBandInputSystem on one channel fed by a host value action, with presets applied by
 * name or at setup and emit modes chosen by index, counting band, slow-rise and burst events. The
 * last test checks that AnalogBandGroupEnabler keeps a single target enabled while cycling,
 * deactivating and enforcing exclusivity.
 */
using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class AnalogBandTests
{
    [Fact]
    public void AnalogBandInputSystem_slow_rise_in_band_and_burst_on_fast_upward_pass()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a, InputActionType.Value);
        a.Enable();
        var preset = ScriptableObject.CreateInstance<AnalogBandInputPreset>();
        preset.name = "Soft";
        float slow = 0f, burst = 0f;
        var log = new List<string>();
        var s = Scene.Add<AnalogBandInputSystem>(c =>
        {
            c.channels = new[] { new AnalogBandInputSystem.Channel { action = r, enabled = true, includeInCombined = true } };
            // The library's first slot is null; ApplyPresetByName below still finds Soft by its
            // name.
            c.presetLibrary = new[] { null, preset };
            c.onSlowRiseSensitivity.AddListener(v => slow += v);
            c.onBurstSensitivity.AddListener(v => burst += v);
        });
        // Per-channel event arrays exist once setup is done and are indexed like the channels.
        s.onChannelEnterBand[0].AddListener(() => log.Add("enter"));
        s.onChannelExitBand[0].AddListener(() => log.Add("exit"));
        a.HostSetValue(0.5f); Host.Step();
        a.HostSetValue(0f); Host.Step();
        // Before any preset is applied, moving to 0.5 and back raises no band events.
        Assert.Empty(log);
        s.ApplyPresetByName("Soft");
        s.SetEmitMode(0);
        // Over these five frames the slow-rise listeners receive 0.4 in total and the burst
        // listeners a single 25.
        foreach (var v in new[] { 0.2f, 0.5f, 0.65f, 0.65f, 0.65f })
        {
            a.HostSetValue(v); Host.Step();
        }
        Assert.Equal(0.4f, slow, 3);
        Assert.Equal(25f, burst);
        a.HostSetValue(0.9f); Host.Step();
        // By the time the value leaves upward at 0.9, exactly one enter and one exit have been
        // raised.
        Assert.Equal(new[] { "enter", "exit" }, log);
        a.HostSetValue(0.2f); Host.Step();
        a.HostSetValue(0.5f); Host.Step();
        a.HostSetValue(0.9f); Host.Step();
        // A second quick pass right after the first adds no burst, unlike the pass after the
        // half-second wait below.
        Assert.Equal(25f, burst);
        a.HostSetValue(0.1f); Host.Run(0.5f); // below the band, past the cooldown
        s.SetEmitMode(2);
        int bursts = 0;
        // Per-channel and combined bursts are counted together; one frame per tenth in mode 2
        // gives two in total.
        s.onChannelBurst[0].AddListener(() => bursts++);
        s.onCombinedBurst.AddListener(() => bursts++);
        for (int i = 2; i <= 10; i++) { a.HostSetValue(i / 10f); Host.Step(); } // no frame between upperEnter and upperExit
        Assert.Equal(2, bursts);
    }

    [Fact]
    public void AnalogBandInputSystem_combined_only_fires_no_channel_burst()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a, InputActionType.Value);
        a.Enable();
        var preset = ScriptableObject.CreateInstance<AnalogBandInputPreset>();
        preset.emitMode = AnalogBandInputPreset.EmitMode.CombinedOnly;
        preset.sameFrameBurstPolicy = AnalogBandInputPreset.SameFrameBurstPolicy.Sum;
        float burst = 0f;
        int channelBursts = 0, combinedBursts = 0;
        var s = Scene.Add<AnalogBandInputSystem>(c =>
        {
            c.initialPreset = preset;
            c.channels = new[] { new AnalogBandInputSystem.Channel { action = r, enabled = true, includeInCombined = true } };
            c.onBurstSensitivity.AddListener(v => burst += v);
            c.onCombinedBurst.AddListener(() => combinedBursts++);
        });
        s.onChannelBurst[0].AddListener(() => channelBursts++);
        foreach (var v in new[] { 0.3f, 0.5f, 0.65f, 0.8f }) { a.HostSetValue(v); Host.Step(); }
        // In CombinedOnly mode with the Sum policy the 25 goes out once through the combined event
        // and never through the channel event.
        Assert.Equal((0, 1, 25f), (channelBursts, combinedBursts, burst));
    }

    [Fact]
    public void AnalogBandGroupEnabler_keeps_one_target_enabled_and_cycles()
    {
        Host.Reset();
        var a = new GameObject("A").AddComponent<AnalogBandInputSystem>();
        var b = new GameObject("B").AddComponent<AnalogBandInputSystem>();
        var label = new GameObject("L").AddComponent<TextMeshProUGUI>();
        var idx = new List<int>();
        int off = 0;
        var g = Scene.Add<AnalogBandGroupEnabler>(c =>
        {
            // The null slot is skipped: at setup A, the first real target, is enabled alone and
            // its name is put on the label.
            c.targets = new MonoBehaviour[] { null, a, b };
            c.statusLabel = label;
            c.onActivatedIndex.AddListener(idx.Add);
            c.onAllDeactivated.AddListener(() => off++);
        });
        Assert.True(a.enabled); Assert.False(b.enabled);
        Assert.Equal("A", label.text);
        g.ActivateNext();
        g.ActivateNext();
        g.ActivatePrev();
        g.ActivateByReference(label);
        g.ActivateIndex(99);
        // The first 1 is the activation at setup; next, next and previous then give 2, 1 (wrapping
        // past the null slot) and 2, and the non-target reference and index 99 together add a
        // single 1.
        Assert.Equal(new[] { 1, 2, 1, 2, 1 }, idx);
        g.DeactivateAll();
        Assert.False(a.enabled || b.enabled);
        // DeactivateAll reports index -1, writes (none) to the label and raises onAllDeactivated
        // once.
        Assert.Equal((-1, "(none)", 1), (g.GetActiveIndex(), label.text, off));
        b.enabled = true; a.enabled = true;
        // With both targets enabled by hand, exclusivity keeps A and turns B off.
        g.EnforceExclusivity();
        Assert.True(a.enabled); Assert.False(b.enabled);
        Assert.Equal("A", g.GetActiveName());
    }
}
