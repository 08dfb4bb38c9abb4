/*
 * Drives the FinalIK and PuppetMaster helper components in simulated time and checks solver
 * weights, bone directions, puppet states and log text. Each test resets the host and builds
 * components through Scene.Add, whose setup callback fills private fields by name. It then
 * advances time with Host.Step and Host.Run and compares the results through the Near helpers.
 * Several tests also add a component that lacks a required reference and expect it to be disabled,
 * or a log line that names the missing reference.
 */
using System;
using System.Collections.Generic;
using RootMotion.Dynamics;
using RootMotion.FinalIK;
using StandIn;
using UnityEngine;
using Xunit;

// FinalIK and PuppetMaster drivers: handshakes, look-at, effector swaps, head pins, puppet states.
public class IKRigTests
{
    /// <summary>
    /// Vectors must lie within a fixed distance of 0.001; the float overload takes a tolerance,
    /// 0.05 unless one is given.
    /// </summary>
    static void Near(Vector3 want, Vector3 got) => Assert.True((want - got).magnitude < 1e-3f, $"{want} vs {got}");
    static void Near(float want, float got, float tol = 0.05f) => Assert.True(Math.Abs(want - got) <= tol, $"{want} vs {got}");

    static Transform At(string name, Vector3 pos, Transform parent = null)
    {
        var t = new GameObject(name).transform;
        t.position = pos;
        // Reparenting keeps the world position set above.
        if (parent != null) t.SetParent(parent, true);
        return t;
    }

    [Fact]
    public void Handshake_receiver_starts_handshake_in_reach_and_system_blends_hand_effector()
    {
        Host.Reset();
        var anchor = At("PlayerHand", new Vector3(0, 1, 0.5f));
        var log = new List<string>();
        var sys = Scene.Add<HandshakeSystem>(x =>
        {
            Scene.Set(x, "targetAnchor", anchor);
            x.OnHandshakeStarted.AddListener(() => log.Add("start"));
            x.OnHandshakeEnded.AddListener(() => log.Add("end"));
        }, "NPC");
        var eff = sys.GetComponent<FullBodyBipedIK>().solver.rightHandEffector;
        var recv = Scene.Add<HandshakeGrabbableReceiver>(x => { Scene.Set(x, "handshakeSystem", sys); x.transform.position = new Vector3(0, 1, 0.6f); });

        // The receiver sits at z = 0.6. A hand at z = 1 is 0.4 away and must not start a
        // handshake, and a null hand is ignored. The anchor, 0.1 away, starts it once, and the
        // repeated grab adds no second start.
        recv.OnGrabAttempt(At("Far", new Vector3(0, 1, 1f)));
        recv.OnGrabAttempt(null);
        Assert.Empty(log);
        recv.OnGrabAttempt(anchor);
        recv.OnGrabAttempt(anchor);
        Assert.Equal(new[] { "start" }, log);
        // The weight is about half at 0.1 s; by 0.25 s the rotation weight is full and the hand is
        // on the anchor.
        Host.Run(0.1f);
        Near(0.5f, eff.positionWeight);
        Host.Run(0.15f);
        Assert.Equal(1f, eff.rotationWeight);
        Near(anchor.position, eff.position);

        // A second release while already released adds no extra end event.
        sys.ReleaseHandshake();
        sys.ReleaseHandshake();
        Host.Run(0.25f);
        Assert.Equal(0f, eff.positionWeight);
        Assert.Equal(new[] { "start", "end" }, log);

        // The name argument sets the object name that the error log shows in brackets.
        var lone = Scene.Add<HandshakeGrabbableReceiver>(name: "Lone");
        Assert.False(lone.enabled);
        Assert.Contains("[Lone] HandshakeSystem is not assigned.", Host.Log);
        Assert.False(Scene.Add<HandshakeSystem>(name: "NoAnchor").enabled);
        Assert.Contains("[NoAnchor] TargetAnchor is not assigned.", Host.Log);
    }

    [Fact]
    public void NPCFBBIKLookAtController_turns_head_and_switches_targets_through_a_fade()
    {
        Host.Reset();
        var front = At("Front", new Vector3(0, 1.6f, 5));
        var side = At("Side", new Vector3(5, 1.6f, 0));
        Transform head = null;
        var npc = Scene.Add<NPCFBBIKLookAtController>(x =>
        {
            head = At("Head", new Vector3(0, 1.6f, 0), x.transform);
            x.GetComponent<FullBodyBipedIK>().references.head = head;
            Scene.Set(x, "_targets", new List<NPCFBBIKLookAtController.LookAtTarget>
            {
                new NPCFBBIKLookAtController.LookAtTarget { name = "front", transform = front },
                new NPCFBBIKLookAtController.LookAtTarget { name = "side", transform = side },
            });
            Scene.Set(x, "_speedPresets", new List<NPCFBBIKLookAtController.SpeedSettings> { new NPCFBBIKLookAtController.SpeedSettings { name = "fast", speed = 10 } });
        }, "NPC");
        // One step is enough for the head to face the front target at z = 5.
        Host.Step();
        Near(Vector3.forward, head.forward);
        npc.SwitchTargetByName("side");
        // The unknown name is expected to leave the switch to side in progress.
        npc.SwitchTargetByName("missing");
        Host.Run(0.3f);
        Near(Vector3.right, head.forward);

        // After the fade-out the controller no longer turns the head: a head reset to identity
        // still faces forward after a step.
        npc.FadeOut();
        Host.Run(0.2f);
        head.rotation = Quaternion.identity;
        Host.Step();
        Near(Vector3.forward, head.forward);

        // This instance has no head reference, so it disables itself after its first step.
        var noHead = Scene.Add<NPCFBBIKLookAtController>(name: "NoHead");
        Host.Step();
        Assert.False(noHead.enabled);
        Assert.Contains("[NoHead] Head Bone is not assigned.", Host.Log);
    }

