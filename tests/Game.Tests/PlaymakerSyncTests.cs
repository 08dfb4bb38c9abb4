/*
 * Checks four components that link a PlayMaker global float to an Animator float, using globals
 * registered by the Global helper and animators from Animators.Anim. The segment mapper maps the
 * global through fixed segments. One sync eases toward the global divided by divideValue. The
 * debuggable sync writes on enable or on request and polls only in debug mode. The ping-pong
 * component writes the global itself over a timed sequence and mirrors it into the Animator.
 * Missing names or animators must leave the parameter at 0 or disable the component.
 */
using HutongGames.PlayMaker;
using StandIn;
using UnityEngine;
using Xunit;

// Components that read a PlayMaker global float by reflection and drive an Animator float.
public class PlaymakerSyncTests
{
    /// <summary>
    /// Registers the variable in the global set, where the components look it up by name.
    /// </summary>
    static FsmFloat Global(string name, float v) => FsmVariables.GlobalVariables.AddVariable(new FsmFloat(name) { Value = v });

    [Fact]
    public void PlaymakerFloatPingPongSegmentMapper_MapsTheGlobalThroughRampBounceRamp()
    {
        Host.Reset();
        var g = Global("G", 20f);
        var a = Animators.Anim("animBlend");
        Scene.Add<PlaymakerFloatPingPongSegmentMapper>(x => { x.targetAnimator = a; x.playmakerGlobalFloatName = "G"; });
        var b = Animators.Anim("animBlend");
        // This mapper's global doesn't exist, so its animator parameter must stay at its initial
        // 0.
        Scene.Add<PlaymakerFloatPingPongSegmentMapper>(x => { x.targetAnimator = b; x.playmakerGlobalFloatName = "Nope"; });
        Host.Step();
        Assert.Equal(0.3f, a.GetFloat("animBlend"), 4);
        g.Value = 50f;                // a quarter into the bounce: top
        Host.Step();
        Assert.Equal(0.7f, a.GetFloat("animBlend"), 4);
        g.Value = 90f;
        Host.Step();
        Assert.Equal(0.85f, a.GetFloat("animBlend"), 4);
        Assert.Equal(0f, b.GetFloat("animBlend"));
    }

    [Fact]
    public void PlaymakerGlobalFloatToAnimatorSync_EasesTheAnimatorTowardTheScaledGlobal()
    {
        Host.Reset();
        var g = Global("G", 75f);
        var a = Animators.Anim("P");
        var s = Scene.Add<PlaymakerGlobalFloatToAnimatorSync>(x =>
        {
            x.targetAnimator = a; x.animatorParameterName = "P"; x.playmakerGlobalFloatName = "G"; x.divideValue = 100f;
        });
        // No targetAnimator is set, so this instance disables itself.
        var bad = Scene.Add<PlaymakerGlobalFloatToAnimatorSync>(x => { x.animatorParameterName = "P"; x.playmakerGlobalFloatName = "G"; });
        Assert.False(bad.enabled);
        Host.Run(0.3f);
        // 75 divided by divideValue 100 gives the target 0.75. After 0.3 s the value is only part
        // way there, and by 0.7 s it has arrived.
        Assert.InRange(a.GetFloat("P"), 0.1f, 0.6f);
        Host.Run(0.4f);
        Assert.Equal(0.75f, a.GetFloat("P"));
        g.Value = 20f;                // picked up at the next pass
        Host.Run(1.2f);
        Assert.Equal(0.2f, a.GetFloat("P"), 4);
        g.Value = 50f;
        // OnSyncValue writes 50 / 100 = 0.5 at once, with no easing.
        s.OnSyncValue.Invoke();
        Assert.Equal(0.5f, a.GetFloat("P"));
    }

