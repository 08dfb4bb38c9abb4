/*
 * Tests components that switch GameObjects on and off: a debug host removed along with its
 * children, a Fungus end handler that hides itself, a variant switcher, a player restarter,
 * delayed single and list toggles, an event-driven toggle and a particle density switcher. Targets
 * come from EventFields.Go in a chosen active state. Assertions read activeSelf after direct calls
 * or after Host.Run advances simulated time. Several tests count Host.Log lines to confirm that
 * logging happens only where a debug flag is on.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

public class ToggleJobsTests
{
    [Fact]
    public void DebugEventHostRemovesItsObjectInBuilds()
    {
        Host.Reset();
        // After one step both the host and its child are destroyed.
        var host = Scene.Add<DebugEventHost>();
        var child = EventFields.Go("Child");
        child.transform.SetParent(host.transform);
        Host.Step();
        Assert.True(host == null);
        Assert.True(child == null);
    }

    [Fact]
    public void FungusEndHandlerHidesItselfShortlyAfterEnd()
    {
        Host.Reset();
        // h logs and hides itself, while kept has auto-disable off. The hide lands after 0.05 s
        // but before 0.15 s, and only h writes a log line.
        var h = Scene.Add<FungusEndHandler>(c => Scene.Set(c, "enableDebugLog", true));
        var kept = Scene.Add<FungusEndHandler>(c => Scene.Set(c, "autoDisable", false));
        h.HandleEnd(); kept.HandleEnd();
        Host.Run(0.05f);
        Assert.True(h.gameObject.activeSelf);
        Host.Run(0.1f);
        Assert.False(h.gameObject.activeSelf);
        Assert.True(kept.gameObject.activeSelf);
        Assert.Single(Host.Log, l => l.StartsWith("[FungusEndHandler]"));
    }

    [Fact]
    public void MagicaSafeSwitcherKeepsOnlyTheChosenVariant()
    {
        Host.Reset();
        // The null slot must be skipped, and the third variant starts inactive. Switching to index
        // 9, which is out of range, turns every variant off.
        var v = new[] { EventFields.Go("a"), null, EventFields.Go("c", false) };
        var s = Scene.Add<MagicaSafeSwitcher>(c => Scene.Set(c, "_variants", v));
        s.Switch(2);
        Assert.False(v[0].activeSelf); Assert.True(v[2].activeSelf);
        s.Switch(9);
        Assert.False(v[0].activeSelf); Assert.False(v[2].activeSelf);
    }

    [Fact]
    public void AutoHandErrorPreventerRestartsThePlayerComponents()
    {
        Host.Reset();
        int enables = 0;
        // Adding the preventer raises the player's enable count from 1 to 2, and OnExternalTrigger
        // raises it to 3, so each restart disables and re-enables the player, leaving it active.
        var player = Scene.Add<EnableEventTrigger>(c => EventFields.Ev(c, "_onEnableEvent").AddListener(() => enables++));
        var p = Scene.Add<AutoHandErrorPreventer>(c => Scene.Set(c, "targetPlayer", player.gameObject));
        Assert.Equal(2, enables);
        p.OnExternalTrigger();
        Assert.Equal(3, enables);
        Assert.True(player.gameObject.activeSelf);
        Assert.True(Scene.Add<AutoHandErrorPreventer>().enabled);   // no target: its own object
        Assert.DoesNotContain(Host.LogEntries, e => e.type == LogType.Error);
    }

    [Fact]
    public void DelayedGameObjectToggleAppliesModeAfterDelay()
    {
        Host.Reset();
        var target = EventFields.Go("T");
        // In the default mode the target is turned off after the delay: it is still on at 0.3 s
        // and off at 0.6 s. A zero delay applies On immediately, and a null target with debugLog
        // set gives a warning.
        var t = Scene.Add<DelayedGameObjectToggle>(c => { c.targetObject = target; c.delaySeconds = 0.5f; });
        t.Execute();
        Host.Run(0.3f);
        Assert.True(target.activeSelf);
        Host.Run(0.3f);
        Assert.False(target.activeSelf);
        t.delaySeconds = 0f; t.toggleMode = DelayedGameObjectToggle.ToggleMode.On;
        t.Execute();
        Assert.True(target.activeSelf);
        t.targetObject = null; t.debugLog = true;
        t.Execute();
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
    }

    [Fact]
    public void DelayObjectEnableToggleAppliesListAfterRestartedDelay()
    {
        Host.Reset();
        var a = EventFields.Go("a"); var b = EventFields.Go("b", false);
        var t = Scene.Add<DelayObjectEnableToggle>(c =>
        {
            c.enableDebugLog = true;
            // The null entry is expected to cause exactly one warning. After the delay, a ends
            // inactive and b ends active.
            c.objectsToToggle = new List<ObjectToggleData> { new ObjectToggleData { targetObject = a, enableOnTrigger = false }, null, new ObjectToggleData { targetObject = b } };
        });
        // The second call at 0.6 s restarts the wait. Nothing has changed at 1.2 s, and the list
        // is applied by 1.7 s, so the delay lies between 0.6 s and 1.1 s.
        t.TriggerToggle();
        Host.Run(0.6f);
        t.TriggerToggle();
        Host.Run(0.6f);
        Assert.True(a.activeSelf);
        Host.Run(0.5f);
        Assert.False(a.activeSelf); Assert.True(b.activeSelf);
        Assert.Single(Host.LogEntries, e => e.type == LogType.Warning);
    }

    [Fact]
    public void GameObjectToggleByEventFlipsAndForcesTarget()
    {
        Host.Reset();
        var target = EventFields.Go("T");
        var t = Scene.Add<GameObjectToggleByEvent>(c => { Scene.Set(c, "targetObject", target); Scene.Set(c, "enableDebugLog", true); });
        // Toggle turns the active target off, and the two forcing calls end with it on. Only two
        // log lines are expected across the three calls.
        t.Toggle();
        Assert.False(target.activeSelf);
        t.SetActiveOff();
        t.SetActiveOn();
        Assert.True(target.activeSelf);
        Assert.Equal(2, Host.Log.Count);
    }

    [Fact]
    public void ParticleDensitySwitcherShowsOneDensityAtATime()
    {
        Host.Reset();
        var hi = EventFields.Go("hi"); var lo = EventFields.Go("lo");
        var s = Scene.Add<ParticleDensitySwitcher>(c => { Scene.Set(c, "highDensityParticle", hi); Scene.Set(c, "lowDensityParticle", lo); });
        // Each of the three calls writes one log line, and DisableAll leaves both objects off.
        s.SetHighDensity();
        Assert.True(hi.activeSelf); Assert.False(lo.activeSelf);
        s.SetLowDensity();
        Assert.False(hi.activeSelf); Assert.True(lo.activeSelf);
        s.DisableAll();
        Assert.False(hi.activeSelf || lo.activeSelf);
        Assert.Equal(3, Host.Log.Count);
    }
}
