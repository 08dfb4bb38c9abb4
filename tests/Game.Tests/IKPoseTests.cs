/*
 * Exercises the IK pose helpers on a simulated avatar: the multi-effector pin manager, the
 * hard-reset pose changer, the step orchestrator, the state logger and three bone shakers. Each
 * test calls Host.Reset first and builds its objects inactive through Avatar or Shaker, so fields
 * are set before activation. It then drives time with Host.Step and Host.Run and checks solver
 * weights, targets, bone rotations, event order and log text. Pin indices given to the changer and
 * orchestrator refer to the list that Pins writes into the manager's pinDefinitions field.
 */
using System.Collections.Generic;
using System.Linq;
using RootMotion.FinalIK;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using VR.Optimization.Samples;
using Xunit;

public class IKPoseTests
{
    // An avatar: FBBIK, an Animator with Idle/Sit states, a hips bone and a right-hand bone.
    static GameObject Avatar(out Animator a, out Transform hips)
    {
        var go = new GameObject("Avatar");
        // The object stays inactive while components are added, so the Animator, controller and
        // effector bones are in place before Awake and OnEnable run when a test activates it.
        go.SetActive(false);
        a = go.AddComponent<Animator>();
        a.runtimeAnimatorController = Animators.Ctrl("Blend");
        // Adds the Sit state that the pose changer plays and the orchestrator cross-fades into.
        a.runtimeAnimatorController.AddState("Sit", length: 1f);
        hips = new GameObject("Hips").transform;
        hips.SetParent(go.transform);
        a.HostSetBone(HumanBodyBones.Hips, hips);
        var ik = go.AddComponent<FullBodyBipedIK>();
        // Only the two hand effectors get bones, because no test pins any other effector.
        ik.solver.GetEffector(FullBodyBipedEffector.RightHand).bone = new GameObject("RHand").transform;
        ik.solver.GetEffector(FullBodyBipedEffector.LeftHand).bone = new GameObject("LHand").transform;
        return go;
    }

    /// <summary>
    /// Defaults to a 0.2 s blend at full position weight; mapping and bend-goal weights stay off
    /// unless a test sets their use flags.
    /// </summary>
    static FBMultiEffectorPinManager.PinSettings Pin(FullBodyBipedEffector e, Transform t, float dur = 0.2f) => new FBMultiEffectorPinManager.PinSettings
    { effectorType = e, targetTransform = t, usePositionWeight = true, targetPositionWeight = 1f, duration = dur };

    static FBMultiEffectorPinManager Pins(GameObject go, params FBMultiEffectorPinManager.PinSettings[] pins)
    {
        var m = go.AddComponent<FBMultiEffectorPinManager>();
        // Written by field name through Host.Set before the avatar is activated.
        Host.Set(m, "pinDefinitions", pins.ToList());
        return m;
    }

