/*
 * Checks components driven by time: a value mover that goes from A to B, bounces and ends on C; an
 * eased mover toward a target transform; a mode cycler; a delayed-event invoker; and a transform
 * recorder. Each test advances with Host.Run or Host.Step, then reads public state, private
 * buffers through Host.Get, listener output or the captured log.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class SequenceJobsTests
{
    [Fact]
    public void AnimVariablePingPongMoverRunsAToBThenBouncesAndEndsOnC()
    {
        Host.Reset();
        var values = new List<float>();
        var m = Scene.Add<AnimVariablePingPongMover>(c =>
        {
            // The move to B takes 0.5 s, one bounce takes 0.25 s, then the move to C takes 0.25 s.
            c.debugLog = true; c.toFirstB_Duration = 0.5f; c.finalC_Duration = 0.25f;
            c.pingPongSections = new List<AnimVariablePingPongMover.PingPongSection> { new AnimVariablePingPongMover.PingPongSection { valueB = 40, valueC = 100, bounceCount = 1, bounceDuration = 0.25f } };
            c.OnValueChanged.AddListener(values.Add);
        });
        Host.Run(0.25f);
        // Halfway to B = 40 after 0.25 s gives about 20.
        Assert.InRange(values.Last(), 15f, 25f);
        Host.Run(0.9f);
        // There is no completion message by 1.15 s; by 1.35 s it has been logged and the value has
        // ended on C = 100.
        Assert.DoesNotContain(Host.Log, l => l.Contains("完了"));
        Host.Run(0.2f);
        Assert.Contains(Host.Log, l => l.Contains("完了"));
        Assert.Equal(100f, values.Last());
        // dir keeps the sign of each nonzero change; two sign flips mean the value rose, fell back
        // and rose again.
        var dir = values.Zip(values.Skip(1), (x, y) => System.Math.Sign(y - x)).Where(d => d != 0).ToList();
        Assert.Equal(2, dir.Zip(dir.Skip(1), (x, y) => x != y).Count(t => t));
        Assert.Contains(40f, values);
        Assert.All(values, v => Assert.InRange(v, 0f, 100f));
    }

    [Fact]
    public void MoveToTargetEventControllerEasesToTargetAndCanStop()
    {
        Host.Reset();
        // The mover starts at the origin and eases toward x = 2.
        var target = EventFields.Go("T").transform;
        target.position = new Vector3(2, 0, 0);
        var log = new List<string>();
        var m = Scene.Add<MoveToTargetEventController>(c => { c.targetTransform = target; c.targetLocalEulerAngles = new Vector3(0, 90, 0); });
        m.onMoveStart.AddListener(() => log.Add("start"));
        m.onMoveComplete.AddListener(() => log.Add("done"));
        m.StartMoveToTarget();
        Host.Run(0.5f);
        Assert.True(m.isMoving);
        // At 0.5 s it is still moving and about halfway there.
        Assert.InRange(m.transform.position.x, 0.9f, 1.1f);
        Host.Run(0.6f);
        Assert.Equal(target.position, m.transform.position);
        Assert.Equal(90f, m.transform.localEulerAngles.y, 2);
        target.position = Vector3.zero;
        // Heading back to 0 from x = 2 and stopped after 0.25 s, it stays near 1.5; the stopped
        // move raises no onMoveComplete.
        m.StartMoveToTarget();
        Host.Run(0.25f);
        m.StopMove();
        Host.Run(1f);
        Assert.False(m.isMoving);
        Assert.InRange(m.transform.position.x, 1.4f, 1.6f);
        Assert.Equal(new[] { "start", "done", "start" }, log);
        // This listener starts a new move from inside onMoveComplete; the asserts show that move
        // runs, then stops partway toward (0,0,2).
        m.onMoveComplete.AddListener(() => { if (target.position == Vector3.zero) { target.position = new Vector3(0, 0, 2); m.StartMoveToTarget(); } });
        m.StartMoveToTarget();
        Host.Run(1.2f);              // arrives; the listener starts a move on to (0,0,2)
        Assert.True(m.isMoving);
        m.StopMove();
        Host.Run(1f);
        Assert.InRange(m.transform.position.z, 0.2f, 0.8f);
    }

    [Fact]
    public void AHModeCyclerCyclesWithExitBeforeEnter()
    {
        Host.Reset();
        var log = new List<string>();
        var c = Scene.Add<AH_ModeCycler>(m =>
        {
            m.modes = new[] { "OFF", "ON", "HIGH" }.Select(n =>
            {
                var mode = new AH_ModeCycler.Mode { name = n, onEnter = new UnityEvent(), onExit = new UnityEvent() };
                mode.onEnter.AddListener(() => log.Add("+" + n)); mode.onExit.AddListener(() => log.Add("-" + n));
                return mode;
            }).ToArray();
            // Starting at index 1 means the first step enters ON.
            m.startIndex = 1;
        });
        Host.Step();
        c.NextMode(); c.NextMode();
        Assert.Equal("OFF", c.GetCurrentModeName());
        // Index 0 is already current and 7 is out of range; neither call adds to the log.
        c.SetModeIndex(0); c.SetModeIndex(7);
        c.ResetToStart();
        // Trace: +ON at start; the two NextMode calls give -ON +HIGH and -HIGH +OFF; ResetToStart
        // gives -OFF +ON. Each exit comes before the next enter.
        Assert.Equal(new[] { "+ON", "-ON", "+HIGH", "-HIGH", "+OFF", "-OFF", "+ON" }, log);
    }

    [Fact]
    public void MultiDelayedEventInvokerDebouncesAndPassesArguments()
    {
        Host.Reset();
        var got = new List<object>();
        var a = new DelayedEventData { eventName = "A", delaySeconds = 0.5f, onDelayEvent = new UnityEvent() };
        var b = new DelayedEventData { eventName = "B", delaySeconds = 0.2f, eventType = DelayEventType.Int, intArg = 7, onDelayIntEvent = new UnityEvent<int>() };
        a.onDelayEvent.AddListener(() => got.Add("A"));
        b.onDelayIntEvent.AddListener(i => got.Add(i));
        var m = Scene.Add<MultiDelayedEventInvoker>(c => { c.enableDebugLog = true; c.delayedEvents = new List<DelayedEventData> { a, b }; });
        m.InvokeEventByName("A");
        m.InvokeEventByIndex(1);
        // At 0.3 s, only B (0.2 s, int 7) has fired.
        Host.Run(0.3f);
        Assert.Equal(new object[] { 7 }, got);
        // Calling A again at 0.3 s restarts its 0.5 s wait: nothing has fired by 0.7 s, and A has
        // fired by 0.9 s.
        m.InvokeEventByName("A");
        Host.Run(0.4f);
        Assert.Single(got);
        Host.Run(0.2f);
        Assert.Equal(new object[] { 7, "A" }, got);
        m.InvokeEventByIndex(1);
        // Cancelling B right after invoking it stops it from firing.
        m.CancelEventByName("B");
        m.InvokeEventByName("none");
        Host.Run(1f);
        Assert.Equal(2, got.Count);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("none"));
    }

    [Fact]
    public void TransformRecorderSamplesAtRateUntilBufferIsFull()
    {
        Host.Reset();
        var r = Scene.Add<TransformRecorder>(c => Scene.Set(c, "maxRecordSeconds", 2));
        r.StartRecording();
        Host.Run(0.5f);
        r.transform.localPosition = new Vector3(0, 1, 0);
        Host.Run(0.5f);
        // 1 s has run so far; 180 samples for 2 s means 90 per second, so about 90 frames, with
        // the last sample near 0.98 s.
        Assert.InRange(r.CurrentFrame, 89, 90);
        Assert.InRange(Host.Get<float[]>(r, "_timeBuf")[r.CurrentFrame - 1], 0.97f, 0.99f);
        var pos = Host.Get<Vector3[]>(r, "_posBuf");
        // The first sample comes before the move and the latest comes after it.
        Assert.Equal(Vector3.zero, pos[0]);
        Assert.Equal(new Vector3(0, 1, 0), pos[r.CurrentFrame - 1]);
        Host.Run(1.1f);
        Assert.False(r.IsRecording);
        // Recording stops once the buffer holds 2 s × 90 = 180 samples.
        Assert.Equal(180, r.CurrentFrame);
    }
}