    [Fact]
    public void VRFullBodyIKManager_swaps_effector_targets_and_fades_global_weight()
    {
        Host.Reset();
        var newLeft = At("Cup", new Vector3(1, 1, 1));
        // The right hand has no new target, so after the swap it has faded out and is left without
        // one.
        var m = Scene.Add<VRFullBodyIKManager>(x => Scene.Set(x, "_effectorTargets", new List<VRFullBodyIKManager.EffectorSetting>
        {
            new VRFullBodyIKManager.EffectorSetting { effectorType = FullBodyBipedEffector.LeftHand, newTarget = newLeft },
            new VRFullBodyIKManager.EffectorSetting { effectorType = FullBodyBipedEffector.RightHand },
        }));
        var solver = m.GetComponent<FullBodyBipedIK>().solver;
        m.ExecuteTargetSwap();
        // At 0.1 s the left position weight is partway and equals the right rotation weight, so
        // one fade value drives both. By 0.3 s the old targets are gone and the weights are zero;
        // by 0.65 s the left hand is on the cup at full weight.
        Host.Run(0.1f);
        Assert.InRange(solver.leftHandEffector.positionWeight, 0.2f, 0.8f);
        Assert.Equal(solver.leftHandEffector.positionWeight, solver.rightHandEffector.rotationWeight);
        Host.Run(0.2f);
        Assert.Equal(0f, solver.rightHandEffector.positionWeight);
        Assert.Null(solver.leftHandEffector.target);
        Host.Run(0.35f);
        Assert.Equal(1f, solver.leftHandEffector.positionWeight);
        Assert.Same(newLeft, solver.leftHandEffector.target);
        Assert.Null(solver.rightHandEffector.target);
        Near(newLeft.position, solver.leftHandEffector.position);

        // A target of -3 ends at 0, and the weight is about halfway at 0.1 s.
        m.SetGlobalWeightSmooth(-3f);
        Host.Run(0.1f);
        Near(0.5f, solver.IKPositionWeight, 0.11f);
        Host.Run(0.2f);
        Assert.Equal(0f, solver.IKPositionWeight);
    }

    [Fact]
    public void LookAtWeightController_lerps_controller_weight_then_fires_once()
    {
        Host.Reset();
        var ctrl = Scene.Add<LookAtController>();
        int done = 0;
        var w = Scene.Add<LookAtWeightController>(x => x.lookAtController = ctrl);
        w.onTransitionComplete.AddListener(() => done++);
        // The arguments are from 0.2, to 3 and time 1. The target is clamped to 1, so after 0.5 s
        // the weight is 0.2 + 0.8 x 0.5 = 0.6, and after 1.1 s it is 1 with one completion event.
        w.StartWeightTransition(0.2f, 3f, 1f);
        Assert.Equal(0.2f, ctrl.weight);
        Host.Run(0.5f);
        Near(0.6f, ctrl.weight, 0.02f);
        Host.Run(0.6f);
        Assert.Equal(1f, ctrl.weight);
        Assert.Equal(1, done);
        Assert.Equal(1f, w.toWeight);

        w.fromWeight = 1f; w.toWeight = 0f; w.transitionTime = 0f;
        // A zero transition time is raised to 0.01.
        w.StartWeightTransition();
        Assert.Equal(0.01f, w.transitionTime);
        // Without a controller the transition holds: the weight stays 1 and no completion fires
        // until the controller is restored.
        w.lookAtController = null;
        Host.Run(0.1f);
        Assert.Equal(1f, ctrl.weight);
        Assert.Equal(1, done);
        w.lookAtController = ctrl;
        Host.Step();
        Assert.Equal(0f, ctrl.weight);
        Assert.Equal(2, done);
    }

