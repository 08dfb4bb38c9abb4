/*
 * Tests the threshold bridge on the Timer and the weight transitioner on FinalIK's full-body
 * solver. Each test builds its object inactive, adds and configures the components, then activates
 * it so they start set up. Host.Run moves time forward. The tests check which threshold events
 * fire as the timer passes them and how the solver weight rises to its target.
 */
using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// Jobs that rest on the plain outside packages: the Timer and FinalIK.
public class PlainPackageTests
{
    /// <summary>
    /// Builds a threshold at ss seconds whose event appends name to log when crossed.
    /// </summary>
    static TimerThresholdBridge.ThresholdEntry Entry(int ss, bool fireOnce, List<string> log, string name)
    {
        var entry = new TimerThresholdBridge.ThresholdEntry { name = name, ss = ss, fireOnce = fireOnce, onCross = new UnityEvent() };
        entry.onCross.AddListener(() => log.Add(name));
        return entry;
    }

    [Fact]
    public void TimerThresholdBridge_FiresEachThresholdOnceAsTimerCountsDown()
    {
        StandIn.Host.Reset();
        var go = new GameObject("Timer");
        // The timer is configured while inactive, so on activation it counts down from 5 s.
        go.SetActive(false);
        var timer = go.AddComponent<Timer>();
        timer.countMethod = Timer.CountMethod.CountDown;
        timer.seconds = 5f;
        var bridge = go.AddComponent<TimerThresholdBridge>();
        var log = new List<string>();
        bridge.thresholds = new[] { Entry(3, true, log, "three"), Entry(1, true, log, "one") };
        go.SetActive(true);

        StandIn.Host.Run(1.5f);   // 5 -> 3.5: nothing crossed yet
        Assert.Empty(log);
        StandIn.Host.Run(1f);     // 3.5 -> 2.5: passes 3
        Assert.Equal(new[] { "three" }, log);
        StandIn.Host.Run(3f);     // down to 0: passes 1, never 3 again
        Assert.Equal(new[] { "three", "one" }, log);
        // The countdown stops at zero.
        Assert.Equal(0f, timer.timeRemaining);
    }

    [Fact]
    public void TimerThresholdBridge_IgnoresCountUpUnlessAsked()
    {
        StandIn.Host.Reset();
        var go = new GameObject("Timer");
        go.SetActive(false);
        var timer = go.AddComponent<Timer>();
        timer.countMethod = Timer.CountMethod.CountUp;
        var bridge = go.AddComponent<TimerThresholdBridge>();
        var log = new List<string>();
        // fireOnce is off here, yet each entry fires only on an actual crossing.
        bridge.thresholds = new[] { Entry(1, false, log, "one"), Entry(2, false, log, "two") };
        go.SetActive(true);

        StandIn.Host.Run(1.5f);   // 0 -> 1.5: passes 1 while checkCountUp is off
        Assert.Empty(log);
        // Turning checkCountUp on late means 1, already passed, is never reported; only 2 fires.
        bridge.checkCountUp = true;
        StandIn.Host.Run(1f);     // 1.5 -> 2.5: passes 2 counting up
        Assert.Equal(new[] { "two" }, log);
    }

    [Fact]
    public void IKWeightTransitioner_RaisesSolverWeightOverFramesThenCompletes()
    {
        StandIn.Host.Reset();
        var go = new GameObject("Avatar");
        go.SetActive(false);
        var transitioner = go.AddComponent<IKWeightTransitioner>();
        var ik = go.GetComponent<FullBodyBipedIK>();   // added through [RequireComponent]
        ik.solver.IKPositionWeight = 0f;
        // The weight rises to 1 over 0.5 s with a 0.2 s pre-completion offset. At 0.25 s it is
        // midway with no event yet, and by 0.75 s both events have fired, pre before done.
        StandIn.Host.Set(transitioner, "_settingsOn", new IKWeightTransitioner.TransitionSettings
        {
            TargetWeight = 1f, Duration = 0.5f, PreCompletionOffset = 0.2f, EnablePreCompletionEvent = true
        });
        var events = new List<string>();
        transitioner.OnPreCompletionReached.AddListener(() => events.Add("pre"));
        transitioner.OnTransitionCompleted.AddListener(() => events.Add("done"));
        var seen = new List<float>();
        // Records the weight each time the solver finishes an update.
        ik.solver.OnPostUpdate += () => seen.Add(ik.solver.IKPositionWeight);
        go.SetActive(true);

        transitioner.StartTransitionOn();
        StandIn.Host.Run(0.25f);
        float mid = ik.solver.IKPositionWeight;
        Assert.InRange(mid, 0.3f, 0.7f);
        Assert.Empty(events);
        StandIn.Host.Run(0.5f);
        Assert.Equal(1f, ik.solver.IKPositionWeight);
        Assert.Equal(new[] { "pre", "done" }, events);
        // The solver saw the weight rise frame by frame in its LateUpdate.
        Assert.True(seen.Count > 20);
        // The weight never drops from one solver update to the next.
        for (int i = 1; i < seen.Count; i++) Assert.True(seen[i] >= seen[i - 1]);
    }
}
