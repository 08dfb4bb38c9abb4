using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Cfg = JalvevelGaugePreset.GaugeConfig;

public class JalvevelTests
{
    /// <summary>
    /// The callback runs last inside the Scene.Add setup, so a test's overrides win over these
    /// defaults. One threshold event slot is created to pair with the single 30-point threshold.
    /// </summary>
    internal static JalvevelGaugeSystem Gauge(System.Action<JalvevelGaugeSystem> more = null)
    {
        var p = ScriptableObject.CreateInstance<JalvevelGaugePreset>();
        p.sensitivity = new Cfg { maxValue = 100, riseSpeedPerSecond = 50, decayPerSecond = 10, maxEventFireOnce = true,
            thresholds = new[] { new JalvevelGaugePreset.ThresholdDef { value = 30, fireOnce = true } } };
        p.awakening = new Cfg { maxValue = 50, riseSpeedPerSecond = 100 };
        return Scene.Add<JalvevelGaugeSystem>(c =>
        {
            c.initialPreset = p;
            c.sensitivityThresholdEvents = new[] { new JalvevelGaugeSystem.SimpleEvent() };
            more?.Invoke(c);
        });
    }

    [Fact]
    public void JalvevelGaugeSystem_rises_on_trigger_decays_fires_and_returns_to_zero()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a);
        a.Enable();
        var slider = new GameObject("S").AddComponent<Slider>();
        var log = new List<string>();
        var g = Gauge(c =>
        {
            c.triggers = new[] { new JalvevelGaugeSystem.InputTrigger { action = r, addSensitivity = 40, addAwakening = 10, enabled = true } };
            c.sensitivityUI = new JalvevelGaugeSystem.GaugeUIRefs { slider = slider };
            c.sensitivityThresholdEvents[0].AddListener(() => log.Add("th"));
            c.sensitivityMaxReached.AddListener(() => log.Add("max"));
            c.onSensitivityReturnedToZero.AddListener(() => log.Add("zero"));
        });
        Assert.Equal(100f, slider.maxValue);
        a.HostPress(); a.HostRelease();
        // The trigger asks for +40 sensitivity. At 50 per second, 40 is reached after about 0.8 s,
        // and 0.2 s of decay at 10 per second leaves about 38, which fits the 37–39 range.
        // Awakening has no decay configured, so it stays at exactly 10.
        Host.Run(1f);
        Assert.InRange(g.SensitivityValue, 37f, 39f);
        Assert.Equal(10f, g.AwakeningValue);
        Assert.Equal(g.SensitivityValue, slider.value, 3);
        g.EnableDecayPerSecondSensitivityOff();
        // With decay off, a 500 add is clamped to the 100 maximum within one frame.
        g.AddSensitivity(500f);
        Host.Step();
        Assert.Equal(100f, g.SensitivityValue);
        g.SetSensitivityReturnSpeed(200f);
        // Return starts before SetSensitivity(70). At 200 per second, 70 needs 0.35 s, which fits
        // inside the 0.6 s run. The log shows the threshold fired once on the way up and not again
        // while falling.
        g.StartReturnSensitivityToZero();
        g.SetSensitivity(70f);
        Host.Run(0.6f);
        Assert.Equal(0f, g.SensitivityValue);
        Assert.Equal(new[] { "th", "max", "zero" }, log);
        // With all input disallowed, a new press adds nothing.
        g.SetAllInputAllowed(false);
        a.HostPress();
        Host.Run(0.2f);
        Assert.Equal(0f, g.SensitivityValue);
    }

    [Fact]
    public void JalvevelGaugeSystem_fires_a_repeatable_max_event_once_per_reach()
    {
        Host.Reset();
        int max = 0;
        // This max event is not fire-once. Dropping to 10 and refilling fires it a second time,
        // while sitting at max for a whole second does not repeat it.
        var g = Gauge(c => c.awakeningMaxReached.AddListener(() => max++));
        g.SetSensitivity(50f);
        g.SetAwakeningToMax();
        Host.Run(1f);
        g.SetAwakening(10f);
        g.SetAwakeningToMax();
        Host.Run(1f);
        Assert.Equal(2, max);
    }

    [Fact]
    public void JalvevelTriggerGradualAdderMulti_adds_while_allowed_colliders_stay_inside()
    {
        Host.Reset();
        var g = Gauge(c => c.enableDecayPerSecondSensitivity = false);
        var zone = new GameObject("Zone").AddComponent<BoxCollider>();
        Collider Body(string n)
        {
            var go = new GameObject(n);
            go.transform.position = new Vector3(10, 0, 0);
            go.AddComponent<Rigidbody>().isKinematic = true;
            return go.AddComponent<SphereCollider>();
        }
        Collider h1 = Body("Hand1"), h2 = Body("Hand2"), other = Body("Other");
        var counts = new List<int>();
        int begin = 0, end = 0;
        var x = Scene.Add<JalvevelTriggerGradualAdderMulti>(c =>
        {
            // The null target entry must be skipped. Only the allowed hand colliders count, so
            // Other entering the zone leaves the adder inactive.
            c.jalvevelTargets = new[] { null, g };
            c.triggerCollider = zone;
            c.allowedTargetColliders = new[] { h1, h2 };
            c.onInsideCountChanged.AddListener(counts.Add);
            c.onBeginActive.AddListener(() => begin++);
            c.onEndActive.AddListener(() => end++);
        });
        Assert.True(zone.isTrigger);
        other.transform.position = Vector3.zero;
        Host.Run(0.1f);
        Assert.False(x.IsActive());
        h1.transform.position = h2.transform.position = Vector3.zero;
        Host.Run(1f);
        // With two hands inside, the gauge gains about 10 sensitivity and 5 awakening per second,
        // so the rate does not double with the count.
        Assert.InRange(g.SensitivityValue, 9f, 10.5f);
        Assert.InRange(g.AwakeningValue, 4.5f, 5.2f);
        h1.transform.position = new Vector3(10, 0, 0);
        Host.Run(0.1f);
        Assert.True(x.IsActive());
        h2.transform.position = new Vector3(10, 0, 0);
        Host.Run(0.1f);
        // Each enter and leave reports its own count, even when both hands move in the same frame.
        // The last name is the collider that left last.
        Assert.Equal(new[] { 1, 2, 1, 0 }, counts);
        Assert.Equal("Hand2", x.GetLastEventName());
        h1.transform.position = Vector3.zero;
        Host.Run(0.1f);
        x.enabled = false;
        // Disabling ends the second active span and clears the count.
        Assert.Equal((2, 2, 0), (begin, end, x.GetInsideCount()));
    }

    [Fact]
    public void JalvevelUnityeventGradualAdderMulti_adds_while_switched_on()
    {
        Host.Reset();
        var g = Gauge(c => { c.enableDecayPerSecondSensitivity = false; c.enableRiseMixer = false; });
        var names = new List<string>();
        int begin = 0, end = 0;
        var x = Scene.Add<JalvevelUnityeventGradualAdderMulti>(c =>
        {
            c.jalvevelTargets = new[] { g };
            c.sensitivityPerSecond = 20f;
            c.onBeginActive.AddListener(() => begin++);
            c.onEndActive.AddListener(() => end++);
            c.onLastEventNameChanged.AddListener(names.Add);
        });
        Host.Run(0.5f);
        Assert.Equal(0f, g.SensitivityValue);
        // Decay and the rise mixer are off, so 20 per second for 1 s gives 20. Nothing was added
        // before the switch.
        x.Event_SetNamed(true, "Touch");
        Host.Run(1f);
        Assert.InRange(g.SensitivityValue, 19.5f, 20.5f);
        x.Event_On();
        // Toggle after On switches off and ends the first span, so the value holds.
        x.Event_Toggle();
        float v = g.SensitivityValue;
        Host.Run(0.5f);
        Assert.Equal(v, g.SensitivityValue);
        x.Event_Set(true);
        x.enabled = false;
        // While disabled, Event_On neither activates nor records a name. This leaves one manual
        // entry each for On, Toggle and Set.
        x.Event_On();
        Assert.False(x.IsActive());
        Assert.Equal((2, 2), (begin, end));
        Assert.Equal(new[] { "Touch", "(ManualEvent)", "(ManualEvent)", "(ManualEvent)" }, names);
    }
}