    [Fact]
    public void PuppetStateHandler_sets_states_and_warns_about_BehaviourPuppet()
    {
        Host.Reset();
        var pm = Scene.Add<PuppetMaster>();
        var h = Scene.Add<PuppetStateHandler>(x => x.puppetMaster = pm);
        h.SetDead();
        Assert.Equal(PuppetMaster.State.Dead, pm.state);
        h.SetAlive();
        Assert.Equal(PuppetMaster.State.Alive, pm.state);
        // No warning is logged while the PuppetMaster has no BehaviourPuppet.
        Assert.DoesNotContain(Host.LogEntries, e => e.type == LogType.Warning);
        // With a BehaviourPuppet present, SetAlive logs a warning prefixed with the class name.
        pm.gameObject.AddComponent<BehaviourPuppet>();
        h.SetAlive();
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.StartsWith("[PuppetStateHandler] 注意: BehaviourPuppet"));
        // A null PuppetMaster is reported through the log.
        h.puppetMaster = null;
        h.SetDead();
        Assert.Contains("[PuppetStateHandler] PuppetMasterがアサインされていません。", Host.Log);
    }

    [Fact]
    public void HeadGrabController_kills_on_grab_and_revives_after_delay_unless_regrabbed()
    {
        Host.Reset();
        var pm = Scene.Add<PuppetMaster>();
        var c = Scene.Add<HeadGrabController>(x => x.puppetMaster = pm);
        Host.Step();
        c.OnGrabHead();
        Assert.Equal(PuppetMaster.State.Dead, pm.state);
        // Regrabbing 0.5 s after the release cancels the pending revive, so the puppet is still
        // dead a full second later.
        c.OnReleaseHead();
        Host.Run(0.5f);
        c.OnGrabHead();
        Host.Run(1f);
        Assert.Equal(PuppetMaster.State.Dead, pm.state);
        c.OnReleaseHead();
        // After the second release the puppet is alive again within 1.05 s.
        Host.Run(1.05f);
        Assert.Equal(PuppetMaster.State.Alive, pm.state);

        // With a BehaviourPuppet, grabbing unpins it and leaves the PuppetMaster alive; the
        // release restores the Puppet state after the 0.2 s delay.
        var bp = pm.gameObject.AddComponent<BehaviourPuppet>();
        var c2 = Scene.Add<HeadGrabController>(x => { x.puppetMaster = pm; x.delayBeforeAlive = 0.2f; });
        Host.Step();
        c2.OnGrabHead();
        Assert.Equal(BehaviourPuppet.State.Unpinned, bp.state);
        Assert.Equal(PuppetMaster.State.Alive, pm.state);
        c2.OnReleaseHead();
        Host.Run(0.25f);
        Assert.Equal(BehaviourPuppet.State.Puppet, bp.state);
    }

    [Fact]
    public void AutoDeactivateAfterPuppetInit_hides_target_only_after_puppet_initiated()
    {
        Host.Reset();
        var early = new GameObject("EarlyTarget");
        var late = new GameObject("LateTarget");
        // This instance has no PuppetMaster at setup; one is assigned only afterwards.
        var first = Scene.Add<AutoDeactivateAfterPuppetInit>(x => { x.targetToDeactivate = early; x.waitFrames = 0; x.enableDebugLog = true; });
        var pm = Scene.Add<PuppetMaster>();
        first.puppetMaster = pm;
        Scene.Add<AutoDeactivateAfterPuppetInit>(x => { x.targetToDeactivate = late; x.puppetMaster = pm; });
        // The second instance hides its target on the second step, not the first. The first
        // instance logs that the PuppetMaster is not initialized and leaves its target visible.
        Host.Step();
        Assert.True(late.activeSelf);
        Host.Step();
        Assert.False(late.activeSelf);
        Assert.True(early.activeSelf);
        Assert.Contains("[AutoDeactivateAfterPuppetInit] PuppetMasterがまだ初期化されていません", Host.Log);
    }

    [Fact]
    public void PuppetHeadController_unpins_head_and_neck_over_time_and_revives()
    {
        Host.Reset();
        var neck = At("Neck", Vector3.up);
        var head = At("Head", Vector3.up * 1.2f, neck);
        // Muscle 0 targets the neck and muscle 1 the head, so the head lookup finds index 1 and
        // the neck follows it.
        var pm = Scene.Add<PuppetMaster>(x => x.muscles = new[] { new Muscle { target = neck }, new Muscle { target = head } });
        var c = Scene.Add<PuppetHeadController>(x => { Scene.Set(x, "puppetMaster", pm); Scene.Set(x, "headBone", head); });
        Host.Step();
        c.KillHead();
        // At 0.1 s the head pin weight is near 0.5 and the neck muscle weight equals it; by 0.25 s
        // the neck pin weight is 0.
        Host.Run(0.1f);
        Near(0.5f, pm.muscles[1].props.pinWeight, 0.1f);
        Assert.Equal(pm.muscles[1].props.pinWeight, pm.muscles[0].props.muscleWeight);
        Host.Run(0.15f);
        Assert.Equal(0f, pm.muscles[0].props.pinWeight);
        // A zero duration makes the revive take effect within the call.
        Scene.Set(c, "transitionDuration", 0f);
        c.ReviveHead();
        Assert.Equal(1f, pm.muscles[1].props.muscleWeight);

        // Hat is the target of no muscle, so the lookup fails and the failure is logged.
        Scene.Add<PuppetHeadController>(x => { Scene.Set(x, "puppetMaster", pm); Scene.Set(x, "headBone", At("Hat", Vector3.zero)); });
        Host.Step();
        Assert.Contains("PuppetMaster内にHeadボーン(Hat)に対応するMuscleが見つかりません。", Host.Log);
    }
}
