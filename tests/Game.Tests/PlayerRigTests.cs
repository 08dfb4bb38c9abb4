/*
 * Exercises the AutoHand rig helpers on the StandIn host, using a rig made of an AutoHandPlayer
 * with a child HMD lifted 1.6 m and turned by a chosen yaw. Guard tests check what each helper
 * does to bodyFollowsHead, headCamera and the enabled flags, and what it logs. Motion tests read
 * the rig transform back after single steps or timed runs. The warp tests share one rule: the
 * rig's yaw becomes the target yaw minus the HMD's local yaw, so the head ends up facing the
 * target's way.
 */
using System.Collections.Generic;
using Autohand;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;

// The AutoHand player rig: guards, vertical movement, start warps and teleports.
public class PlayerRigTests
{
    /// <summary>
    /// Returns the player and hands out the HMD transform. headYaw lets warp tests check the yaw
    /// compensation.
    /// </summary>
    static AutoHandPlayer Rig(out Transform head, float headYaw = 0f)
    {
        var p = new GameObject("Player").AddComponent<AutoHandPlayer>();
        head = new GameObject("HMD").transform;
        head.SetParent(p.transform, false);
        head.localPosition = new Vector3(0, 1.6f, 0);
        head.localRotation = Quaternion.Euler(0, headYaw, 0);
        return p;
    }

    static Transform Point(Vector3 pos, float yaw)
    {
        var t = new GameObject("Point").transform;
        t.SetPositionAndRotation(pos, Quaternion.Euler(0, yaw, 0));
        return t;
    }

    [Fact]
    public void AutoHandDisableHeadSync_turns_off_body_follow()
    {
        Host.Reset();
        var go = new GameObject("Rig");
        go.SetActive(false);
        var p = go.AddComponent<AutoHandPlayer>();
        // The guard is added while the object is inactive, so it acts on activation with the
        // player already present.
        go.AddComponent<AutoHandDisableHeadSync>();
        go.SetActive(true);
        Assert.False(p.bodyFollowsHead);
        Assert.Contains("[AutoHandGuard] bodyFollowsHead OFF", Host.Log);
        // A further guard added through Scene.Add must not add a second log line.
        Scene.Add<AutoHandDisableHeadSync>();
        Assert.Single(Host.Log);
    }

    [Fact]
    public void AutoHandErrorSuppressor_fills_head_camera_or_disables_player()
    {
        Host.Reset();
        // No camera tagged MainCamera exists yet. The suppressor can't fill headCamera, so it
        // disables the player and itself.
        var s = Scene.Add<AutoHandErrorSuppressor>(name: "RigA");
        var p = s.GetComponent<AutoHandPlayer>();
        Assert.False(p.enabled);
        Assert.False(s.enabled);
        Assert.Contains(Host.Log, l => l.StartsWith("[RigA] Suppressing NullReferenceException: headCamera"));
        s.ManualEnable();
        Assert.True(p.enabled && s.enabled);

        // Once a MainCamera-tagged camera exists, a new suppressor assigns it as headCamera and
        // leaves the player enabled.
        var cam = new GameObject("Cam") { tag = "MainCamera" }.AddComponent<Camera>();
        var p2 = Scene.Add<AutoHandErrorSuppressor>(name: "RigB").GetComponent<AutoHandPlayer>();
        Assert.Same(cam, p2.headCamera);
        Assert.True(p2.enabled);
    }

    [Fact]
    public void AutoHandPlayerVerticalMover_lifts_rig_and_restores_grounding()
    {
        Host.Reset();
        var p = Rig(out _);
        var axis = new InputAction("Vertical");
        var r = ScriptableObject.CreateInstance<InputActionReference>();
        r.Set(axis);
        var mover = Scene.Add<AutoHandPlayerVerticalMover>(m => { m.verticalInput = r; m.moveFactor = 0.05f; });
        Assert.Same(p, mover.player);
        // With moveFactor 0.05 each step moves the rig by input times factor. Two steps at 1 give
        // 0.1, and one step at -0.5 then gives 0.1 - 0.025 = 0.075.
        axis.HostSetValue(1f);
        Host.Step(); Host.Step();
        Assert.Equal(0.1f, p.transform.position.y, 4);
        // Grounding is off while the mover is driving the rig.
        Assert.False(p.useGrounding);
        axis.HostSetValue(-0.5f);
        Host.Step();
        Assert.Equal(0.075f, p.transform.position.y, 4);
        // After DisableMovement, grounding is back on and a further step leaves the height at
        // 0.075.
        mover.DisableMovement();
        Host.Step();
        Assert.True(p.useGrounding);
        Assert.Equal(0.075f, p.transform.position.y, 4);
    }

