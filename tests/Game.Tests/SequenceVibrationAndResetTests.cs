/*
 * Covers event sequencing components: a mover that applies stored poses by index, an executor that
 * runs delayed event steps with an interrupt list, a random loop that triggers a vibration
 * manager, and a manager that raises a reset event before a teleport event. Private lists and
 * events are reached through Scene.Set and Host.Get before activation.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class SequenceVibrationAndResetTests
{
    [Fact]
    public void ObjectMoverAppliesPoseByIndexAndIgnoresOutOfRange()
    {
        Host.Reset();
        var target = new GameObject("Target").transform;
        var mover = Scene.Add<ObjectMover>(m =>
        {
            Scene.Set(m, "targetObject", target);
            // Slot 1 holds the pose under test, so invoking the move event with 1 applies position
            // (1,2,3), yaw 90 and scale 2.
            Scene.Set(m, "positions", new[] { new TransformData(), new TransformData { position = new Vector3(1, 2, 3), rotation = new Vector3(0, 90, 0), scale = new Vector3(2, 2, 2) } });
        });
        mover.onMoveRequest.Invoke(1);
        Assert.Equal(new Vector3(1, 2, 3), target.position);
        Assert.Equal(90f, target.eulerAngles.y, 3);
        Assert.Equal(new Vector3(2, 2, 2), target.localScale);
        // Index 5 is past the two entries, so the call is ignored and the pose stays.
        mover.MoveTo(5);
        Assert.Equal(new Vector3(1, 2, 3), target.position);
    }

    [Fact]
    public void SequentialEventExecutorWaitsBetweenStepsAndInterrupts()
    {
        Host.Reset();
        var log = new List<string>();
        // Builds a step that records its name when run and waits DelayAfter seconds before the
        // next step.
        EventStep Step(string n, float delay) { var s = new EventStep { DelayAfter = delay }; s.OnExecute.AddListener(() => log.Add(n)); return s; }
        var exec = Scene.Add<SequentialEventExecutor>(e =>
        {
            Scene.Set(e, "_mainSteps", new List<EventStep> { Step("a", 1f), Step("b", 0f) });
            Scene.Set(e, "_interruptSteps", new List<EventStep> { Step("i", 0f) });
        });
        // Execute runs a at once; b waits out a's 1 s delay.
        exec.Execute();
        Assert.Equal(new[] { "a" }, log);
        Host.Run(0.5f);
        exec.Execute(); // a second call while running switches to the interrupt sequence
        // The interrupt takes over from the remaining main steps, so b never runs in this pass.
        Host.Run(2f);
        Assert.Equal(new[] { "a", "i" }, log);
        exec.Execute();
        // A new Execute restarts the main list: a immediately and b after 1 s, inside the 1.2 s
        // run.
        Host.Run(1.2f);
        Assert.Equal(new[] { "a", "i", "a", "b" }, log);
    }

    [Fact]
    public void RandomVibrationLoopDrivesTheVibrationManager()
    {
        Host.Reset();
        var manager = Scene.Add<AnimatorVibrationManager>();
        int vibrations = 0;
        manager.onVibrate.AddListener(() => vibrations++);
        var loop = Scene.Add<RandomVibrationLoop>(l =>
        {
            Scene.Set(l, "targetVibrator", manager);
            Scene.Set(l, "loopSettings", new[] { new RandomVibrationLoop.LoopSetting { presetIndex = 0, minInterval = 0.2f, maxInterval = 0.3f } });
        });
        loop.StartVibrationLoopByIndex(0);
        Host.Run(2f);
        // Intervals of 0.2 to 0.3 s over 2 s give about 6 to 10 vibrations; the wide range absorbs
        // the random draws.
        Assert.InRange(vibrations, 3, 10);
        loop.StopVibrationLoop();
        int stopped = vibrations;
        Host.Run(1f);
        Assert.Equal(stopped, vibrations);
    }

    [Fact]
    public void RandomVibrationLoopWithoutTargetDisablesItself()
    {
        Host.Reset();
        var loop = Scene.Add<RandomVibrationLoop>();
        Assert.False(loop.enabled);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Error);
    }

    [Fact]
    public void GlobalHandResetManagerReleasesThenHandsOnTheTeleportTarget()
    {
        Host.Reset();
        var order = new List<string>();
        TeleportTarget received = null;
        var manager = Scene.Add<GlobalHandResetManager>(m =>
        {
            Host.Get<UnityEvent>(m, "_onHandResetRequested").AddListener(() => order.Add("reset"));
            Host.Get<UnityEvent<TeleportTarget>>(m, "_onPostResetTeleport").AddListener(t => { order.Add("teleport"); received = t; });
        });
        var target = new TeleportTarget { targetName = "Bed" };
        manager.ExecuteResetAndTeleport(target);
        // The reset listener must run before the teleport listener, which receives the same target
        // instance.
        Assert.Equal(new[] { "reset", "teleport" }, order);
        Assert.Same(target, received);
    }
}