    [Fact]
    public void FBMultiEffectorPinManager_BlendsPinsInAndOutOverFixedSteps()
    {
        Host.Reset();
        var go = Avatar(out _, out _);
        var target = new GameObject("Rail").transform;
        var anchor = new GameObject("Anchor").transform;
        var goal = new GameObject("Elbow").transform;
        var p0 = Pin(FullBodyBipedEffector.RightHand, target);
        p0.useMappingWeight = true; p0.targetMappingWeight = 0.5f;
        p0.useBendGoalWeight = true; p0.bendGoal = goal; p0.targetBendGoalWeight = 0.8f;
        var p1 = Pin(FullBodyBipedEffector.LeftHand, anchor);
        p1.maintainRelativePosition = true;
        var m = Pins(go, p0, p1);
        go.SetActive(true);
        var solver = go.GetComponent<FullBodyBipedIK>().solver;
        var right = solver.GetEffector(FullBodyBipedEffector.RightHand);
        m.ExecutePin(0);
        m.ExecutePin(9);              // no such pin: ignored
        // At 0.3 s the target is already assigned but the weight is still partway; full weight is
        // expected only by 0.6 s.
        Host.Run(0.3f);
        Assert.Same(target, right.target);
        Assert.InRange(right.positionWeight, 0.01f, 0.99f);
        Host.Run(0.3f);
        Assert.Equal(1f, right.positionWeight);
        // Once the blend is done, the mapping and bend-goal weights reach the pin's configured
        // values of 0.5 and 0.8.
        Assert.Equal(0.5f, solver.GetLimbMapping(FullBodyBipedEffector.RightHand).weight);
        var chain = solver.GetChain(FullBodyBipedEffector.RightHand);
        Assert.Equal((0.8f, goal), (chain.bendConstraint.weight, chain.bendConstraint.bendGoal));

        var left = solver.GetEffector(FullBodyBipedEffector.LeftHand);
        // The bone at (0,1,0) and the anchor at the origin give an offset of (0,1,0), so moving
        // the anchor to (2,0,0) must put the effector at (2,1,0). The target stays null, so the
        // position is set directly rather than through a target.
        left.bone.position = new Vector3(0f, 1f, 0f);
        m.ExecutePinImmediate(1);     // keeps the bone's offset from the anchor
        anchor.position = new Vector3(2f, 0f, 0f);
        Host.Step();
        Assert.Null(left.target);
        Assert.Equal(new Vector3(2f, 1f, 0f), left.position);

        // Release blends back out: the target is cleared, the position weight drops to 0 and the
        // limb mapping returns to 1.
        m.ExecuteRelease(0);
        Host.Run(0.3f);
        Assert.Null(right.target);
        Assert.Equal(0f, right.positionWeight);
        Assert.Equal(1f, solver.GetLimbMapping(FullBodyBipedEffector.RightHand).weight);
        // HardResetAvatar is expected to disable the FBBIK component and to zero the left-hand
        // weight that the immediate pin had set.
        m.HardResetAvatar();
        Assert.False(go.GetComponent<FullBodyBipedIK>().enabled);
        Assert.Equal(0f, left.positionWeight);
    }