    [Fact]
    public void AutoHandPlayerStartPositionSetter_warps_after_delay_then_fires_events_in_turn()
    {
        Host.Reset();
        var p = Rig(out var hmd, 30f);
        var fired = new List<float>();
        Scene.Add<AutoHandPlayerStartPositionSetter>(s =>
        {
            // manualYOffset -1 cancels the target's y of 1, so the rig lands at y 0.
            s.autoHandPlayer = p; s.hmdTransform = hmd; s.manualYOffset = -1f;
            s.startPositionTransform = Point(new Vector3(2, 1, 3), 90);
            foreach (var d in new[] { 1f, 2f })
            {
                var e = new AutoHandPlayerStartPositionSetter.DelayedUnityEvent { delaySeconds = d };
                e.onDelayEvent.AddListener(() => fired.Add(Time.time));
                s.delayedEvents.Add(e);
            }
        });
        // The warp waits for a start delay: nothing has moved at 0.2 s, and the warp has happened
        // by 0.4 s.
        Host.Run(0.2f);
        Assert.Equal(Vector3.zero, p.transform.position);
        Host.Run(0.2f);
        Assert.Equal(new Vector3(2, 0, 3), p.transform.position);
        // Target yaw 90 minus HMD yaw 30 gives 60.
        Assert.Equal(60f, p.transform.eulerAngles.y, 1);
        Host.Run(3f);
        Assert.Equal(2, fired.Count);
        // Each delay counts from the previous point. With the warp near 0.3 s, the first event
        // fires at about 0.3 + 1 = 1.3 s and the second at 1.3 + 2 = 3.3 s.
        Assert.Equal(1.3f, fired[0], 1);
        Assert.Equal(3.3f, fired[1], 1);
    }

    [Fact]
    public void AutoHandMultiPointTeleporter_warps_to_start_point_and_by_index()
    {
        Host.Reset();
        var p = Rig(out var hmd, 30f);
        Transform a = Point(new Vector3(1, 0, 1), 90), b = Point(new Vector3(-4, 2, 0), 0);
        b.rotation = Quaternion.Euler(20, 180, 0);
        var t = Scene.Add<AutoHandMultiPointTeleporter>(c =>
        {
            Scene.Set(c, "autoHandPlayer", p); Scene.Set(c, "hmdTransform", hmd);
            Scene.Set(c, "teleportPoints", new[] { a, b }); Scene.Set(c, "manualYOffset", 0.5f);
        });
        Host.Run(0.2f);
        Assert.Equal(Vector3.zero, p.transform.position);
        Host.Run(0.2f);
        // Point a's y of 0 plus manualYOffset 0.5 gives 0.5. Its yaw 90 minus the HMD's 30 gives
        // 60.
        Assert.Equal(new Vector3(1, 0.5f, 1), p.transform.position);
        Assert.Equal(60f, p.transform.eulerAngles.y, 1);

        t.WarpToIndex(1);
        Assert.Equal(new Vector3(-4, 2.5f, 0), p.transform.position);
        // Point b's pitch of 20 is dropped and only its yaw is used: 180 - 30 = 150.
        Assert.Equal(0f, p.transform.eulerAngles.x, 1);
        Assert.Equal(150f, p.transform.eulerAngles.y, 1);
        // Index 5 is past the two points, so the rig stays at b.
        t.WarpToIndex(5);
        Assert.Equal(new Vector3(-4, 2.5f, 0), p.transform.position);

        // A teleporter with no teleportPoints logs the marker text checked below.
        Scene.Add<AutoHandMultiPointTeleporter>(c => Scene.Set(c, "autoHandPlayer", p));
        Assert.Contains(Host.Log, l => l.Contains("teleportPointsが空"));
    }

