/*
 * Checks two timeline helpers using a director whose asset has a fixed duration. The bridge starts
 * a timeline at the point that matches an animator loop's phase, freezes the animator while the
 * timeline plays and hands control back afterwards. The offset fix returns a target to its
 * starting pose when its timeline stops. The bridge tests follow the director state, animator
 * speed and the started and finished counts over simulated time.
 */
using StandIn;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

public class TimelineTests
{
    /// <summary>
    /// The duration set here decides when a playing director reaches its end, 10 s or 1 s in these
    /// tests.
    /// </summary>
    static PlayableDirector Director(double seconds)
    {
        var d = new GameObject("Director").AddComponent<PlayableDirector>();
        var asset = ScriptableObject.CreateInstance<PlayableAsset>();
        asset.HostSetDuration(seconds);
        d.playableAsset = asset;
        return d;
    }

    [Fact]
    public void TimelineAnimatorPhaseBridge_StartsTheTimelineAtTheAnimatorPhaseAndRestoresAfter()
    {
        Host.Reset();
        var a = Animators.Anim();
        a.runtimeAnimatorController = new RuntimeAnimatorController();
        a.runtimeAnimatorController.AddState("Loop", length: 2f, loop: true);
        a.runtimeAnimatorController.AddState("Rest", length: 1f, loop: true);
        var d = Director(10);
        int started = 0, finished = 0;
        var b = Scene.Add<TimelineAnimatorPhaseBridge>(x =>
        {
            Host.Set(x, "animator", a); Host.Set(x, "director", d);
            Host.Set(x, "cycleSeconds", 2f); Host.Set(x, "timelineWindowStart", 2.0);
            Host.Set(x, "postAnimatorState", "Rest");
            x.onTimelineStarted.AddListener(() => started++);
            x.onTimelineFinished.AddListener(() => finished++);
        });
        Host.Run(0.5f);               // Loop at phase 0.25
        b.PlayPhaseMatched();
        Host.Run(0.1f);
        // While the timeline plays, the animator is frozen at speed 0.
        Assert.Equal(PlayState.Playing, d.state);
        Assert.Equal(0f, a.speed);
        Assert.InRange(d.time, 2.5, 2.6);   // window start + 0.25 x 2 s
        Assert.Equal(1, started);
        // Starting from about 2.55 s, another 7.6 s passes the 10 s end. Finished fires once,
        // speed returns to 1, and a second later the animator is in Rest.
        Host.Run(7.6f);
        Assert.Equal(1, finished);
        Assert.Equal(1f, a.speed);
        Host.Run(1f);
        Assert.True(a.GetCurrentAnimatorStateInfo(0).IsName("Rest"));

        // Stopping a running timeline with StopAndRestore restores speed 1 but does not raise
        // onTimelineFinished a second time.
        b.PlayPhaseMatched();
        Host.Run(0.2f);
        b.StopAndRestore();
        Assert.NotEqual(PlayState.Playing, d.state);
        Assert.Equal(1f, a.speed);
        Assert.Equal(1, finished);
    }

    [Fact]
    public void TimelineAnimatorPhaseBridge_RestartWhilePlayingRestoresTheAnimatorSpeedAfter()
    {
        Host.Reset();
        var a = Animators.Anim();
        var d = Director(1);
        var b = Scene.Add<TimelineAnimatorPhaseBridge>(x => { Host.Set(x, "animator", a); Host.Set(x, "director", d); });
        // A restart 0.3 s into the one-second timeline must not leave the animator frozen once the
        // timeline has run out.
        b.PlayPhaseMatched();
        Host.Run(0.3f);
        b.PlayPhaseMatched();
        Host.Run(1.5f);
        Assert.Equal(1f, a.speed);
    }

    [Fact]
    public void TimelineOffsetFix_PutsTheTargetBackWhenTheTimelineStops()
    {
        Host.Reset();
        var d = Director(1);
        var target = new GameObject("Prop").transform;
        target.position = new Vector3(1f, 0f, 0f);
        // The target starts at (1,0,0) with identity rotation, and that pose is expected back
        // after the timeline ends, whatever was done to it while it played.
        Scene.Add<TimelineOffsetFix>(x => { x.director = d; x.target = target; });
        Host.Step();
        Assert.Equal(PlayState.Playing, d.state);
        target.position = new Vector3(5f, 5f, 5f);
        target.rotation = Quaternion.Euler(0f, 45f, 0f);
        Host.Run(1.1f);
        Assert.Equal(new Vector3(1f, 0f, 0f), target.position);
        Assert.Equal(Quaternion.identity, target.rotation);
    }
}
