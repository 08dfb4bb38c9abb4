/*
 * Unit tests for components that place, rotate, scale or move a transform. Each test resets the
 * shared Host, builds objects through EventFields.Go or Scene.Add, and advances frames with
 * Host.Step or Host.Run. It then checks the resulting pose and any events or log entries against
 * values worked out from the setup. Host.Reset at the start of every test clears the log and the
 * scene state that Host keeps between tests. Without it, log assertions would pick up entries from
 * earlier tests.
 */
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class TransformJobsTests
{
    /// <summary>
    /// Compares by Euclidean distance, not per axis, with a default tolerance of 1e-3. It is used
    /// where rotations or smoothing leave float error that exact Vector3 equality would reject.
    /// </summary>
    static void Near(Vector3 e, Vector3 a, float tol = 1e-3f) => Assert.True(Vector3.Distance(e, a) <= tol, $"expected {e}, got {a}");

    /// <summary>
    /// Both component types are run through the same check: after 0.2 s the object keeps its pose
    /// at (1,2,3) with yaw 30, and nothing is logged.
    /// </summary>
    [Theory]
    [InlineData(typeof(SetPositonRotateObject))]
    [InlineData(typeof(RightHandRotationFreezer))]
    public void EmptyComponentsLeaveTheirObjectAlone(Type type)
    {
        Host.Reset();
        var go = EventFields.Go("X");
        go.transform.SetPositionAndRotation(new Vector3(1, 2, 3), Quaternion.Euler(0, 30, 0));
        go.AddComponent(type);
        Host.Run(0.2f);
        Assert.Equal(new Vector3(1, 2, 3), go.transform.position);
        Assert.Equal(30f, go.transform.eulerAngles.y, 3);
        Assert.Empty(Host.Log);
    }

    [Fact]
    public void IdleMocapFollowPlayerKeepsFixedHeightAndSideDistance()
    {
        Host.Reset();
        var player = EventFields.Go("P");
        player.transform.position = new Vector3(1, 2, 3);
        var cam = Scene.Add<idle_mocap_follow_player>(c => { c.Player = player; c.cameraHeight = 4; c.cameraDistance = 5; });
        Host.Step();
        // Player at (1,2,3) with height 4 and distance 5 gives (1+5, 4, 3). X is offset by the
        // distance, Y is replaced by the height rather than added to the player's 2, and Z is
        // copied.
        Assert.Equal(new Vector3(6, 4, 3), cam.transform.position);
        Assert.Contains("1", Host.Log);
    }

    [Fact]
    public void HeadLookAtYFixedTurnsOnlyAroundY()
    {
        Host.Reset();
        var target = EventFields.Go("T").transform;
        target.position = new Vector3(3, 5, 0);
        var head = Scene.Add<HeadLookAtYFixed>(c => Scene.Set(c, "target", target));
        // The head starts tilted by 20 on X and 10 on Z. The test checks that one step removes
        // that tilt.
        head.transform.rotation = Quaternion.Euler(20, 0, 10);
        Host.Step();
        var e = head.transform.eulerAngles;
        // The target sits at (3,5,0). Its height difference is ignored, so the flattened direction
        // is +X, which is yaw 90.
        Assert.Equal(90f, e.y, 2);
        Assert.Equal(0f, e.x, 2); Assert.Equal(0f, e.z, 2);
    }

    [Fact]
    public void SyncMovementCopiesTargetMovesKeepingOffset()
    {
        Host.Reset();
        var target = EventFields.Go("T").transform;
        target.position = new Vector3(5, 0, 0);
        var s = Scene.Add<SyncMovement>(c => c.targetTransform = target);
        s.transform.position = new Vector3(0, 1, 0);
        // The first step records the target's starting position (5,0,0). Later steps apply only
        // how far it has moved since then.
        Host.Step();
        target.position = new Vector3(6, 0, 2);
        target.rotation = Quaternion.Euler(0, 90, 0);
        Host.Step();
        // The target moved by (1,0,2), so the follower goes from (0,1,0) to (1,1,2). The target's
        // 90 degree turn is not copied, so the rotation stays identity.
        Assert.Equal(new Vector3(1, 1, 2), s.transform.position);
        Assert.Equal(Quaternion.identity, s.transform.rotation);
    }

    [Fact]
    public void FollowParentAnchorPlacesObjectAtAnchorPlusOffset()
    {
        Host.Reset();
        var anchor = EventFields.Go("A").transform;
        anchor.SetPositionAndRotation(new Vector3(1, 1, 1), Quaternion.Euler(0, 90, 0));
        var f = Scene.Add<FollowParentAnchor>();
        f.UpdateSettings(anchor, new Vector3(0, 0, 1), new Vector3(2, 2, 2), new Vector3(0, 45, 0));
        Host.Step();
        // The offset (0,0,1) is added along world axes: (1,1,1)+(0,0,1) = (1,1,2). Rotating it by
        // the anchor's yaw 90 would have given (2,1,1).
        Assert.Equal(new Vector3(1, 1, 2), f.transform.position);
        Assert.Equal(new Vector3(2, 2, 2), f.transform.localScale);
        // The yaw comes out as 45, not 90+45. The rotation setting is used as given and is not
        // composed with the anchor's rotation.
        Assert.Equal(45f, f.transform.eulerAngles.y, 2);
        // This call leaves out the rotation argument. The next step then expects yaw 0, so the
        // rotation falls back to zero.
        f.UpdateSettings(anchor, Vector3.zero, Vector3.one);
        anchor.position = Vector3.zero;
        Host.Step();
        Assert.Equal(Vector3.zero, f.transform.position);
        Assert.Equal(0f, f.transform.eulerAngles.y, 2);
    }

    [Fact]
    public void TransformFollowerWithOffsetFollowsInTargetSpace()
    {
        Host.Reset();
        var target = EventFields.Go("T").transform;
        target.SetPositionAndRotation(new Vector3(1, 0, 0), Quaternion.Euler(0, 90, 0));
        var f = Scene.Add<TransformFollowerWithOffset>(c => { c.target = target; c.positionOffset = new Vector3(0, 0, 1); c.rotationOffsetEuler = new Vector3(0, 10, 0); });
        Host.Step();
        // Here the offset is taken in the target's space. Yaw 90 turns (0,0,1) into (1,0,0), and
        // adding the target's (1,0,0) gives (2,0,0). The yaw is 90+10 = 100.
        Near(new Vector3(2, 0, 0), f.transform.position);
        Assert.Equal(100f, f.transform.eulerAngles.y, 2);
        // This follower has no target. After a step it must have disabled itself and logged an
        // error.
        var lost = Scene.Add<TransformFollowerWithOffset>();
        Host.Step();
        Assert.False(lost.enabled);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Error);
    }

    [Fact]
    public void MultiTransformPresetApplierRestoresEachTargetsLocalPose()
    {
        Host.Reset();
        var a = EventFields.Go("a").transform; var b = EventFields.Go("b").transform;
        // The local helper fills the preset's fields by name through Host.Set, so the stored local
        // position, Euler rotation and uniform scale are known exactly.
        TransformPresetData P(Transform t, Vector3 pos, float yaw, float s)
        {
            var d = new TransformPresetData(t);
            Host.Set(d, "localPosition", pos); Host.Set(d, "localRotation", new Vector3(0, yaw, 0)); Host.Set(d, "localScale", Vector3.one * s);
            return d;
        }
        var m = Scene.Add<MultiTransformPresetApplier>(c => Scene.Set(c, "presetList", new[] { P(a, new Vector3(1, 0, 0), 90, 2), P(b, new Vector3(0, 3, 0), 0, 1) }));
        // b is moved away first, so the later assertion on b shows that applying the preset
        // overwrites its current local position.
        b.localPosition = new Vector3(9, 9, 9);
        m.ApplyTransforms();
        Assert.Equal(new Vector3(1, 0, 0), a.localPosition);
        Assert.Equal(90f, a.localEulerAngles.y, 2);
        Assert.Equal(Vector3.one * 2, a.localScale);
        Assert.Equal(new Vector3(0, 3, 0), b.localPosition);
        // This applier has no preset list. The test expects it to disable itself and log an error
        // at creation, without any step.
        var bad = Scene.Add<MultiTransformPresetApplier>();
        Assert.False(bad.enabled);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Error);
    }

    [Fact]
    public void InvalidTransformScannerReportsNonFinitePositions()
    {
        Host.Reset();
        Scene.Add<InvalidTransformScanner>();
        // 1e30 is large but finite, so the scan must log nothing for it.
        EventFields.Go("Fine").transform.position = new Vector3(1e30f, 0, 0);
        Host.Step();
        Assert.Empty(Host.LogEntries);
        EventFields.Go("Broken").transform.position = new Vector3(float.NaN, 0, 0);
        Host.Step();
        // Only the NaN position is reported, as exactly one error whose text holds the object's
        // name "Broken".
        Assert.Single(Host.LogEntries, e => e.type == LogType.Error && e.text.Contains("Broken"));
    }

    [Fact]
    public void ObjectScaleControllerSmoothstepsToTargetScale()
    {
        Host.Reset();
        var s = Scene.Add<ObjectScaleController>();
        s.ApplyScale(new ObjectScaleController.ScaleParams { TargetScale = new Vector3(3, 3, 3), Duration = 1f });
        Host.Run(0.5f);
        // The scale runs from 1 to 3 over 1 s. Smoothstep at t = 0.5 is 0.5, so the scale is 1 +
        // 2*0.5 = 2. The tolerance of 0.05 allows for frame timing.
        Near(new Vector3(2, 2, 2), s.transform.localScale, 0.05f);
        // The total time is now 1.1 s, past the 1 s duration, so the scale must land on exactly 3.
        Host.Run(0.6f);
        Assert.Equal(new Vector3(3, 3, 3), s.transform.localScale);
        // With play-on-enable set, this instance starts its default parameters without any call.
        // It reaches 2 within the 0.6 s run because its duration is 0.5.
        var auto = Scene.Add<ObjectScaleController>(c => { Scene.Set(c, "_playOnEnable", true); Scene.Set(c, "_defaultParams", new ObjectScaleController.ScaleParams { TargetScale = Vector3.one * 2, Duration = 0.5f }); });
        // The default parameters here leave Duration unset. The test expects this instance to end
        // up disabled.
        var bad = Scene.Add<ObjectScaleController>(c => Scene.Set(c, "_defaultParams", new ObjectScaleController.ScaleParams { TargetScale = Vector3.one }));
        Host.Run(0.6f);
        Assert.Equal(Vector3.one * 2, auto.transform.localScale);
        Assert.False(bad.enabled);
    }

    [Fact]
    public void VRSpectatorCameraFollowSettlesBehindHeadYawOnly()
    {
        Host.Reset();
        var head = EventFields.Go("Head").transform;
        head.SetPositionAndRotation(new Vector3(0, 1.6f, 0), Quaternion.Euler(30, 90, 0));
        var cam = Scene.Add<VRSpectatorCameraFollow>(c => c.headTarget = head);
        Host.Step();
        // After one step the camera is still below 1 m. It has not jumped to the head at 1.6 m,
        // which shows it moves there over time.
        Assert.True(cam.transform.position.y < 1f);
        Host.Run(2f);
        // After 2 s it sits 0.25 behind the head along its yaw-only forward (+X at yaw 90) and 0.1
        // above it, giving (-0.25, 1.7, 0). The head's 30 degree pitch has no effect on the
        // position.
        Near(new Vector3(-0.25f, 1.7f, 0), cam.transform.position, 0.01f);
        Assert.Equal(90f, cam.transform.eulerAngles.y, 1);
        Assert.Equal(0f, cam.transform.eulerAngles.x, 1);
    }

    [Fact]
    public void AvatarBrushPointCheckScoresFollowingAndPenalisesPressing()
    {
        Host.Reset();
        var parent = EventFields.Go("Surface").transform;
        var point = EventFields.Go("P").transform;
        point.SetParent(parent);
        point.position = new Vector3(0, 1, 0);
        var tip = EventFields.Go("Tip").transform;
        tip.position = new Vector3(0, 1.015f, 0);
        // The parent holds the surface point and is passed in the list in its place, so the
        // checker is expected to use the parent's children as points.
        var b = Scene.Add<AvatarBrushPointCheck>(c => { c.surfacePointParentsOrPoints = new[] { parent }; c.brushTip = tip; });
        Host.Run(1f);
        // With the tip held 0.015 above the point for 1 s, the score reaches 6.
        Assert.Equal(6f, b.point, 2);
        tip.position = new Vector3(0, 1.005f, 0);
        Host.Run(0.5f);
        // Moving the tip to 0.005 above the point counts as pressing. Within 0.5 s the score falls
        // to 0.
        Assert.Equal(0f, b.point, 2);
        tip.position = new Vector3(0, 2, 0);
        Host.Run(0.5f);
        // With the tip a metre away the score stays at 0.
        Assert.Equal(0f, b.point, 2);
    }

    [Fact]
    public void LocalTransformListApplierRawWritesLocalValuesAsGiven()
    {
        Host.Reset();
        var parent = EventFields.Go("Parent").transform;
        parent.localScale = Vector3.one * 2;
        int applied = 0;
        var e0 = new LocalTransformListApplier_Raw.NamedLocalTransform { name = "up", localPosition = new Vector3(0, 1, 0), localEulerAngles = new Vector3(0, 90, 0), onApplied = new UnityEvent() };
        var e1 = new LocalTransformListApplier_Raw.NamedLocalTransform { name = "side", localPosition = new Vector3(1, 0, 0), applyRotation = false, onApplied = new UnityEvent() };
        e1.onApplied.AddListener(() => applied++);
        var a = Scene.Add<LocalTransformListApplier_Raw>(c => { c.transform.SetParent(parent); Scene.Set(c, "transforms", new[] { e0, e1 }); Scene.Set(c, "defaultIndex", 0); Scene.Set(c, "enableDebugLog", true); });
        Host.Step();
        // The default index 0 is applied on the first step. The local (0,1,0) is not corrected for
        // the parent's scale of 2, so the world position is (0,2,0).
        Assert.Equal(new Vector3(0, 2, 0), a.transform.position);
        a.ApplyByName("side");
        Assert.Equal(new Vector3(1, 0, 0), a.transform.localPosition);
        // The "side" entry has applyRotation off, so the yaw 90 left by "up" remains.
        Assert.Equal(90f, a.transform.localEulerAngles.y, 2);
        // Only e1 has a listener, so the counter shows that applying by name raised that entry's
        // onApplied once.
        Assert.Equal(1, applied);
        // Index 5 is past the two entries and only logs a warning.
        a.ApplyIndex(5);
        Assert.Contains(Host.LogEntries, l => l.type == LogType.Warning);
    }

    [Fact]
    public void LocalTransformListMoverScaleCompensatedMovesInMetres()
    {
        Host.Reset();
        var parent = EventFields.Go("Parent").transform;
        parent.position = new Vector3(1, 0, 0);
        parent.localScale = Vector3.one * 2;
        int applied = 0;
        var e0 = new LocalTransformListMover_ScaleCompensated.NamedLocalTransform { name = "up", localMeters = new Vector3(0, 1, 0), localEulerAngles = new Vector3(0, 90, 0), onApplied = new UnityEvent() };
        e0.onApplied.AddListener(() => applied++);
        var m = Scene.Add<LocalTransformListMover_ScaleCompensated>(c => { c.transform.SetParent(parent); Scene.Set(c, "transforms", new[] { e0 }); });
        m.MoveToName("up");
        Near(new Vector3(1, 1, 0), m.transform.position);
        // localMeters are divided by the parent's scale: (0,1,0)/2 = (0,0.5,0). Added to the
        // parent at (1,0,0), this puts the object 1 m up at (1,1,0).
        Near(new Vector3(0, 0.5f, 0), m.transform.localPosition);
        Assert.Equal(90f, m.transform.localEulerAngles.y, 2);
        m.transform.SetParent(null);
        m.MoveToIndex(0);
        // Without a parent, the local values are world values, so the same entry gives (0,1,0).
        Near(new Vector3(0, 1, 0), m.transform.position);
        m.enabled = false;
        m.transform.position = Vector3.zero;
        // When disabled, the move does nothing and raises no event, so the position stays zero and
        // applied remains 2.
        m.MoveToIndex(0);
        Assert.Equal(Vector3.zero, m.transform.position);
        Assert.Equal(2, applied);
    }

    [Fact]
    public void MultiLinearMovementManagerMovesAllTargetsWithEarlyAndFinalEvents()
    {
        Host.Reset();
        var log = new List<string>();
        MultiLinearMovementManager.MovementTarget T(Transform t, Vector3 b, float early)
        {
            // Each target logs its early trigger with Time.time so the test can check when it
            // fired.
            var m = new MultiLinearMovementManager.MovementTarget { targetTransform = t, positionB = b, earlyTriggerOffset = early, onCompleted = new UnityEvent(), onEarlyTrigger = new UnityEvent() };
            m.onEarlyTrigger.AddListener(() => log.Add(t.name + " early@" + Time.time.ToString("0.0")));
            m.onCompleted.AddListener(() => log.Add(t.name + " done"));
            return m;
        }
        var a = EventFields.Go("a").transform; var b = EventFields.Go("b").transform;
        var mgr = Scene.Add<MultiLinearMovementManager>(c =>
        {
            Scene.Set(c, "duration", 1f);
            // The empty entry in the middle has no transform. The run must still move and report
            // the other two.
            Scene.Set(c, "movementTargets", new List<MultiLinearMovementManager.MovementTarget> { T(a, new Vector3(2, 0, 0), 0.4f), new MultiLinearMovementManager.MovementTarget(), T(b, new Vector3(0, 4, 0), 0f) });
            EventFields.Ev(c, "onAllMovementCompleted").AddListener(() => log.Add("all"));
        });
        mgr.ToggleAllMovement();
        Host.Run(0.5f);
        // At 0.5 s of a 1 s move, a is about halfway to 2 and b about halfway to 4.
        Assert.InRange(a.position.x, 0.9f, 1.1f);
        Assert.InRange(b.position.y, 1.8f, 2.2f);
        Host.Run(0.6f);
        Assert.Equal(new Vector3(2, 0, 0), a.position);
        // An early event fires at duration minus its offset: 1 - 0.4 = 0.6 for a and 1 - 0 = 1.0
        // for b. The completions follow in list order, then the single "all".
        Assert.Equal(new[] { "a early@0.6", "b early@1.0", "a done", "b done", "all" }, log);
        // A second toggle sends the targets back, so b returns to the origin.
        mgr.ToggleAllMovement();
        Host.Run(1.1f);
        Assert.Equal(Vector3.zero, b.position);
        bool back = true;            // a listener sends them back; a new start replaces that
        int all = 0;
        EventFields.Ev(mgr, "onAllMovementCompleted").AddListener(() => { all++; if (back) { back = false; mgr.AllMoveToA(); } });
        // The first completion raises "all" once, and its listener starts AllMoveToA. Calling
        // AllMoveToB again replaces that move before it finishes. The result is exactly two
        // completions, with a back at B.
        mgr.AllMoveToB();
        Host.Run(1.1f);
        mgr.AllMoveToB();
        Host.Run(1.1f);
        Assert.Equal(2, all);
        Assert.Equal(new Vector3(2, 0, 0), a.position);
    }

    [Fact]
    public void TransformLerpMoverLerpsToTargetAndBackToInitial()
    {
        Host.Reset();
        int done = 0;
        var m = Scene.Add<TransformLerpMover>(c => { c.transform.position = new Vector3(0, 1, 0); c.targetPosition = new Vector3(2, 1, 0); c.targetEulerAngles = new Vector3(0, 90, 0); c.targetScale = Vector3.one * 3; });
        m.onMoveComplete.AddListener(() => done++);
        m.StartLerpMove();
        Host.Run(0.5f);
        // Halfway through the move, x is about 1 on the way from 0 to 2.
        Near(new Vector3(1, 1, 0), m.transform.position, 0.05f);
        Host.Run(0.6f);
        Assert.Equal(new Vector3(2, 1, 0), m.transform.position);
        Assert.Equal(90f, m.transform.eulerAngles.y, 2);
        // The scale stays at one even though targetScale is 3. This move changes only position and
        // rotation.
        Assert.Equal(Vector3.one, m.transform.localScale);
        Assert.Equal(1, done);
        m.StartLerpToInitial();
        Host.Run(1.1f);
        Assert.Equal(new Vector3(0, 1, 0), m.transform.position);
        // onMoveComplete fires once per finished move, so the return to the start pose brings the
        // count to 2.
        Assert.Equal(2, done);
    }

    [Fact]
    public void WorldPositionListMoverAppliesPosesByIndexNameAndEvent()
    {
        Host.Reset();
        var m = Scene.Add<WorldPositionListMover>(c =>
        {
            c.targetPositions = new List<WorldPositionListMover.NamedPosition>
            {
                new WorldPositionListMover.NamedPosition { name = "door", position = new Vector3(1, 0, 0), eulerAngles = new Vector3(0, 45, 0) },
                new WorldPositionListMover.NamedPosition { name = "bed", position = new Vector3(0, 0, 5), eulerAngles = new Vector3(30, 180, 0), rotationYawOnly = true },
            };
            c.defaultMode = WorldPositionListMover.DefaultSelectMode.Index;
            c.logLevel = WorldPositionListMover.LogLevel.Error;
        });
        // With Index mode, the first step applies entry 0: "door" at (1,0,0) with yaw 45.
        Host.Step();
        Assert.Equal(new Vector3(1, 0, 0), m.transform.position);
        Assert.Equal(45f, m.transform.eulerAngles.y, 2);
        m.onMoveToName.Invoke("bed");
        Assert.Equal(new Vector3(0, 0, 5), m.transform.position);
        Assert.Equal(180f, m.transform.eulerAngles.y, 2);
        // "bed" has rotationYawOnly set. Its 30 degree pitch is dropped and only the yaw 180 is
        // applied.
        Assert.Equal(0f, m.transform.eulerAngles.x, 2);
        m.onMoveToIndex.Invoke(9);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
        m.enabled = false;
        // While the component is disabled, the event call is ignored and the object stays at
        // "bed".
        m.onMoveToIndex.Invoke(0);
        Assert.Equal(new Vector3(0, 0, 5), m.transform.position);
        m.AddCurrentPoseToList();
        // The new entry is named after its index, which is 2 because the list already holds two
        // entries.
        Assert.Equal("Pos_2", m.targetPositions[2].name);
    }

    [Fact]
    public void VRSpatialWaypointMoverTravelsAndAnnouncesArrival()
    {
        Host.Reset();
        var log = new List<string>();
        var m = Scene.Add<VRSpatialWaypointMover>(c =>
        {
            Scene.Set(c, "positionB", new Vector3(0, 0, 2)); Scene.Set(c, "positionC", new Vector3(2, 0, 2));
            EventFields.Ev(c, "onPreMovementCompleted").AddListener(() => log.Add("pre@" + Time.time.ToString("0.0")));
            EventFields.Ev(c, "onReachedB").AddListener(() => log.Add("B"));
            EventFields.Ev(c, "onReachedC").AddListener(() => log.Add("C"));
        });
        m.MoveNext();
        Host.Run(0.5f);
        // The first MoveNext heads from the start to B at (0,0,2), about 1 s away, so it is near
        // (0,0,1) at 0.5 s.
        Near(new Vector3(0, 0, 1), m.transform.position, 0.05f);
        Host.Run(0.6f);
        Assert.Equal(new Vector3(0, 0, 2), m.transform.position);
        m.MoveNext();
        Host.Run(0.3f);
        // At 1.4 s the move toward C is cut off by MoveToB. The new move ends at 2.4 s, so its
        // pre-event fires at 2.2, 0.2 s early as with the first move's 0.8.
        m.MoveToB();
        Host.Run(1.1f);
        Assert.Equal(new[] { "pre@0.8", "B", "pre@2.2", "B" }, log);
        log.Clear();
        EventFields.Ev(m, "onReachedA").AddListener(m.MoveNext);
        m.MoveToA();
        Host.Run(1.1f);              // A reached; the listener starts toward B
        m.MoveToC();                 // replaces the move toward B
        Host.Run(1.1f);
        Assert.Equal(new Vector3(2, 0, 2), m.transform.position);
        // The move toward B started by the listener is replaced by MoveToC, so B is never reached
        // and the mover ends at C.
        Assert.DoesNotContain("B", log);
    }
}