    [Fact]
    public void AutoHandHeadOverlapGuard_suspends_body_follow_until_head_refs_set()
    {
        Host.Reset();
        var p = Rig(out var hmd);
        var col = hmd.gameObject.AddComponent<SphereCollider>();
        // The guard finds the player and the SphereCollider on the HMD by itself, and it turns
        // body follow off at once.
        var guard = Scene.Add<AutoHandHeadOverlapGuard>();
        Assert.Same(p, guard.player);
        Assert.Same(col, guard.headCollider);
        Assert.False(p.bodyFollowsHead);
        // The missing-reference log names only HeadPhysicsFollower, since the head collider was
        // found.
        Assert.Contains(Host.Log, l => l.Contains("未設定: HeadPhysicsFollower") && !l.Contains("/ HeadCollider"));

        // Without a head physics follower EnableBodyFollow is refused. After
        // SetHeadPhysicsFollower it succeeds.
        guard.EnableBodyFollow();
        Assert.False(p.bodyFollowsHead);
        guard.SetHeadPhysicsFollower(hmd);
        guard.EnableBodyFollow();
        Assert.True(p.bodyFollowsHead);
    }

    [Fact]
    public void TeleportPointTrigger_puts_head_on_target_after_delay()
    {
        Host.Reset();
        var p = Rig(out var hmd);
        p.headCamera = hmd.gameObject.AddComponent<Camera>();
        var log = new List<string>();
        var target = new TeleportTarget { targetName = "Gate", delaySeconds = 0.5f, targetTransform = Point(new Vector3(5, 1.6f, 5), 90) };
        target.OnTeleportRequest.AddListener(() => log.Add("request"));
        var tp = Scene.Add<TeleportPointTrigger_AutoHandPlayer>(c =>
        {
            Scene.Set(c, "autoHandPlayer", p); Scene.Set(c, "enableDebugLog", true);
            // The first entry has no targetTransform, which produces the null-transform error for
            // index 0.
            Scene.Set(c, "teleportTargets", new List<TeleportTarget> { new TeleportTarget(), target });
            c.OnTeleportStart.AddListener(i => log.Add("start" + i));
            c.OnTeleportComplete.AddListener(i => log.Add("done" + i));
        });
        // Neither failing call starts a teleport: no "start0" appears, and the rig stays put.
        tp.TeleportToName("Nowhere");
        tp.TeleportToIndex(0);
        Assert.Contains("[TeleportPointTrigger] Target name not found: Nowhere", Host.Log);
        Assert.Contains("[TeleportPointTrigger] Target Transform is null at index: 0", Host.Log);

        tp.TeleportToName("Gate");
        // This second request arrives while the first is still waiting. The log shows only one
        // start, so it does not begin another teleport.
        tp.TeleportToIndex(1);
        Assert.Equal(new[] { "start1", "request" }, log);
        Host.Run(0.3f);
        Assert.Equal(Vector3.zero, p.transform.position);
        // Delay 0.5 s: the teleport is not done at 0.3 s but is done by 0.6 s. The rig is placed
        // so the HMD, not the rig origin, sits on the target, with yaw 90.
        Host.Run(0.3f);
        Assert.Equal(new[] { "start1", "request", "done1" }, log);
        Assert.True(Vector3.Distance(new Vector3(5, 1.6f, 5), hmd.position) < 1e-4f);
        Assert.Equal(90f, p.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void TeleportPointTrigger_teleports_again_after_deactivation_during_delay()
    {
        Host.Reset();
        var p = Rig(out var hmd);
        p.headCamera = hmd.gameObject.AddComponent<Camera>();
        var target = new TeleportTarget { delaySeconds = 0.5f, targetTransform = Point(new Vector3(5, 1.6f, 5), 0) };
        int done = 0;
        var tp = Scene.Add<TeleportPointTrigger_AutoHandPlayer>(c =>
        {
            Scene.Set(c, "autoHandPlayer", p);
            Scene.Set(c, "teleportTargets", new List<TeleportTarget> { target });
            c.OnTeleportComplete.AddListener(_ => done++);
        });
        tp.TeleportToIndex(0);
        // Across the deactivate-reactivate cycle exactly one completion is expected, and the later
        // request must not be blocked by the earlier one.
        tp.gameObject.SetActive(false);
        tp.gameObject.SetActive(true);
        tp.TeleportToIndex(0);
        Host.Run(0.6f);
        Assert.Equal(1, done);
    }
}
