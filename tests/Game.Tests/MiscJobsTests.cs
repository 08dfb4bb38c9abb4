/*
 * Tests several small game components on the test host. Each test starts with Host.Reset, builds
 * components with Scene.Add, and sets their fields, including private ones through Scene.Set, in
 * its callback. It then drives them by direct calls and Host.Step. Results are read from the host
 * log, Unity's time settings, PlayerPrefs and the events the components raise.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class MiscJobsTests
{
    [Fact]
    public void ProductPageOpenerOpensTheStorePage()
    {
        Host.Reset();
        Scene.Add<ProductPageOpener>().OpenProductPage();
        // The store page counts as opened when its address appears in the host log.
        Assert.Contains(Host.Log, l => l.Contains("https://products.example/page"));
    }

    [Fact]
    public void AudioPositionValidatorLogsOnlyNonFinitePositions()
    {
        Host.Reset();
        var ctx = EventFields.Go("Src");
        // A huge but finite position such as 1e30 is still valid, so nothing is logged.
        AudioPositionValidator.ValidateOrLog(new Vector3(1e30f, -5, 0), ctx);
        Assert.Empty(Host.LogEntries);
        AudioPositionValidator.ValidateOrLog(new Vector3(0, float.NaN, 0), ctx);
        // NaN logs an error, but IsValid only reports and logs nothing, which is why exactly one
        // error entry is expected after both calls.
        Assert.False(AudioPositionValidator.IsValid(new Vector3(0, 0, float.NegativeInfinity)));
        Assert.Single(Host.LogEntries, e => e.type == LogType.Error);
    }

    [Fact]
    public void SROptionsFastForwardScalesTimeAndPhysicsStep()
    {
        Host.Reset();
        var o = new SROptions();
        o.IsFastForward = true;
        Assert.True(o.IsFastForward);
        // Fast forward triples game speed and scales the physics step with it: 0.02 × 3 = 0.06.
        Assert.Equal(3f, Time.timeScale);
        Assert.Equal(0.06f, Time.fixedDeltaTime, 5);
        // Setting true a second time must not scale the already scaled step again to 0.18.
        o.IsFastForward = true;
        Assert.Equal(0.06f, Time.fixedDeltaTime, 5);
        o.IsFastForward = false;
        Assert.False(o.IsFastForward);
        // Turning it off returns the physics step to 0.02.
        Assert.Equal(0.02f, Time.fixedDeltaTime, 5);
    }

    [Fact]
    public void DialogPositionSettingsManagerClampsStoresAndKeepsOneInstance()
    {
        Host.Reset();
        var got = new List<float>();
        var m = Scene.Add<DialogPositionSettingsManager>(c => Scene.Set(c, "enableDebugLog", true));
        m.VerticalOffsetChanged += got.Add;
        // 2 clamps to 0.55, then 1 clamps to the same 0.55 and raises no event, and -0.05 is in
        // range. So only two changes are seen and, with debug logging on, two log lines are
        // written.
        m.SetVerticalOffset(2f);
        m.SetVerticalOffset(1f);
        m.SetVerticalOffset(-0.05f);
        Assert.Equal(new[] { 0.55f, -0.05f }, got);
        Assert.Equal(-0.05f, PlayerPrefs.GetFloat("BG2_DialogVerticalOffset"), 4);
        Assert.Equal(2, Host.Log.Count);
        var dup = Scene.Add<DialogPositionSettingsManager>();
        // The second manager is gone after a step, leaving the first as Instance; the null check
        // relies on Unity's destroyed-object equality.
        Host.Step();
        Assert.True(dup == null);
        Assert.Same(m, DialogPositionSettingsManager.Instance);
        Object.Destroy(m.gameObject);
        Host.Step();
        // A manager created after the first is destroyed reads the stored -0.05 back.
        var again = Scene.Add<DialogPositionSettingsManager>();
        Assert.Equal(-0.05f, again.VerticalOffset, 4);
    }

    [Fact]
    public void DialogPositionResetButtonActionResetsTheManager()
    {
        Host.Reset();
        var button = Scene.Add<DialogPositionResetButtonAction>();
        // With no manager present the reset only warns.
        button.ResetDialogPosition();
        Assert.Single(Host.LogEntries, e => e.type == LogType.Warning);
        var m = Scene.Add<DialogPositionSettingsManager>();
        m.SetVerticalOffset(0.3f);
        button.ResetDialogPosition();
        Assert.Equal(0f, m.VerticalOffset);
        // The fallback of 9 is not returned, which shows the key now holds 0 rather than being
        // absent.
        Assert.Equal(0f, PlayerPrefs.GetFloat("BG2_DialogVerticalOffset", 9f));
    }

    [Fact]
    public void ULipSyncEventSwitcherTurnsLipSyncAndOutputOnAndOff()
    {
        Host.Reset();
        int resets = 0;
        // Both targets start disabled, so the assert below shows the switcher turning them on at
        // start; the trigger counts its disables through onDisabledOnce.
        var lip = Scene.Add<OnActiveStateUnityEventTrigger>(c => { c.triggerTiming = OnActiveStateUnityEventTrigger.TriggerTiming.OnDisableOnly; c.onDisabledOnce.AddListener(() => resets++); c.enabled = false; });
        var output = Scene.Add<EnableEventTrigger>(c => c.enabled = false);
        var s = Scene.Add<ULipSyncEventSwitcher>(c => { Scene.Set(c, "uLipSyncComponent", lip); Scene.Set(c, "uLipSyncOutput", output); Scene.Set(c, "debugLog", true); });
        Assert.True(lip.enabled && output.enabled);
        // Toggling from on turns both off, and disabling the trigger raises its event once.
        s.ToggleLipSync();
        Assert.False(lip.enabled || output.enabled);
        Assert.Equal(1, resets);
        // Disabling while already off and then enabling leaves both on again; the whole sequence
        // is expected to write two log lines.
        s.DisableLipSync();
        s.EnableLipSync();
        Assert.True(lip.enabled && output.enabled);
        Assert.Equal(2, Host.Log.Count);
        // A switcher with no references set disables itself.
        var bad = Scene.Add<ULipSyncEventSwitcher>();
        Assert.False(bad.enabled);
    }

    [Fact]
    public void UnityEventSignalFiresEachSignalAndAllInOrder()
    {
        Host.Reset();
        var log = new List<string>();
        // Builds a signal item whose event appends its id to the shared log.
        UnityEventSignal.SignalItem S(string id, bool repeat = false) { var i = new UnityEventSignal.SignalItem { triggerId = id, canRepeat = repeat, onTriggered = new UnityEvent() }; i.onTriggered.AddListener(() => log.Add(id)); return i; }
        var s = Scene.Add<UnityEventSignal>(c => { c.requireOrderedTrigger = true; c.triggerSignals = new List<UnityEventSignal.SignalItem> { S("a"), S("b", true) }; c.enableDebugLog = true; });
        s.onAllTriggered.AddListener(() => log.Add("all"));
        // In ordered mode "b" before "a" is ignored, and the second "a" is ignored because it
        // cannot repeat. "b" then fires and completes the set, so "all" follows, and the unknown
        // "zzz" adds nothing.
        s.SetTriggered("b");
        s.SetTriggered("a");
        s.SetTriggered("a");
        s.SetTriggered("b");
        s.SetTriggered("zzz");
        Assert.Equal(new[] { "a", "b", "all" }, log);
        Assert.Contains(Host.Log, l => l.Contains("MiscJobsTests"));
        s.ResetTriggers();
        s.requireOrderedTrigger = false;
        s.triggerAllEventOnlyOnce = true;
        // Unordered, "b" then "a" fire and complete the set again. The repeatable "b" fires once
        // more, but triggerAllEventOnlyOnce keeps "all" from firing a second time.
        s.SetTriggered("b"); s.SetTriggered("a"); s.SetTriggered("b");
        Assert.Equal(new[] { "a", "b", "all", "b", "a", "all", "b" }, log);
    }
}
