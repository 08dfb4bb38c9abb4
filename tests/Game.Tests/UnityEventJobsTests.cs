/*
 * Tests components that gate or route UnityEvents: firing on enable, counters with targets and
 * thresholds, first-time versus later dispatch, one-shot invokers, every-Nth and random-gap
 * sequencing, on/off toggling, lookup by name, routing by active state, end-of-frame firing,
 * sheath proximity and message logging. EventFields provides the shared helpers. Ev reads a
 * private UnityEvent field by name. Listen attaches a listener to each named field that appends
 * that field's name to one shared list, so assertions can check both count and order. Go creates a
 * named object in a chosen active state.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

static class EventFields
{
    public static UnityEvent Ev(object c, string field) => Host.Get<UnityEvent>(c, field);
    public static List<string> Listen(object c, params string[] fields)
    {
        var log = new List<string>();
        // Copying f into n gives each listener its own captured field name.
        foreach (var f in fields) { var n = f; Ev(c, f).AddListener(() => log.Add(n)); }
        return log;
    }
    public static GameObject Go(string name, bool active = true) { var g = new GameObject(name); g.SetActive(active); return g; }
}

public class UnityEventJobsTests
{
    [Fact]
    public void EnableEventTriggerFiresOnEveryEnable()
    {
        Host.Reset();
        List<string> log = null;
        // The listener is attached in the setup callback, before the first enable, so adding the
        // component already fires once.
        var t = Scene.Add<EnableEventTrigger>(c => log = EventFields.Listen(c, "_onEnableEvent"));
        Assert.Single(log);
        // Re-enabling the component and re-activating its object each fire again, for three in
        // total.
        t.enabled = false; t.enabled = true;
        t.gameObject.SetActive(false); t.gameObject.SetActive(true);
        Assert.Equal(3, log.Count);
    }

    [Fact]
    public void EventCounterTriggerFiresOnceAtTargetUntilReset()
    {
        Host.Reset();
        List<string> log = null;
        var t = Scene.Add<EventCounterTrigger>(c => { Scene.Set(c, "_targetCount", 3); log = EventFields.Listen(c, "_onTargetCountReached"); });
        // With a target of 3, the third call fires and the fourth is ignored. After ResetCounter,
        // three more calls fire again.
        t.Trigger(); t.Trigger();
        Assert.Empty(log);
        t.Trigger(); t.Trigger();
        Assert.Single(log);
        t.ResetCounter();
        t.Trigger(); t.Trigger(); t.Trigger();
        Assert.Equal(2, log.Count);
    }

    [Fact]
    public void SubsequentUnityEventSwitchesAfterFirstDispatch()
    {
        Host.Reset();
        List<string> log = null;
        var s = Scene.Add<SubsequentUnityEvent>(c => log = EventFields.Listen(c, "onFirstTime", "onSubsequent"));
        // The first call goes to onFirstTime and later calls go to onSubsequent until
        // ResetFirstTimeFlag.
        s.Dispatch(); s.Dispatch(); s.Dispatch();
        s.ResetFirstTimeFlag();
        s.Dispatch();
        Assert.Equal(new[] { "onFirstTime", "onSubsequent", "onSubsequent", "onFirstTime" }, log);
        // A null onSubsequent is rejected at startup: an error is logged and the component is
        // disabled.
        Assert.False(Scene.Add<SubsequentUnityEvent>(c => Scene.Set(c, "onSubsequent", null)).enabled);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Error);
    }

    [Fact]
    public void OneShotUnityEventInvokerRunsOnceUntilReset()
    {
        Host.Reset();
        List<string> log = null;
        var s = Scene.Add<OneShotUnityEventInvoker>(c => log = EventFields.Listen(c, "onInvoke"));
        // The second call is ignored and the component disables itself. ResetInvoke allows one
        // more fire.
        s.InvokeOnce(); s.InvokeOnce();
        Assert.Single(log);
        Assert.False(s.enabled);
        s.ResetInvoke();
        s.InvokeOnce();
        Assert.Equal(2, log.Count);
    }

    [Fact]
    public void CounterUnityEventInvokerFiresAtThresholdThenStops()
    {
        Host.Reset();
        List<string> log = null;
        var s = Scene.Add<CounterUnityEventInvoker>(c => { Scene.Set(c, "threshold", 2); log = EventFields.Listen(c, "onThresholdReached"); });
        // With a threshold of 2, the second Increment fires and disables the component, so the
        // third does nothing. After ResetCounter, two more calls fire again.
        s.Increment();
        Assert.Empty(log);
        s.Increment(); s.Increment();
        Assert.Single(log);
        Assert.False(s.enabled);
        s.ResetCounter();
        s.Increment(); s.Increment();
        Assert.Equal(2, log.Count);
    }

    [Fact]
    public void ThresholdEventRepeaterFiresOnEveryCallFromThreshold()
    {
        Host.Reset();
        List<string> log = null;
        var s = Scene.Add<ThresholdEventRepeater>(c => { Scene.Set(c, "threshold", 3); log = EventFields.Listen(c, "onTriggered"); });
        // With a threshold of 3, calls 3, 4 and 5 each fire. After ResetState the count starts
        // over, so a single call fires nothing.
        s.Execute(); s.Execute();
        Assert.Empty(log);
        s.Execute(); s.Execute(); s.Execute();
        Assert.Equal(3, log.Count);
        s.ResetState();
        s.Execute();
        Assert.Equal(3, log.Count);
    }

    [Fact]
    public void SequentialEventTriggerFiresEveryNthCall()
    {
        Host.Reset();
        List<string> log = null;
        var s = Scene.Add<SequentialEventTrigger>(c => { Scene.Set(c, "_requiredCount", 2); log = EventFields.Listen(c, "_onTargetReached"); });
        // With a required count of 2, calls 2 and 4 fire and call 5 does not. After the reset, one
        // call again does not fire.
        for (int i = 0; i < 5; i++) s.IncrementAndCheck();
        Assert.Equal(2, log.Count);
        s.ResetCounter();
        s.IncrementAndCheck();
        Assert.Equal(2, log.Count);
    }

    [Fact]
    public void SequentialEventTriggerRandomRangeDrawsTargetInRange()
    {
        Host.Reset();
        Random.InitState(7);
        List<string> log = null;
        var s = Scene.Add<SequentialEventTrigger>(c =>
        {
            // Mode 1 draws the target between 2 and 4. The recorded gaps are only ever 2 or 3, so
            // 4 itself is never drawn.
            Scene.Set(c, "_mode", 1); Scene.Set(c, "_minRandomCount", 2); Scene.Set(c, "_maxRandomCount", 4);
            log = EventFields.Listen(c, "_onTargetReached");
        });
        var gaps = new List<int>();
        // Each time the log grows, the number of calls since the previous fire is recorded as a
        // gap.
        for (int i = 1, last = 0; i <= 60; i++) { s.IncrementAndCheck(); if (log.Count > gaps.Count) { gaps.Add(i - last); last = i; } }
        Assert.All(gaps, g => Assert.InRange(g, 2, 3));
        Assert.Contains(2, gaps); Assert.Contains(3, gaps);
    }

    [Fact]
    public void ToggleEventTriggerFiresInitialStateThenChangesOnly()
    {
        Host.Reset();
        List<string> log = null;
        var t = Scene.Add<ToggleEventTrigger>(c => log = EventFields.Listen(c, "_onEvent", "_offEvent"));
        // The initial off state fires _offEvent once. Toggle then turns it on. TurnOn while
        // already on and the repeated TurnOff change nothing, so they fire nothing.
        Host.Step();
        t.Toggle(); t.TurnOn(); t.TurnOff(); t.TurnOff();
        Assert.Equal(new[] { "_offEvent", "_onEvent", "_offEvent" }, log);
        Assert.False(t.IsOn);
    }

    [Fact]
    public void NamedUnityEventInvokerFindsByNameIgnoringCase()
    {
        Host.Reset();
        var log = new List<string>();
        NamedUnityEventInvoker.NamedUnityEvent E(string n) { var e = new NamedUnityEventInvoker.NamedUnityEvent { eventName = n, unityEvent = new UnityEvent() }; e.unityEvent.AddListener(() => log.Add(n)); return e; }
        var s = Scene.Add<NamedUnityEventInvoker>(c => c.events = new List<NamedUnityEventInvoker.NamedUnityEvent> { E("Open"), E("Close") });
        // "CLOSE" matches "Close" without regard to case. An unknown name logs a warning that
        // names it, and InvokeAllEvent runs every entry in list order.
        s.InvokeByName("CLOSE");
        s.InvokeByName("missing");
        s.InvokeAllEvent();
        Assert.Equal(new[] { "Close", "Open", "Close" }, log);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("missing"));
    }

    [Fact]
    public void AnimationUnityEventInvokesFirstEntryOfName()
    {
        Host.Reset();
        var log = new List<string>();
        AnimationUnityEvent.NamedUnityEvent E(string n, string tag) { var e = new AnimationUnityEvent.NamedUnityEvent { eventName = n, unityEvent = new UnityEvent() }; e.unityEvent.AddListener(() => log.Add(tag)); return e; }
        var s = Scene.Add<AnimationUnityEvent>(c => { c.debugLog = true; c.eventList = new List<AnimationUnityEvent.NamedUnityEvent> { E("Jump", "j1"), E("Land", "l"), E("Jump", "j2") }; });
        // Of the two Jump entries, only the first (j1) runs. Lowercase "jump" matches nothing here
        // and warns, so this lookup is case-sensitive.
        s.AnimEventInvoke("Jump");
        s.AnimEventInvoke("Land");
        s.AnimEventInvoke("jump");
        Assert.Equal(new[] { "j1", "l" }, log);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("jump"));
    }

    [Fact]
    public void GameObjectActiveEnableStateEventRouterRoutesByTargetState()
    {
        Host.Reset();
        var target = EventFields.Go("T");
        var log = new List<string>();
        var r = Scene.Add<GameObjectActiveEnableStateEventRouter>(c => Scene.Set(c, "targetObject", target));
        r.onActiveEvents.AddListener(() => log.Add("on"));
        r.onInactiveEvents.AddListener(() => log.Add("off"));
        // The state is read only when ExecuteCheck runs: deactivating the target fires nothing,
        // and the second check routes to off. A null target logs a warning and fires neither
        // event.
        r.ExecuteCheck();
        target.SetActive(false);
        Assert.Single(log);
        r.ExecuteCheck();
        r.enableDebugLog = true;
        r.SetTarget(null);
        r.ExecuteCheck();
        Assert.Equal(new[] { "on", "off" }, log);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
    }

    [Fact]
    public void InvokeEventAfterIKFiresAtEndOfFrameOnlyWhenActive()
    {
        Host.Reset();
        List<string> log = null;
        var s = Scene.Add<InvokeEventAfterIK>(c => log = EventFields.Listen(c, "onIKCompletedEvent"));
        // FireEvent waits for the end of the frame, so nothing arrives until the step. With the
        // object inactive it warns instead, and the event never fires.
        s.FireEvent();
        Assert.Empty(log);
        Host.Step();
        Assert.Single(log);
        s.gameObject.SetActive(false);
        s.FireEvent();
        Host.Step();
        Assert.Single(log);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
    }

    [Fact]
    public void SheathControllerReportsEnteringAndLeavingOnce()
    {
        Host.Reset();
        var got = new List<SheathController.SheathEventData>();
        var s = Scene.Add<SheathController>(c => Host.Get<UnityEvent<SheathController.SheathEventData>>(c, "_onSheathStateChanged").AddListener(got.Add));
        // The sheath is at x 1. A sword 0.05 away reports inside at depth 1, a second nearby
        // update reports nothing new, and 0.2 away reports leaving at depth 0.
        s.transform.position = new Vector3(1, 0, 0);
        s.OnSwordProximityUpdate(new Vector3(1.05f, 0, 0));
        s.OnSwordProximityUpdate(new Vector3(1, 0.05f, 0));
        s.OnSwordProximityUpdate(new Vector3(1.2f, 0, 0));
        Assert.Equal(2, got.Count);
        Assert.True(got[0].IsInside); Assert.Equal(1f, got[0].InsertionDepth);
        Assert.False(got[1].IsInside); Assert.Equal(0f, got[1].InsertionDepth);
    }

    [Fact]
    public void TriggerListenerAndLoggerSafeLogReceivedMessages()
    {
        Host.Reset();
        var ev = new UnityEvent<string>();
        ev.AddListener(Scene.Add<TriggerListener>().OnTriggerReceived);
        // Logging is off for quiet, so only the listener and the other logger write lines, in the
        // order they were added.
        var quiet = Scene.Add<TriggerLoggerSafe>(c => c.enableLogging = false);
        ev.AddListener(Scene.Add<TriggerLoggerSafe>().OutputLog);
        ev.AddListener(quiet.OutputLog);
        ev.Invoke("hit");
        Assert.Equal(new[] { "[TriggerListener] 受信: hit", "[TriggerLoggerSafe] hit" }, Host.Log);
    }
}