    [Fact]
    public void PlaymakerGlobalFloatPingPongAnimatorSync_DrivesGlobalAndAnimatorThroughTheSections()
    {
        Host.Reset();
        var g = Global("G", 0f);
        var a = Animators.Anim("P");
        var s = Scene.Add<PlaymakerGlobalFloatPingPongAnimatorSync>(x =>
        {
            x.targetAnimator = a; x.animatorParameterName = "P"; x.playmakerGlobalFloatName = "G"; x.useRemap = true;
            // Durations are cut to 0.2 s and the first section to one bounce, so the whole
            // sequence ends within the test's 1 s.
            x.toFirstB_Duration = 0.2f; x.finalC_Duration = 0.2f;
            x.pingPongSections[0].bounceCount = 1; x.pingPongSections[0].bounceDuration = 0.2f;
        });
        Host.Run(0.1f);
        Assert.InRange(g.Value, 10f, 30f);                 // A(0) -> B(40)
        // With useRemap on, the animator receives the global divided by 100 at each step.
        Assert.Equal(g.Value / 100f, a.GetFloat("P"), 4);
        Host.Run(0.2f);
        Assert.InRange(g.Value, 50f, 90f);                 // B -> C
        Host.Run(0.2f);
        Assert.InRange(g.Value, 50f, 90f);                 // C -> B
        Host.Run(0.5f);
        Assert.Equal(100f, g.Value);
        Assert.Equal(1f, a.GetFloat("P"));
        g.Value = 5f;
        // OnGoToGoal jumps the global straight to 100, even after it was changed by hand.
        s.OnGoToGoal.Invoke();
        Assert.Equal(100f, g.Value);
    }

    [Fact]
    public void PlaymakerGlobalFloatPingPongAnimatorSync_GoalDuringTheSequenceStays()
    {
        Host.Reset();
        var g = Global("G", 0f);
        var s = Scene.Add<PlaymakerGlobalFloatPingPongAnimatorSync>(x => { x.targetAnimator = Animators.Anim("P"); x.animatorParameterName = "P"; x.playmakerGlobalFloatName = "G"; });
        Host.Run(0.5f);
        // Invoked mid-sequence with default settings. The still-running sequence must not pull the
        // global back below 100 afterwards.
        s.OnGoToGoal.Invoke();
        Host.Run(1f);
        Assert.Equal(100f, g.Value);
    }

    [Fact]
    public void PlaymakerGlobalFloatToAnimatorSync_Debuggable_SyncsOnEnableOnRequestAndPollsInDebug()
    {
        Host.Reset();
        var g = Global("G", 50f);
        var a = Animators.Anim("P");
        var s = Scene.Add<PlaymakerGlobalFloatToAnimatorSync_Debuggable>(x =>
        {
            x.targetAnimator = a; x.animatorParameterName = "P"; x.playmakerGlobalFloatName = "G"; x.divideValue = 100f;
        });
        var missing = Scene.Add<PlaymakerGlobalFloatToAnimatorSync_Debuggable>(x =>
        {
            x.targetAnimator = a; x.animatorParameterName = "P"; x.playmakerGlobalFloatName = "Nope";
        });
        Assert.False(missing.enabled);
        // The valid instance synced once on enable: 50 / 100 = 0.5.
        Assert.Equal(0.5f, a.GetFloat("P"));
        g.Value = 80f;
        Host.Step();
        Assert.Equal(0.5f, a.GetFloat("P"));   // no polling outside debug
        s.OnSyncValue.Invoke();
        Assert.Equal(0.8f, a.GetFloat("P"));
        s.enableDebugLog = true;
        // A dry run with debug on logs the read value but leaves the animator at 0.8.
        s.dryRun = true;
        g.Value = 30f;
        Host.Step();
        s.OnSyncValue.Invoke();
        Assert.Equal(0.8f, a.GetFloat("P"));
        Assert.Contains(Host.Log, l => l.StartsWith("[DebugSync] Playmaker: 30.0000"));
        s.dryRun = false;
        // With debug on and dry run off, a single step polls and writes 30 / 100 = 0.3.
        Host.Step();
        Assert.Equal(0.3f, a.GetFloat("P"), 4);
    }
}
