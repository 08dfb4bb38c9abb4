/*
 * Checks physics helpers that switch, restore, release, follow or clamp rigidbodies, joints and
 * colliders. Components are built through Scene.Add or Scene.On so private fields are set before
 * activation. Several tests then add a copy with a required reference left empty and expect it to
 * disable itself, log an error naming its GameObject, or both. ErrorAbout finds such an error in
 * the captured log by that name.
 */
using StandIn;
using UnityEngine;
using Xunit;

public class RigidbodyAndJointTests
{
    /// <summary>
    /// Only Error entries count, so a warning that mentions the same name does not satisfy it.
    /// </summary>
    static bool ErrorAbout(string name) => Host.LogEntries.Exists(e => e.type == LogType.Error && e.text.Contains(name));

    [Fact]
    public void RigidbodyKinematicToggler_switches_the_body_and_warns_without_one()
    {
        Host.Reset();
        var rb = new GameObject("Body").AddComponent<Rigidbody>();
        var t = Scene.Add<RigidbodyKinematicToggler>(x => x.targetRigidbody = rb);
        t.EnableKinematic();
        Assert.True(rb.isKinematic);
        t.DisableKinematic();
        Assert.False(rb.isKinematic);
        // With the reference cleared, EnableKinematic is expected to log a warning naming
        // targetRigidbody rather than throw.
        t.targetRigidbody = null;
        t.EnableKinematic();
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("targetRigidbody"));
    }

    [Fact]
    public void ExternalRigidbodyTransformReset_restores_the_start_pose_and_stops_the_body()
    {
        Host.Reset();
        var go = new GameObject("Prop");
        go.transform.position = new Vector3(1f, 2f, 3f);
        var rb = go.AddComponent<Rigidbody>();
        // The start pose is captured on activation, at (1,2,3) with identity rotation, so the
        // later moves and velocities can be undone.
        var r = Scene.On<ExternalRigidbodyTransformReset>(go);
        go.transform.position = new Vector3(5f, 0f, 0f);
        go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        rb.velocity = Vector3.one;
        rb.angularVelocity = Vector3.one;
        r.ResetToInitialTransform();
        Assert.Equal(new Vector3(1f, 2f, 3f), go.transform.position);
        // Rotation is checked by the angle between the two quaternions, to three decimals, not by
        // exact component equality.
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, go.transform.rotation), 3);
        Assert.Equal(Vector3.zero, rb.velocity);
        Assert.Equal(Vector3.zero, rb.angularVelocity);
    }

    [Fact]
    public void JointDistanceGuard_requests_release_each_physics_step_beyond_the_threshold()
    {
        Host.Reset();
        var anchor = new GameObject("Anchor").transform;
        var item = new GameObject("Item").AddComponent<Rigidbody>();
        int n = 0;
        var g = Scene.Add<JointDistanceGuard>(x =>
        {
            Scene.Set(x, "anchorTransform", anchor);
            Scene.Set(x, "connectedObject", item);
            x.OnForceReleaseRequested.AddListener(() => n++);
        });
        // At 0.15 m from the anchor at the origin nothing fires, and at 0.25 m it does, so the
        // release distance lies between them.
        item.position = new Vector3(0.15f, 0f, 0f);
        Host.Run(0.1f);
        Assert.Equal(0, n);
        item.position = new Vector3(0.25f, 0f, 0f);
        Host.Run(0.1f);
        // At Unity's default 0.02 s fixed step, 0.1 s is about five physics steps; the 4 to 6
        // range allows one step either way at the run's edges.
        Assert.InRange(n, 4, 6);
        // With neither anchor nor connected body set, the guard named Loose must turn itself off
        // and log an error naming itself.
        Assert.False(Scene.Add<JointDistanceGuard>(name: "Loose").enabled);
        Assert.True(ErrorAbout("Loose"));
    }

    [Fact]
    public void JointLimitStabilizer_sets_projection_limit_spring_and_unbreakable_joint()
    {
        Host.Reset();
        var go = new GameObject("J");
        // The joint starts inactive with finite break limits so the stabilizer's activation can be
        // seen replacing them with infinity.
        go.SetActive(false);
        var j = go.AddComponent<ConfigurableJoint>();
        j.breakForce = 100f;
        j.breakTorque = 50f;
        // Only the damper is overridden here; the 5000 spring and the 0.001 projection distance
        // and angle asserted below come from the stabilizer itself.
        Scene.On<JointLimitStabilizer>(go, s => Scene.Set(s, "_limitDamper", 20f));
        Assert.Equal(JointProjectionMode.PositionAndRotation, j.projectionMode);
        Assert.Equal(0.001f, j.projectionDistance);
        Assert.Equal(0.001f, j.projectionAngle);
        Assert.Equal(5000f, j.linearLimitSpring.spring);
        Assert.Equal(20f, j.linearLimitSpring.damper);
        Assert.True(float.IsPositiveInfinity(j.breakForce) && float.IsPositiveInfinity(j.breakTorque));
    }

    [Fact]
    public void HandJointBehavior_follows_the_controller_and_joins_its_joint_while_touching()
    {
        Host.Reset();
        var ctrl = new GameObject("Ctrl");
        var joint = ctrl.AddComponent<FixedJoint>();
        var wall = Boxes.Box("Wall", body: false);
        var hand = Boxes.Box("Hand", 5f);
        var rb = hand.GetComponent<Rigidbody>();
        rb.isKinematic = false;
        Scene.On<HandJointBehavior>(hand, h => Scene.Set(h, "_controller", ctrl.transform));
        // With the controller at the origin the hand stays at the origin and becomes the
        // controller joint's connected body.
        Host.Run(0.1f);
        Assert.Equal(Vector3.zero, hand.transform.position);
        Assert.Same(rb, joint.connectedBody);
        ctrl.transform.position = new Vector3(3f, 0f, 0f);
        ctrl.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Host.Step();
        // After the controller moves to x=3 and turns 90 degrees, the hand keeps its position this
        // frame but takes the controller's rotation.
        Assert.Equal(Vector3.zero, hand.transform.position);
        Assert.Equal(0f, Quaternion.Angle(ctrl.transform.rotation, hand.transform.rotation), 3);
        // After Boxes.Move(wall, 10f) the test expects the joint to be cleared and the hand placed
        // at the controller's x=3.
        Boxes.Move(wall, 10f);
        Assert.Null(joint.connectedBody);
        Assert.Equal(new Vector3(3f, 0f, 0f), hand.transform.position);
    }

    [Fact]
    public void KinematicAnchorFollower_moves_its_kinematic_body_to_the_bone_each_physics_step()
    {
        Host.Reset();
        var bone = new GameObject("Bone").transform;
        var f = Scene.Add<KinematicAnchorFollower>(x => Scene.Set(x, "targetBone", bone));
        var rb = f.GetComponent<Rigidbody>();
        Assert.True(rb.isKinematic);
        bone.position = new Vector3(1f, 2f, 3f);
        bone.rotation = Quaternion.Euler(30f, 0f, 0f);
        // After 0.05 s of physics steps the body's position and rotation must match the bone's.
        Host.Run(0.05f);
        Assert.Equal(bone.position, f.transform.position);
        Assert.Equal(0f, Quaternion.Angle(bone.rotation, f.transform.rotation), 3);
        Assert.False(Scene.Add<KinematicAnchorFollower>(name: "NoBone").enabled);
        Assert.True(ErrorAbout("NoBone"));
    }

    [Fact]
    public void MeshColliderAnimatorFollower_bakes_the_skinned_mesh_into_the_collider_each_frame()
    {
        Host.Reset();
        var smr = new GameObject("Skin").AddComponent<SkinnedMeshRenderer>();
        // The mesh carries only bounds, so the collider's bounds size shows which mesh was baked
        // into it.
        smr.sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one * 2f) };
        var f = Scene.Add<MeshColliderAnimatorFollower>(x => x.skinnedMeshRenderer = smr);
        var col = f.GetComponent<MeshCollider>();
        Host.Step();
        Assert.Equal("ColliderBakedMesh", col.sharedMesh.name);
        Assert.Equal(Vector3.one * 2f, col.bounds.size);
        // Swapping the renderer's mesh and stepping once must rebake, giving the collider the new
        // 4 by 1 by 1 size.
        smr.sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(4f, 1f, 1f)) };
        Host.Step();
        Assert.Equal(new Vector3(4f, 1f, 1f), col.bounds.size);
        // Without a renderer assigned the follower turns itself off.
        Assert.False(Scene.Add<MeshColliderAnimatorFollower>().enabled);
    }

    [Fact]
    public void RestrictYMovement_keeps_the_body_from_falling_below_its_start_height()
    {
        Host.Reset();
        var go = new GameObject("Ball");
        go.transform.position = new Vector3(0f, 1f, 0f);
        var rb = go.AddComponent<Rigidbody>();
        Scene.On<RestrictYMovement>(go);
        // This first step records the start height of 1 before the body is pushed below it.
        Host.Step();
        rb.velocity = new Vector3(1f, -2f, 0f);
        rb.position = new Vector3(2f, 0.5f, 0f);
        Host.Run(0.05f);
        // From y=0.5 moving down at 2, the body is lifted back to y=1 and only the vertical
        // velocity is zeroed: (1,-2,0) becomes (1,0,0).
        Assert.Equal(new Vector3(1f, 0f, 0f), rb.velocity);
        Assert.Equal(new Vector3(2f, 1f, 0f), rb.position);
        // Above the start height with upward motion nothing is clamped, so velocity 3 and y=4 are
        // kept.
        rb.velocity = new Vector3(0f, 3f, 0f);
        rb.position = new Vector3(0f, 4f, 0f);
        Host.Run(0.05f);
        Assert.Equal(new Vector3(0f, 3f, 0f), rb.velocity);
        Assert.Equal(4f, rb.position.y);
        // With no Rigidbody on the object, one step must log an error naming NoBody.
        Scene.On<RestrictYMovement>(new GameObject("NoBody"));
        Host.Step();
        Assert.True(ErrorAbout("NoBody"));
    }

    [Fact]
    public void SimplePositionFollower_copies_the_target_pose_until_following_is_off()
    {
        Host.Reset();
        var target = new GameObject("Target").transform;
        var go = new GameObject("Follower");
        var rb = go.AddComponent<Rigidbody>();
        var f = Scene.On<SimplePositionFollower>(go, x => Scene.Set(x, "_target", target));
        Assert.True(rb.isKinematic);
        target.position = new Vector3(1f, 2f, 3f);
        target.rotation = Quaternion.Euler(0f, 45f, 0f);
        Host.Step();
        Assert.Equal(target.position, go.transform.position);
        Assert.Equal(0f, Quaternion.Angle(target.rotation, go.transform.rotation), 3);
        // With following off, the follower keeps its last pose although the target returns to the
        // origin.
        f.SetFollow(false);
        target.position = Vector3.zero;
        Host.Step();
        Assert.Equal(new Vector3(1f, 2f, 3f), go.transform.position);
    }
}