    [Fact]
    public void IKHardResetPoseChanger_DisablesIKChangesPoseWaitsThenPinsAndReenables()
    {
        Host.Reset();
        var go = Avatar(out var a, out var hips);
        var target = new GameObject("Seat").transform;
        var pins = Pins(go, Pin(FullBodyBipedEffector.RightHand, target));
        var ik = go.GetComponent<FullBodyBipedIK>();
        var log = new List<string>();
        var action = new IKHardResetPoseChanger.PoseAction { OnChangePose = new UnityEvent(), OnCompleted = new UnityEvent(), targetPinIndices = new[] { 0 } };
        action.OnChangePose.AddListener(() => { log.Add("pose"); a.Play("Sit"); });
        action.OnCompleted.AddListener(() => log.Add("done"));
        var c = go.AddComponent<IKHardResetPoseChanger>();
        c.fbbik = ik; c.pinManager = pins; c.poseActions = new[] { action };
        go.SetActive(true);
        // Starting from 0.3 lets the assert after Execute show that the changer forces the solver
        // weight to 1.
        ik.solver.IKPositionWeight = 0.3f;
        // Execute runs synchronously up to the pose change: IK is off, the weight is 1 and
        // OnChangePose, which plays Sit, has fired before it returns. OnCompleted waits.
        c.Execute();
        Assert.False(ik.enabled);
        Assert.Equal(1f, ik.solver.IKPositionWeight);
        Assert.Equal(new[] { "pose" }, log);
        // IK must still be off at 0.1 s and back on by 0.25 s with pin 0 at full weight, so the
        // wait ends between those two times.
        Host.Run(0.1f);
        Assert.False(ik.enabled);
        hips.rotation = Quaternion.Euler(30f, 0f, 0f);   // the pose lands during the wait
        // Registers the rotated hips with the Animator so the logged hips delta reads 30 degrees.
        a.HostSetBone(HumanBodyBones.Hips, hips);
        Host.Run(0.15f);
        Assert.True(ik.enabled);
        Assert.Same(target, ik.solver.rightHandEffector.target);
        Assert.Equal(1f, ik.solver.rightHandEffector.positionWeight);
        Assert.Equal(new[] { "pose", "done" }, log);
        Assert.Contains(Host.Log, l => l.Contains("HipsDelta=30.0deg [OK]"));
        // Index 3 is past the only action, so only a warning naming the index is expected.
        c.ExecuteAction(3);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("ActionIndex: 3"));
        // Turns IK off and clears the pinned hand target.
        c.DisableAndResetIK();
        Assert.False(ik.enabled);
        Assert.Null(ik.solver.rightHandEffector.target);
    }

    [Fact]
    public void IKPoseTransitionOrchestrator_RunsStepsInOrderAfterZeroingIKWeight()
    {
        Host.Reset();
        var go = Avatar(out var a, out _);
        var target = new GameObject("Seat").transform;
        // A 0.05 s pin sets the hand target well inside the step's 0.3 s wait.
        var pins = Pins(go, Pin(FullBodyBipedEffector.RightHand, target, 0.05f));
        var ik = go.GetComponent<FullBodyBipedIK>();
        go.SetActive(true);
        // A mover with one named position; step 0 moves it by the name Bed to x = 3.
        var mover = Scene.Add<WorldPositionListMover>(x => x.targetPositions.Add(new WorldPositionListMover.NamedPosition { name = "Bed", position = new Vector3(3f, 0f, 0f) }));
        var log = new List<string>();
        var s0 = new IKPoseTransitionOrchestrator.TransitionStep
        {
            useAnimator = true, animator = a, animatorAction = IKPoseTransitionOrchestrator.TransitionStep.AnimatorAction.SetFloat,
            animatorParamName = "Blend", animatorFloatValue = 0.7f, usePinManager = true, pinManager = pins, pinActionIndices = new[] { 0 },
            useWorldMover = true, worldMover = mover, moveName = "Bed", waitAfter = 0.3f, onBeforeStep = new UnityEvent(),
        };
        s0.onBeforeStep.AddListener(() => log.Add("b0"));
        var s2 = new IKPoseTransitionOrchestrator.TransitionStep
        {
            useAnimator = true, animator = a, animatorAction = IKPoseTransitionOrchestrator.TransitionStep.AnimatorAction.CrossFade,
            crossFadeStateName = "Sit", crossFadeDuration = 0.1f, usePinManager = true, pinManager = pins,
            pinAction = IKPoseTransitionOrchestrator.TransitionStep.PinAction.ResetAll, onAfterStep = new UnityEvent(),
        };
        s2.onAfterStep.AddListener(() => log.Add("a2"));
        var o = Scene.Add<IKPoseTransitionOrchestrator>(x =>
        {
            // The null middle entry checks that an empty step is skipped without breaking the
            // sequence.
            Host.Set(x, "steps", new[] { s0, null, s2 });
            Host.Set(x, "targetFBBIK", ik);
            x.OnSequenceStarted.AddListener(() => log.Add("start"));
            x.OnSequenceCompleted.AddListener(() => log.Add("end"));
        });
        // Execute zeros the IK weight and fires OnSequenceStarted at once; the first step only
        // runs on the next frame.
        o.Execute();
        Assert.Equal(0f, ik.solver.IKPositionWeight);
        Assert.Equal(new[] { "start" }, log);
        Host.Step();
        Assert.Equal(new[] { "start", "b0" }, log);
        Assert.Equal(0.7f, a.GetFloat("Blend"));
        Assert.Equal(3f, mover.transform.position.x);
        // At 0.2 s in total, pin 0 has set the hand target.
        Host.Run(0.2f);
        Assert.Same(target, ik.solver.rightHandEffector.target);
        // By 0.35 s step 0's 0.3 s wait is over. Step 2 has then cross-faded to Sit, reset every
        // pin to weight 0 and fired onAfterStep, and the sequence has ended.
        Host.Run(0.15f);
        Assert.Equal(new[] { "start", "b0", "a2", "end" }, log);
        // Sit may sit in either state info, depending on whether the 0.1 s cross-fade has
        // finished.
        Assert.True(a.GetNextAnimatorStateInfo(0).IsName("Sit") || a.GetCurrentAnimatorStateInfo(0).IsName("Sit"));
        Assert.Equal(0f, ik.solver.rightHandEffector.positionWeight);
        // A cancelled run fires started but never completed, which leaves two starts and one end.
        o.Execute();
        o.Cancel();
        Host.Run(0.5f);
        Assert.Equal(2, log.Count(l => l == "start"));
        Assert.Equal(1, log.Count(l => l == "end"));
    }

    [Fact]
    public void IKPoseTransitionOrchestrator_RunsAgainAfterDeactivationMidSequence()
    {
        Host.Reset();
        int starts = 0;
        var o = Scene.Add<IKPoseTransitionOrchestrator>(x =>
        {
            Host.Set(x, "steps", new[] { new IKPoseTransitionOrchestrator.TransitionStep { waitAfter = 1f } });
            // With cancelPreviousOnNew off and a single 1 s step, the second Execute can only
            // start if deactivating the object ended the first run.
            Host.Set(x, "cancelPreviousOnNew", false);
            x.OnSequenceStarted.AddListener(() => starts++);
        });
        o.Execute();
        o.gameObject.SetActive(false);
        o.gameObject.SetActive(true);
        o.Execute();
        Assert.Equal(2, starts);
    }

    [Fact]
    public void IKStateLogger_LogsIKAndHipsStateOnMarkersPeriodicallyAndDelayed()
    {
        Host.Reset();
        var go = Avatar(out _, out var hips);
        var ik = go.GetComponent<FullBodyBipedIK>();
        // A known weight, so the marker line must show 0.500 with three decimals.
        ik.solver.rightHandEffector.positionWeight = 0.5f;
        var l = go.AddComponent<IKStateLogger>();
        // Periodic output is on, and exactly one periodic entry is expected within 0.55 s.
        l.enablePeriodicLog = true;
        go.SetActive(true);
        Host.Step();
        // The first step logs an initialization line that names the FBBIK object.
        Assert.Contains(Host.Log, x => x.Contains("初期化完了") && x.Contains("fbbik: Avatar"));
        Host.Run(0.55f);
        Assert.Single(Host.Log, x => x.Contains("定期監視"));
        // MarkEvent logs the effector weights and a hips check; with the hips at rest they are
        // reported as within the normal range.
        l.MarkEvent("Mark");
        var mark = Host.Log.Last();
        Assert.Contains("[RHand] posW=0.500", mark);
        Assert.Contains("腰の回転は正常範囲内", mark);
        // A 30 degree X tilt must be flagged, and the entry must also report the change since the
        // previous log.
        hips.rotation = Quaternion.Euler(30f, 0f, 0f);
        l.LogBeforePoseChange();
        Assert.Contains("腰X回転が異常値", Host.Log.Last());
        Assert.Contains("前回からの変化量", Host.Log.Last());
        // Logs once after the given 0.2 s delay, and the line is labelled with that delay.
        l.LogDelayed(0.2f);
        Host.Run(0.25f);
        Assert.Contains(Host.Log, x => x.Contains("0.20秒後ログ"));
    }

    // An animated body writes its bones every frame; BoneRecoilShaker's body has no controller.
    static T Shaker<T>(HumanBodyBones bone, out Transform t, System.Action<T> setup = null, bool animated = true) where T : Component
    {
        var go = new GameObject("Body");
        go.SetActive(false);
        var a = go.AddComponent<Animator>();
        t = new GameObject(bone.ToString()).transform;
        a.HostSetBone(bone, t);
        if (animated) a.runtimeAnimatorController = Animators.Ctrl();
        var c = go.AddComponent<T>();
        // The body is activated only after setup, so the component reads the configured fields
        // when it wakes.
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    [Fact]
    public void BoneRecoilShaker_AddsADecayingKickThenRestoresTheBone()
    {
        Host.Reset();
        var s = Shaker<BoneRecoilShaker>(HumanBodyBones.Hips, out var hips, animated: false);
        // Scene.Add provides no humanoid bones, so this shaker is expected to disable itself.
        var none = Scene.Add<BoneRecoilShaker>();   // no humanoid bones
        Assert.False(none.enabled);
        s.TriggerShock();
        // At 0.05 s the kick measures between 1 and 10 degrees from rest.
        Host.Run(0.05f);
        float angle = Quaternion.Angle(Quaternion.identity, hips.localRotation);
        Assert.InRange(angle, 1f, 10f);
        Host.Run(0.15f);
        s.TriggerShock();             // during a shock: ignored
        // Had the second trigger restarted the shock, the hips would still be moving at 0.35 s;
        // instead they are back at rest.
        Host.Run(0.15f);
        Assert.True(Quaternion.Angle(Quaternion.identity, hips.localRotation) < 0.01f);
    }

    [Fact]
    public void BoneRecoilShaker_AddsItsKickOnTopOfTheAnimatedPose()
    {
        Host.Reset();
        var s = Shaker<BoneRecoilShaker>(HumanBodyBones.Hips, out var hips);
        var pose = Quaternion.Euler(0f, 20f, 0f);
        hips.localRotation = pose;
        // Registers the 20 degree pose as the animated bone value, so the kick must be added on
        // top of it each frame.
        s.GetComponent<Animator>().HostSetBone(HumanBodyBones.Hips, hips);
        s.TriggerShock();
        for (int k = 1; k <= 8; k++)
        {
            Host.Step();
            // The expected angle is abs(sin(35t)) x 10 degrees x (1 - t/0.3)^2 at 60 steps per
            // second, measured from the animated pose. For k = 1, t = 1/60 gives sin 0.583 = 0.551
            // and damp 0.944^2 = 0.892, so about 4.9 degrees, checked to one decimal place.
            float t = k / 60f, damp = (1f - t / 0.3f) * (1f - t / 0.3f);
            Assert.Equal(Mathf.Abs(Mathf.Sin(t * 35f)) * 10f * damp, Quaternion.Angle(pose, hips.localRotation), 1);
        }
    }

    [Fact]
    public void LowerBodyShockReactor_KicksTheHipsAndRestartsOnRetrigger()
    {
        Host.Reset();
        var s = Shaker<LowerBodyShockReactor>(HumanBodyBones.Hips, out var hips);
        float peak = 0f;
        // Steps at 60 frames per second and keeps the largest angle from rest seen so far.
        void Watch(float seconds) { for (int i = 0; i < Mathf.RoundToInt(seconds * 60f); i++) { Host.Step(); peak = Mathf.Max(peak, Quaternion.Angle(Quaternion.identity, hips.localRotation)); } }
        s.TriggerShock();
        Watch(0.2f);
        s.TriggerShock();             // restarts
        Watch(0.15f);
        // 0.15 s after the restart the hips must still move from one frame to the next.
        var before = hips.localRotation;
        Host.Step();
        Assert.True(Quaternion.Angle(before, hips.localRotation) > 0.1f);
        Watch(0.4f);
        Assert.InRange(peak, 1f, 10f);   // each frame's kick on top of the animated pose, never piled up
        // After the final 0.4 s the hips have settled back to rest.
        Assert.True(Quaternion.Angle(Quaternion.identity, hips.localRotation) < 0.01f);
    }

    [Fact]
    public void UpperBodyShockReactor_PlaysPresetsByIndexNameOrRandomTimer()
    {
        Host.Reset();
        var s = Shaker<UpperBodyShockReactor>(HumanBodyBones.Spine, out var spine, x =>
        {
            // Auto random is off and the interval is fixed at 1 s, so the random timer is
            // predictable once started.
            Host.Set(x, "_autoRandomTrigger", false);
            Host.Set(x, "_minRandomInterval", 1f);
            Host.Set(x, "_maxRandomInterval", 1f);
            Host.Set(x, "_presets", new List<UpperBodyShockReactor.ShockPreset>
            {
                new UpperBodyShockReactor.ShockPreset { Name = "Hit", Duration = 0.2f },
                new UpperBodyShockReactor.ShockPreset { Name = "Big", Duration = 0.3f, Magnitude = 30f },
            });
        });
        // Steps one frame and reports whether the spine turned by more than 0.01 degrees.
        bool Moving() { var r = spine.localRotation; Host.Step(); return Quaternion.Angle(r, spine.localRotation) > 0.01f; }
        Host.Run(2f);
        Assert.False(Moving());
        s.PlayOnce("Big");
        Assert.True(Moving());
        // Big lasts 0.3 s, so the spine is still by 0.35 s.
        Host.Run(0.35f);
        Assert.False(Moving());
        Assert.True(Quaternion.Angle(Quaternion.identity, spine.localRotation) < 0.01f);   // back on the animated pose
        // An out-of-range index and an unknown name each log one warning and play nothing.
        s.TriggerShock(5);
        s.PlayOnce("Nope");
        Assert.Equal(2, Host.LogEntries.Count(e => e.type == LogType.Warning));
        Assert.False(Moving());
        // With a 1 s interval nothing plays at 0.9 s, and a shock has started by 1.0 s.
        s.PlayRandomMode(0);
        Host.Run(0.9f);
        Assert.False(Moving());
        Host.Run(0.1f);
        Assert.True(Moving());
        s.StopRandomMode();
        Host.Run(2f);
        Assert.False(Moving());
    }
}
