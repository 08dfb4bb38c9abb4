/*
 * Exercises four grab components that tie a grabbable proxy or an NPC hand to a character's bones.
 * Each test resets the shared Host, builds a small transform hierarchy, and adds the component
 * through Scene.Add with a configure callback. It then drives grabs with Hand.HostGrab and
 * HostRelease, advances frames with Host.Step or Host.Run, and checks bone poses, rigidbody
 * settings, joints and event counts. Host state is shared between tests, so each test starts with
 * Host.Reset.
 */
using Autohand;
using RootMotion.Dynamics;
using RootMotion.FinalIK;
using StandIn;
using UnityEngine;
using Xunit;

// Grab proxies that pose a character's bones, NPC hand joints and the handshake IK lock.
public class BoneGrabTests
{
    /// <summary>
    /// Creating with worldPositionStays false keeps the given offset as the bone's local position,
    /// whatever the parent's pose.
    /// </summary>
    static Transform Bone(string name, Transform parent, Vector3 local)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = local;
        return t;
    }

    /// <summary>
    /// Positions go through float transform math, so they are compared within 1 mm instead of
    /// exactly.
    /// </summary>
    static bool Near(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 1e-3f;

    [Fact]
    public void AutoHandBoneGrabDriver_poses_bone_from_proxy_and_resets_on_release()
    {
        Host.Reset();
        var arm = new GameObject("Forearm").transform;
        var bone = Bone("Hand", arm, new Vector3(0, 0, 0.3f));
        int ended = 0;
        // The proxy starts at the bone's world position (0,0,0.3), so proxy and bone are aligned
        // before the grab; the listener counts OnGrabEnded calls for the check after release.
        var drv = Scene.Add<AutoHandBoneGrabDriver>(d => { Scene.Set(d, "targetBone", bone); d.transform.position = new Vector3(0, 0, 0.3f); d.OnGrabEnded.AddListener(() => ended++); });
        var rb = drv.GetComponent<Rigidbody>();
        // Until grabbed, the proxy body is kinematic, and the driver is expected to have added its
        // own SphereCollider.
        Assert.True(rb.isKinematic);
        Assert.NotNull(drv.GetComponent<SphereCollider>());
        var hand = new GameObject("H").AddComponent<Hand>();
        Host.Step();

        hand.HostGrab(drv.GetComponent<Grabbable>());
        // Grabbing hands the body to physics: it becomes dynamic with drag 2.
        Assert.False(rb.isKinematic);
        Assert.Equal(2f, rb.drag);
        drv.transform.SetPositionAndRotation(new Vector3(0, 0.2f, 0.3f), Quaternion.Euler(0, 30, 0));
        Host.Step();
        // The forearm sits at the origin, so the proxy's world pose (0,0.2,0.3) with 30° yaw is
        // what the bone's local pose should copy after one step.
        Assert.True(Near(new Vector3(0, 0.2f, 0.3f), bone.localPosition));
        Assert.Equal(30f, bone.localEulerAngles.y, 1);
        drv.SetMaxDistance(0.1f);
        drv.transform.position = new Vector3(0, 0, 1);
        Host.Step();
        // With a 0.1 limit, a proxy at (0,0,1) is clamped along the same direction to length 0.1
        // from the forearm origin, giving (0,0,0.1).
        Assert.True(Near(new Vector3(0, 0, 0.1f), bone.localPosition));

        // Releasing fires OnGrabEnded once, makes the body kinematic again and puts the bone back
        // at its rest offset (0,0,0.3).
        drv.ForceReleaseNoThrow();
        Assert.Equal(1, ended);
        Assert.True(rb.isKinematic);
        Assert.True(Near(new Vector3(0, 0, 0.3f), bone.localPosition));
        // After release the proxy follows the bone: moving the forearm to (0,1,0) should carry the
        // proxy to the bone's world position (0,1,0.3).
        arm.position = Vector3.up;
        Host.Step();
        Assert.True(Near(new Vector3(0, 1, 0.3f), drv.transform.position));
    }

    [Fact]
    public void AutoHandOmnidirectionalBoneGrabber_snaps_into_joint_limit_and_mirrors_axes()
    {
        Host.Reset();
        var arm = new GameObject("Arm").transform;
        var bone = Bone("Finger", arm, Vector3.zero);
        var g = Scene.Add<AutoHandOmnidirectionalBoneGrabber>(d =>
        {
            Scene.Set(d, "targetBone", bone); Scene.Set(d, "invertPosX", true);
            // The joint allows 0.1 of travel on x, and invertPosX mirrors the grabber's x offset
            // onto the bone.
            var cj = d.gameObject.AddComponent<ConfigurableJoint>();
            cj.xMotion = ConfigurableJointMotion.Limited;
            cj.linearLimit = new SoftJointLimit { limit = 0.1f };
        });
        // This second grabber has no targetBone and exists only to produce the log line checked
        // next.
        Scene.Add<AutoHandOmnidirectionalBoneGrabber>(name: "NoBone");
        Assert.Contains("[AutoHandOmnidirectionalBoneGrabber] targetBone が未設定です。", Host.Log);
        var rb = g.GetComponent<Rigidbody>();
        var hand = new GameObject("H").AddComponent<Hand>();
        arm.position = new Vector3(0, 0, 1);
        // After one 0.02 s step, the joint's connectedAnchor follows the arm's world position
        // (0,0,1).
        Host.Step(0.02f);
        Assert.Equal(new Vector3(0, 0, 1), g.GetComponent<ConfigurableJoint>().connectedAnchor);

        g.transform.position = new Vector3(0, 0, 0.5f);
        hand.HostGrab(g.GetComponent<Grabbable>());
        // Grabbed at z=0.5, 0.5 from the anchor at z=1, the grabber is snapped to z 0.901, just
        // inside the 0.1 limit.
        Assert.Equal(0.901f, g.transform.position.z, 3);
        Host.Step(0.02f);
        // Drag is 6 on the first step after the grab and drops to 2 on the next.
        Assert.Equal(6f, rb.drag);
        Host.Step(0.02f);
        Assert.Equal(2f, rb.drag);

        g.transform.position = new Vector3(0.05f, 0, 1);
        Host.Step();
        // The grabber is at (0.05,0,1), an offset of (0.05,0,0) from the anchor; invertPosX turns
        // it into a bone offset of (-0.05,0,0).
        Assert.True(Near(new Vector3(-0.05f, 0, 0), bone.localPosition));
        // Release zeroes the bone offset and the drag.
        hand.HostRelease();
        Assert.Equal(Vector3.zero, bone.localPosition);
        Assert.Equal(0f, rb.drag);
    }

    [Fact]
    public void PuppetMasterHandGrabLink_joins_npc_hand_to_player_hand_while_grabbed()
    {
        Host.Reset();
        // The player hand is parented under a Rigidbody, which the link should use as the
        // player-side body; the bare hand has none, which is the case that logs the message
        // checked below.
        var rig = new GameObject("Rig").AddComponent<Rigidbody>();
        var hand = new GameObject("HandRight").AddComponent<Hand>();
        hand.transform.SetParent(rig.transform, false);
        Hand bare = new GameObject("Bare").AddComponent<Hand>();
        Hand got = null; int released = 0;
        var link = Scene.Add<PuppetMasterHandGrabLink>(l =>
        {
            l.gameObject.AddComponent<Rigidbody>();
            l.grabbable = l.gameObject.AddComponent<Grabbable>();
            l.massBoostWhileGrab = 4f; l.enableDebugLog = true;
            // Grab and release are forwarded to the link by these listeners, so HostGrab and
            // HostRelease drive it.
            l.grabbable.onGrab.AddListener((h, x) => l.GrabWithHand(h));
            l.grabbable.onRelease.AddListener((h, x) => l.ReleaseFromHand());
            l.onGrabbedWithHand.AddListener(h => got = h);
            l.onReleased.AddListener(() => released++);
        });
        // The NPC hand body resolves to the link's own Rigidbody.
        var npc = link.npcHandRigidbody;
        Assert.Same(link.GetComponent<Rigidbody>(), npc);

        link.GrabWithHand(bare);
        Assert.Contains("[PuppetMasterHandGrabLink] VR手側Rigidbodyが見つかりません", Host.Log);
        hand.HostGrab(link.grabbable);
        var j = npc.GetComponent<ConfigurableJoint>();
        Assert.Same(rig, j.connectedBody);
        // The joint connects to the rig's body with a 2500 position spring and a free z axis; mass
        // is the default 1 plus massBoostWhileGrab 4, giving 5.
        Assert.Equal(2500f, j.xDrive.positionSpring);
        Assert.Equal(ConfigurableJointMotion.Free, j.zMotion);
        Assert.Equal(5f, npc.mass);
        Assert.Same(hand, got);

        hand.HostRelease();
        // Destroy only takes effect at the end of the frame, so a step is needed before the joint
        // is gone; mass returns to 1 and onReleased fires once.
        Host.Step();
        Assert.Null(npc.GetComponent<ConfigurableJoint>());
        Assert.Equal(1f, npc.mass);
        Assert.Equal(1, released);
    }

    [Fact]
    public void HandshakeLockController_blends_effector_to_clamped_hand_and_releases()
    {
        Host.Reset();
        var avatar = new GameObject("Avatar");
        // The avatar stays inactive while the IK chain, muscles and puppetMaster reference are
        // set, so its components only start up after setup is complete.
        avatar.SetActive(false);
        var ik = avatar.AddComponent<FullBodyBipedIK>();
        // The right-arm chain is shoulder (0,1.5,0), forearm +0.3 and hand +0.3, so it reaches 0.6
        // from the shoulder.
        var shoulder = Bone("RightUpperArm", avatar.transform, new Vector3(0, 1.5f, 0));
        var fore = Bone("RightForeArm", shoulder, new Vector3(0.3f, 0, 0));
        var handBone = Bone("RightHand", fore, new Vector3(0.3f, 0, 0));
        var nodes = ik.solver.rightArmChain.nodes;
        nodes[0].transform = shoulder; nodes[1].transform = fore; nodes[2].transform = handBone;
        var pm = avatar.AddComponent<PuppetMaster>();
        Muscle M(Transform t, Muscle.Group g) => new Muscle { target = t, props = new Muscle.Props { group = g, pinWeight = 0.9f } };
        // All three muscles start at pin weight 0.9; the LeftHand muscle is a Hand-group muscle
        // off the right arm.
        pm.muscles = new[] { M(shoulder, Muscle.Group.Arm), M(Bone("LeftHand", avatar.transform, Vector3.zero), Muscle.Group.Hand), M(handBone, Muscle.Group.Hand) };
        var lk = avatar.AddComponent<HandshakeLockController>();
        lk.puppetMaster = pm;
        int released = 0;
        lk.OnLockReleased.AddListener(() => released++);
        avatar.SetActive(true);
        var eff = ik.solver.rightHandEffector;

        var player = new GameObject("HandRight").AddComponent<Hand>();
        player.transform.position = new Vector3(2, 1.5f, 0);
        var shake = new GameObject("Shake").AddComponent<Grabbable>();
        shake.onGrab.AddListener(lk.EngageLock);
        player.HostGrab(shake);
        Assert.True(lk.IsLocked);
        // Engaging the lock lowers pinning to 0.1 for the right arm and right hand, while LeftHand
        // keeps 0.9.
        Assert.Equal(new[] { 0.1f, 0.9f, 0.1f }, System.Array.ConvertAll(pm.muscles, m => m.props.pinWeight));
        Host.Run(0.5f);
        Assert.Equal(1f, eff.positionWeight);
        Assert.Equal(0.8f, eff.rotationWeight);
        // The player's hand at (2,1.5,0) is 2 from the shoulder, beyond reach; the effector is
        // clamped to 0.57, which is 95% of the 0.6 chain length, with position weight 1 and
        // rotation weight 0.8 after blending for 0.5 s.
        Assert.True(Near(new Vector3(0.57f, 1.5f, 0), eff.position));

        // Release restores pinning at once, while the effector weight fades to 0 within 0.3 s and
        // OnLockReleased fires once.
        lk.ReleaseLock();
        Assert.Equal(0.9f, pm.muscles[0].props.pinWeight);
        Host.Run(0.3f);
        Assert.Equal(0f, eff.positionWeight);
        Assert.Equal(1, released);
    }
}
