/*
 * Tests components that connect PlayMaker global floats and events to an Animator, to tag overlaps
 * and to a Fungus flowchart. Globals are registered through FsmVariables.GlobalVariables, and
 * values are changed between Host.Run or Host.Step calls. The tests check animator speed and
 * parameters, global values, and the state an FSM reaches once a component sends it an event.
 */
using System.Collections.Generic;
using Fungus;
using HutongGames.PlayMaker;
using StandIn;
using UnityEngine;
using Xunit;

public class PlayMakerGlobalsTests
{
    [Fact]
    public void AnimatorSpeedByPlaymakerGlobal_maps_the_global_to_speed_fixes_it_above_thresholds_and_stops_when_deactivated()
    {
        Host.Reset();
        var g = FsmVariables.GlobalVariables.AddVariable(new FsmFloat("SpeedControl") { Value = 0.25f });
        var c = Scene.Add<AnimatorSpeedByPlaymakerGlobal>(s =>
        {
            s.gameObject.AddComponent<Animator>();
            s.speedMax = 2f;
            s.thresholdSpeedPairs = new[]
            {
                new AnimatorSpeedByPlaymakerGlobal.ThresholdSpeedPair { threshold = 1f, fixedSpeed = 2f },
                new AnimatorSpeedByPlaymakerGlobal.ThresholdSpeedPair { threshold = 0.5f, fixedSpeed = 3f },
            };
        });
        var anim = c.GetComponent<Animator>();
        // With speedMax 2, a global of 0.25 gives speed 0.5.
        Host.Run(0.15f);
        Assert.Equal(0.5f, anim.speed);
        // 1.2 exceeds both thresholds, and the test expects 3, the second pair's fixed speed,
        // rather than 2.
        g.Value = 1.2f;
        Host.Run(0.15f);
        Assert.Equal(3f, anim.speed);
        // After Deactivate a new global value no longer changes the speed.
        c.Deactivate();
        g.Value = 0.5f;
        Host.Run(0.3f);
        Assert.Equal(3f, anim.speed);
    }

    [Fact]
    public void FsmFloatToAnimatorSync_copies_the_global_scaled_from_0_100_to_the_animator_float()
    {
        Host.Reset();
        var ctrl = new RuntimeAnimatorController();
        ctrl.AddParameter("Blend", AnimatorControllerParameterType.Float);
        var anim = new GameObject("Body").AddComponent<Animator>();
        anim.runtimeAnimatorController = ctrl;
        var sync = Scene.Add<FsmFloatToAnimatorSync>(s => { s.targetAnimator = anim; s.fsmFloatVariableName = "Arousal"; });
        Host.Step();
        // Before the global exists the parameter stays at 0.
        Assert.Equal(0f, anim.GetFloat("Blend"));
        var g = FsmVariables.GlobalVariables.AddVariable(new FsmFloat("Arousal") { Value = 40f });
        Host.Step();
        // The global's 0–100 range maps to 0–1, so 40 gives 0.4.
        Assert.Equal(0.4f, anim.GetFloat("Blend"), 4);
        g.Value = 250f;
        Host.Step();
        // 250 lies above the range and clamps to 1.
        Assert.Equal(1f, anim.GetFloat("Blend"));
    }

    [Fact]
    public void TagPointToPlaymakerMapper_fills_touched_tags_after_a_delay_decays_others_and_broadcasts_at_max()
    {
        Host.Reset();
        var finger = FsmVariables.GlobalVariables.AddVariable(new FsmFloat("FingerPt"));
        var tongue = FsmVariables.GlobalVariables.AddVariable(new FsmFloat("TonguePt"));
        var toucher = new GameObject("Finger") { tag = "Finger" };
        // Only a finger collider exists, so only the finger tag can be touching.
        toucher.AddComponent<SphereCollider>().radius = 0.2f;
        var listener = new GameObject("Listener").AddComponent<PlayMakerFSM>();
        listener.Fsm.AddState("Wait");
        listener.Fsm.AddState("Full");
        // FULL is the event the finger mapping broadcasts at its maximum; it moves this listener
        // from Wait to Full.
        listener.Fsm.AddTransition("Wait", "FULL", "Full");
        Scene.Add<TagPointToPlaymakerMapper>(s =>
        {
            Scene.Set(s, "targetLayer", (LayerMask)(-1));
            Scene.Set(s, "tagMappings", new List<TagPointToPlaymakerMapper.TagPointMapping>
            {
                new() { tagName = "Finger", playmakerGlobalFloatName = "FingerPt", increasePerSecond = 100f, delayBeforeAdd = 0.2f, triggerFsmEventOnMax = true, fsmEventName = "FULL" },
                new() { tagName = "Tongue", playmakerGlobalFloatName = "TonguePt", currentPoint = 50f, enableDecay = true, decayPerSecond = 10f },
            });
        });
        // Within the 0.2 s delay nothing is added.
        Host.Run(0.15f);
        Assert.Equal(0f, finger.Value);
        Host.Run(0.5f);
        // By 0.65 s about 0.45 s of adding at 100 per second has passed, roughly 45, which is
        // checked loosely.
        Assert.InRange(finger.Value, 10f, 90f);
        Assert.Equal("Wait", listener.ActiveStateName);
        Host.Run(1f);
        // The value caps at 100, and reaching it broadcasts FULL to the listener.
        Assert.Equal(100f, finger.Value);
        Assert.Equal("Full", listener.ActiveStateName);
        // Untouched, the tongue decays from 50 at 10 per second: 50 − 10 × 1.65 = 33.5.
        Assert.InRange(tongue.Value, 30f, 36f);
    }

    [Fact]
    public void FungusStateTransition_sends_its_event_to_the_FSM_and_lets_the_block_go_on()
    {
        Host.Reset();
        var pm = new GameObject("Fsm").AddComponent<PlayMakerFSM>();
        pm.Fsm.AddState("Idle");
        pm.Fsm.AddState("A");
        pm.Fsm.AddState("B");
        pm.Fsm.AddTransition("Idle", "GO", "A");
        pm.Fsm.AddTransition("A", "NEXT", "B");
        Host.Step();
        var go = new GameObject("Flowchart");
        go.SetActive(false);
        var flowchart = go.AddComponent<Flowchart>();
        var first = go.AddComponent<FungusStateTransition>();
        first.FSM = pm; first.destinationEvent = "GO";
        var second = go.AddComponent<FungusStateTransition>();
        second.FSM = pm; second.destinationEvent = "NEXT";
        go.SetActive(true);
        // GO moves the FSM from Idle to A, then NEXT moves it from A to B, so both commands ran in
        // order within the one block.
        flowchart.HostAddBlock("Send", first, second);
        flowchart.ExecuteBlock("Send");
        Host.Step();
        Assert.Equal("B", pm.ActiveStateName);
        // Both commands let the block continue, so it finishes.
        Assert.False(flowchart.HasExecutingBlocks());
    }
}
