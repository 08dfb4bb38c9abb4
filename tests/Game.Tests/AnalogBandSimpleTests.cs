/*
 * Each test builds a JalvevelGaugeSystem from a preset with rise mixing off, points channels of an
 * AnalogBandInputSystem_Simple at host-driven InputActions, then reads the gauges and the verbose
 * log after stepping frames. The first test takes a channel through firing, finishing, staying
 * silent while held high, re-arming at zero, and firing together with a channel gated by a hold
 * action.
 */
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// AnalogBandInputSystem_Simple: an analog input crossing its threshold feeds the Jalvevel gauges.
public class AnalogBandSimpleTests
{
    [Fact]
    public void AnalogBand_fires_on_upward_crossing_adds_amounts_at_rate_and_needs_fresh_crossing()
    {
        Host.Reset();
        var preset = ScriptableObject.CreateInstance<JalvevelGaugePreset>();
        preset.sensitivity.maxValue = 100f;
        preset.awakening.maxValue = 100f;
        var gauge = Scene.Add<JalvevelGaugeSystem>(g => { g.initialPreset = preset; g.enableRiseMixer = false; });
        var trigger = new InputAction("Trigger");
        var hold = new InputAction("Grip");
        var band = Scene.Add<AnalogBandInputSystem_Simple>(b =>
        {
            b.jalvevelTarget = gauge;
            b.verboseLog = true;
            b.channels[0].action = InputActionReference.Create(trigger);
            b.channels[0].holdAction = InputActionReference.Create(hold);
            b.channels[2].action = InputActionReference.Create(trigger);
        });
        // Setup alone leaves both referenced actions enabled.
        Assert.True(trigger.enabled && hold.enabled);

        trigger.HostSetValue(0.5f);
        Host.Run(0.2f);
        // 0.5 held for 0.2 s adds nothing, so it lies under the threshold; the rise to 0.7 that
        // follows is the crossing.
        Assert.Equal(0f, gauge.SensitivityValue);
        trigger.HostSetValue(0.7f);
        Host.Step();
        // Both channels read the trigger, but channel 0 also needs its Grip hold action, which is
        // still at 0.
        Assert.Contains("[CH2] fired", Host.Log);
        Assert.DoesNotContain("[CH0] fired", Host.Log);
        // Only part of the amount arrives on the first frame; 15 sensitivity and 10 awakening are
        // reached within the next second.
        Assert.InRange(gauge.SensitivityValue, 0.4f, 0.6f);
        Host.Run(1f);
        Assert.Equal(15f, gauge.SensitivityValue, 3);
        Assert.Equal(10f, gauge.AwakeningValue, 3);
        Assert.Contains("[CH2] finished non-latch", Host.Log);

        // Staying high, even at 1, adds nothing more; the drop to 0 is what re-arms the channels.
        trigger.HostSetValue(1f);
        Host.Run(0.5f);
        Assert.Equal(15f, gauge.SensitivityValue, 3);
        trigger.HostSetValue(0f);
        Host.Step();
        hold.HostSetValue(1f);
        trigger.HostSetValue(0.8f);
        Host.Run(1f);
        // With Grip held, the crossing to 0.8 fires both channels, each adding 15: 15 + 15 + 15 =
        // 45.
        Assert.Equal(45f, gauge.SensitivityValue, 3);
        Assert.Contains("[CH0] fired", Host.Log);
    }

    [Fact]
    public void AnalogBand_sensitivity_only_task_finishes()
    {
        Host.Reset();
        var preset = ScriptableObject.CreateInstance<JalvevelGaugePreset>();
        preset.sensitivity.maxValue = 100f;
        var gauge = Scene.Add<JalvevelGaugeSystem>(g => { g.initialPreset = preset; g.enableRiseMixer = false; });
        var trigger = new InputAction("Trigger");
        Scene.Add<AnalogBandInputSystem_Simple>(b =>
        {
            b.jalvevelTarget = gauge;
            b.verboseLog = true;
            // The task still finishes after the full 15 sensitivity, with the awakening maximum
            // left at the preset default.
            b.sensitivityOnly = true;
            b.channels[2].action = InputActionReference.Create(trigger);
        });
        trigger.HostSetValue(0.7f);
        Host.Run(1.5f);
        Assert.Equal(15f, gauge.SensitivityValue, 3);
        Assert.Contains("[CH2] finished non-latch", Host.Log);
    }
}
