/*
 * Tests components that place objects: anchor and pose teleporters, a hierarchy restorer that
 * copies local poses by name, a repair that reverts broken transforms, and two linear movers that
 * step through points with events. Listen fetches a private UnityEvent field by name through
 * Host.Get and appends a label to a shared log each time it fires, so event order is compared as
 * string lists.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class TeleportAndLinearMoverTests
{
    static void Listen(object c, string field, List<string> log, string name) => Host.Get<UnityEvent>(c, field).AddListener(() => log.Add(name));

    [Fact]
    public void AnchorPointTeleporter_moves_the_target_to_an_anchor_keeping_tilt_with_yaw_only()
    {
        Host.Reset();
        var target = new GameObject("Player");
        // The target starts pitched 10° about x and is given a velocity, so the checks can see the
        // tilt kept and the velocity cleared.
        target.transform.rotation = Quaternion.Euler(10f, 0f, 0f);
        var rb = target.AddComponent<Rigidbody>();
        rb.velocity = Vector3.one;
        var a0 = new GameObject("A0").transform;
        a0.SetPositionAndRotation(new Vector3(1f, 2f, 3f), Quaternion.Euler(0f, 90f, 0f));
        var gone = new GameObject("Gone").transform;
        var tp = Scene.Add<AnchorPointTeleporter>(t =>
        {
            Scene.Set(t, "_targetObject", target.transform);
            Scene.Set(t, "_useYawOnly", true);
            // Only errors are logged, so the error count below covers just the two failing calls.
            Scene.Set(t, "_logLevel", AnchorPointTeleporter.LogLevel.Error);
            Scene.Set(t, "_anchors", new List<Transform> { a0, gone });
        });
        // The second anchor is destroyed after being listed, which leaves a dead entry at index 1.
        UnityEngine.Object.DestroyImmediate(gone.gameObject);
        tp.TeleportToAnchor(0);
        Assert.Equal(new Vector3(1f, 2f, 3f), target.transform.position);
        // Yaw-only takes the anchor's 90° yaw and keeps the 10° pitch: Euler(10, 90, 0).
        Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(10f, 90f, 0f), target.transform.rotation), 2);
        Assert.Equal(Vector3.zero, rb.velocity);
        tp.TeleportToAnchor(1);
        tp.TeleportToAnchor(5);
        // Index 1 (destroyed) and index 5 (past the list) each log one error.
        Assert.Equal(2, Host.LogEntries.FindAll(e => e.type == LogType.Error).Count);
        tp.enabled = false;
        a0.position = Vector3.zero;
        // While disabled, the teleporter does nothing: the target stays at (1,2,3) even though the
        // anchor moved.
        tp.TeleportToAnchor(0);
        Assert.Equal(new Vector3(1f, 2f, 3f), target.transform.position);
    }

    [Fact]
    public void PosePointTeleporter_applies_a_listed_pose_in_local_or_world_space()
    {
        Host.Reset();
        var parent = new GameObject("Parent").transform;
        parent.position = new Vector3(10f, 0f, 0f);
        var go = new GameObject("Prop");
        // Parent sits at x = 10, so local and world positions differ by 10 on x.
        go.transform.SetParent(parent, false);
        var pose = new PosePointTeleporter.PoseData { label = "p", position = new Vector3(1f, 2f, 3f), eulerAngles = new Vector3(0f, 90f, 0f) };
        var tp = Scene.On<PosePointTeleporter>(go, t => Scene.Set(t, "_poseList", new List<PosePointTeleporter.PoseData> { pose }));
        // The default space is local: localPosition (1,2,3) puts the world position at (11,2,3).
        tp.TeleportToPose(0);
        Assert.Equal(new Vector3(1f, 2f, 3f), go.transform.localPosition);
        Assert.Equal(new Vector3(11f, 2f, 3f), go.transform.position);
        Assert.Equal(90f, go.transform.localEulerAngles.y, 2);
        Scene.Set(tp, "_space", PosePointTeleporter.SpaceType.World);
        // In World space, the same pose lands at world (1,2,3).
        tp.TeleportToPose(0);
        Assert.Equal(new Vector3(1f, 2f, 3f), go.transform.position);
        // Index -1 is ignored and leaves the pose unchanged.
        tp.TeleportToPose(-1);
        Assert.Equal(new Vector3(1f, 2f, 3f), go.transform.position);
    }

    [Fact]
    public void AvatarHierarchyRestorer_copies_local_poses_by_name_and_stops_bodies()
    {
        Host.Reset();
        var src = new GameObject("Avatar").transform;
        var sHips = new GameObject("Hips").transform;
        sHips.SetParent(src);
        sHips.localPosition = new Vector3(0f, 1f, 0f);
        var sSpine = new GameObject("Spine").transform;
        sSpine.SetParent(sHips);
        sSpine.localRotation = Quaternion.Euler(0f, 0f, 30f);
        sSpine.localScale = Vector3.one * 2f;
        // The restorer sits on a separate root named Broken, whose copy of the hierarchy differs
        // from the source.
        var r = Scene.Add<AvatarHierarchyRestorer>(x => Scene.Set(x, "_sourceRoot", src.gameObject), "Broken");
        var hips = new GameObject("Hips").transform;
        hips.SetParent(r.transform);
        var rb = hips.gameObject.AddComponent<Rigidbody>();
        rb.velocity = Vector3.one;
        var extra = new GameObject("Extra").transform;
        extra.SetParent(hips);
        var spine = new GameObject("Spine").transform;
        // Spine is nested under Extra, a name the source lacks, yet it is still matched by name.
        spine.SetParent(extra);
        r.RestoreFromSource();
        Assert.Equal(new Vector3(0f, 1f, 0f), hips.localPosition);
        Assert.Equal(Vector3.zero, rb.velocity);
        Assert.Equal(30f, spine.localEulerAngles.z, 2);
        Assert.Equal(Vector3.one * 2f, spine.localScale);
        // Hips and Spine are the two names found in both trees.
        Assert.Contains(Host.Log, l => l.Contains("Restored 2 transforms"));
        Scene.Set(r, "_sourceRoot", null);
        r.RestoreFromSource();
        // With no source root, the restore logs an error.
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Error);
    }

    [Fact]
    public void EmergencyTransformRepair_restores_the_recorded_pose_when_the_position_breaks()
    {
        Host.Reset();
        var go = new GameObject("Prop");
        go.transform.localPosition = new Vector3(1f, 0f, 0f);
        var rb = go.AddComponent<Rigidbody>();
        // The pose at the moment the component is added, localPosition (1,0,0), becomes the
        // recorded one.
        var fix = Scene.On<EmergencyTransformRepair>(go);
        go.transform.localPosition = new Vector3(2f, 0f, 0f);
        Host.Step();
        // A valid move is left alone.
        Assert.Equal(new Vector3(2f, 0f, 0f), go.transform.localPosition);
        go.transform.localPosition = new Vector3(float.NaN, 0f, 0f);
        rb.velocity = Vector3.one;
        Host.Step();
        // A NaN coordinate restores the recorded position and zeroes the body's velocity.
        Assert.Equal(new Vector3(1f, 0f, 0f), go.transform.localPosition);
        Assert.Equal(Vector3.zero, rb.velocity);
        go.transform.localScale = Vector3.one * 3f;
        // Re-recording after scaling to 3 makes the next repair restore that scale as well.
        fix.RecordCurrentTransform();
        go.transform.localPosition = new Vector3(0f, float.PositiveInfinity, 0f);
        go.transform.localScale = Vector3.one;
        Host.Step();
        Assert.Equal(Vector3.one * 3f, go.transform.localScale);
    }

    [Fact]
    public void LinearMovementController_glides_between_points_with_pre_and_arrival_events()
    {
        Host.Reset();
        var log = new List<string>();
        var m = Scene.Add<LinearMovementController>(x =>
        {
            // A half-second glide from the starting position at the origin to B at (1,0,0).
            Scene.Set(x, "duration", 0.5f);
            Scene.Set(x, "positionB", new Vector3(1f, 0f, 0f));
            Listen(x, "onMovementStarted", log, "start");
            Listen(x, "onPreMovementCompleted", log, "pre");
            Listen(x, "onReachedB", log, "B");
            Listen(x, "onReachedC", log, "C");
            Listen(x, "onReachedA", log, "A");
        });
        // The test adds no Rigidbody, yet one is present and kinematic.
        Assert.True(m.GetComponent<Rigidbody>().isKinematic);
        m.SetPositionC(new Vector3(0f, 2f, 0f));
        m.MoveNext();
        Host.Run(0.25f);
        // Halfway through the time, x is near 0.5.
        Assert.InRange(m.transform.position.x, 0.4f, 0.6f);
        Host.Run(0.17f);
        // At 0.42 s the pre event has fired ahead of arrival, but B has not.
        Assert.Equal(new[] { "start", "pre" }, log);
        Host.Run(0.2f);
        Assert.Equal(new Vector3(1f, 0f, 0f), m.transform.position);
        Assert.Equal(new[] { "start", "pre", "B" }, log);
        log.Clear();
        m.MoveNext();
        Host.Run(0.1f);
        m.MoveToA(); // interrupts: C never arrives
        Host.Run(0.6f);
        Assert.Equal(Vector3.zero, m.transform.position);
        // The interrupted move toward C logged only start; the move to A logged start, pre and A.
        Assert.Equal(new[] { "start", "start", "pre", "A" }, log);
        // Chaining MoveNext onto arrival at B starts a move toward C, which MoveToA then replaces,
        // so C is never reached.
        Host.Get<UnityEvent>(m, "onReachedB").AddListener(m.MoveNext);
        m.MoveToB();
        Host.Run(0.6f);              // B reached; the listener starts toward C
        m.MoveToA();                 // replaces the move toward C
        Host.Run(0.6f);
        Assert.Equal(Vector3.zero, m.transform.position);
        Assert.DoesNotContain("C", log);
    }

    [Fact]
    public void LinearTransformController_moves_and_turns_to_each_point_in_turn()
    {
        Host.Reset();
        var log = new List<string>();
        var m = Scene.Add<LinearTransformController>(x =>
        {
            Scene.Set(x, "duration", 0.3f);
            Listen(x, "onPreTransformCompleted", log, "pre");
            Listen(x, "onReachedB", log, "B");
            Listen(x, "onReachedC", log, "C");
        });
        // B turns to 90° yaw and C turns to 180°.
        m.SetPointB(new Vector3(0f, 0f, 2f), new Vector3(0f, 90f, 0f));
        m.SetPointC(new Vector3(1f, 0f, 0f), new Vector3(0f, 180f, 0f));
        m.MoveNext();
        Host.Run(0.4f);
        Assert.Equal(new Vector3(0f, 0f, 2f), m.transform.position);
        // Rotation is off by default, so reaching B leaves the rotation at identity.
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, m.transform.rotation), 2);
        // With rotation on, reaching C also turns the object to 180° yaw.
        m.SetRotationEnable(true);
        m.MoveNext();
        Host.Run(0.4f);
        Assert.Equal(new Vector3(1f, 0f, 0f), m.transform.position);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0f, 180f, 0f), m.transform.rotation), 1);
        Assert.Equal(new[] { "pre", "B", "pre", "C" }, log);
        Host.Get<UnityEvent>(m, "onReachedB").AddListener(m.MoveNext);
        m.MoveToB();
        Host.Run(0.35f);             // B reached; the listener starts toward C
        m.MoveToA();                 // replaces the move toward C
        Host.Run(0.4f);
        Assert.Equal(Vector3.zero, m.transform.position);
        // Only the earlier arrival at C is in the log; the chained move toward C was replaced
        // before it arrived.
        Assert.Single(log.FindAll(e => e == "C"));
    }
}
