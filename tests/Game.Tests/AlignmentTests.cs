/*
 * Tests a sliding actuator's joint setup, a sphere grab tuner, four sword alignment helpers and a
 * LookAtIK activation gate. Each test calls Host.Reset, builds objects with Scene.Add or Scene.On,
 * and writes private fields by name with Scene.Set. It then advances simulated time with Host.Step
 * or Host.Run and checks positions, rotations, enabled flags and log entries. Sword tests compare
 * the point returned by Tip with an anchor made by Anchor, so they check where the blade's end
 * lands, not its pivot.
 */
using System.Collections.Generic;
using RootMotion.FinalIK;
using StandIn;
using UnityEngine;
using Xunit;

public class AlignmentTests
{
    /// <summary>
    /// An empty component; the tuner test expects its enabled flag to be off after the first step.
    /// </summary>
    class GrabbablePose : MonoBehaviour { }

    /// <summary>
    /// Offsets the position by z along the component's rotated forward axis, ignoring scale. At the
    /// origin with yaw 90 the default gives (0.3, 0, 0). A sword scaled by 2 therefore needs z =
    /// 0.6.
    /// </summary>
    static Vector3 Tip(Component c, float z = 0.3f) => c.transform.position + c.transform.rotation * new Vector3(0f, 0f, z);

    /// <summary>
    /// A bare transform at pos, turned only about the world Y axis, used as the target a sword's
    /// tip must reach and whose rotation it must match.
    /// </summary>
    static Transform Anchor(Vector3 pos, float yaw)
    {
        var t = new GameObject("Anchor").transform;
        t.SetPositionAndRotation(pos, Quaternion.Euler(0f, yaw, 0f));
        return t;
    }

    [Fact]
    public void ConstrainedLinearActuator_sets_up_a_one_axis_slider_and_reports_each_end_once()
    {
        Host.Reset();
        var log = new List<string>();
        var rail = new GameObject("Rail").transform;
        rail.position = new Vector3(5f, 0f, 0f);
        // Parenting with worldPositionStays false keeps the actuator's local pose at zero under
        // the rail at x = 5, so the localPosition writes below move it along the joint axis.
        var a = Scene.Add<ConstrainedLinearActuator>(x =>
        {
            x.transform.SetParent(rail, false);
            x.OnReachedLimitA.AddListener(() => log.Add("A"));
            x.OnReachedLimitB.AddListener(() => log.Add("B"));
        });
        var j = a.GetComponent<ConfigurableJoint>();
        Assert.Equal(ConfigurableJointMotion.Limited, j.xMotion);
        Assert.Equal(ConfigurableJointMotion.Locked, j.yMotion);
        Assert.Equal(ConfigurableJointMotion.Locked, j.angularZMotion);
        Assert.Equal(0.2f, j.linearLimit.limit);
        Assert.True(float.IsPositiveInfinity(j.breakForce));
        Assert.Equal(CollisionDetectionMode.ContinuousDynamic, a.GetComponent<Rigidbody>().collisionDetectionMode);
        // The log expects B here, so 0.196, 4 mm short of the 0.2 limit, already counts as
        // reaching end B.
        a.transform.localPosition = new Vector3(0.196f, 0f, 0f);
        Host.Run(0.1f);
        // Backing off to 0.19 and returning to 0.2 gives a second B, so an end is reported again
        // once the slider has left it. Going to -0.2 gives a single A.
        a.transform.localPosition = new Vector3(0.19f, 0f, 0f);
        Host.Run(0.05f);
        a.transform.localPosition = new Vector3(0.2f, 0f, 0f);
        Host.Run(0.05f);
        a.transform.localPosition = new Vector3(-0.2f, 0f, 0f);
        Host.Run(0.1f);
        Assert.Equal(new[] { "B", "B", "A" }, log);
    }

    [Fact]
    public void AutoHandSphereGrabTuner_fits_the_sphere_and_turns_off_a_grab_pose()
    {
        Host.Reset();
        var go = new GameObject("Ball");
        var sphere = go.AddComponent<SphereCollider>();
        var pose = go.AddComponent<GrabbablePose>();
        // The radius and centre are set before the first step, and the step is what applies them
        // to the SphereCollider on the same object.
        var t = Scene.On<AutoHandSphereGrabTuner>(go, x =>
        {
            Scene.Set(x, "_targetRadius", 0.2f);
            Scene.Set(x, "_targetCenter", new Vector3(0f, 0.1f, 0f));
        });
        Host.Step();
        Assert.Equal(0.2f, sphere.radius);
        Assert.Equal(new Vector3(0f, 0.1f, 0f), sphere.center);
        Assert.False(pose.enabled);
        // Takes effect immediately, without waiting for another step.
        t.UpdateColliderRadius(0.3f);
        Assert.Equal(0.3f, sphere.radius);
        // A tuner added to an object with no SphereCollider must log a warning that names the
        // missing collider type.
        Scene.Add<AutoHandSphereGrabTuner>();
        Host.Step();
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("SphereCollider"));
    }

    [Fact]
    public void SwordAlignmentAssistant_pulls_and_turns_the_sword_only_when_active_and_near()
    {
        Host.Reset();
        var anchor = Anchor(new Vector3(0.2f, 0f, 0f), 0f);
        var s = Scene.Add<SwordAlignmentAssistant>(x => Scene.Set(x, "_sheathEntryAnchor", anchor));
        // While assist is off, 0.2 s passes without the sword moving from the origin.
        Host.Run(0.2f);
        Assert.Equal(Vector3.zero, s.transform.position);
        s.SetAssistActive(true);
        Host.Run(0.2f);
        // After 0.2 s of assist the sword is expected partway toward the anchor at x = 0.2,
        // between 0.1 and 0.19, and turned to within 30 degrees of +X, which points at the anchor.
        Assert.InRange(s.transform.position.x, 0.1f, 0.19f);
        Assert.InRange(Vector3.Angle(s.transform.forward, Vector3.right), 0f, 30f);
        var at = s.transform.position;
        // With the anchor moved to x = 2, about 1.85 m away, the sword must not move, so the pull
        // only acts within some range.
        anchor.position = new Vector3(2f, 0f, 0f);
        Host.Run(0.2f);
        Assert.Equal(at, s.transform.position);
        // Without a sheath anchor the assistant turns itself off.
        Assert.False(Scene.Add<SwordAlignmentAssistant>(name: "NoAnchor").enabled);
    }

    [Fact]
    public void SwordAlignmentFinal_brings_the_tip_to_the_anchor_and_matches_its_rotation()
    {
        Host.Reset();
        // With yaw 90 the tip offset becomes (0.3, 0, 0), so matching tip and rotation puts the
        // sword body near (-0.3, 0, 1).
        var anchor = Anchor(new Vector3(0f, 0f, 1f), 90f);
        var s = Scene.Add<SwordAlignmentFinal>(x =>
        {
            Scene.Set(x, "_sheathEntryAnchor", anchor);
            Scene.Set(x, "_autoStartGuide", true);
        });
        Assert.Equal(RigidbodyInterpolation.Interpolate, s.GetComponent<Rigidbody>().interpolation);
        Host.Run(1.5f);
        Assert.InRange((Tip(s) - anchor.position).magnitude, 0f, 0.01f);
        Assert.InRange(Quaternion.Angle(anchor.rotation, s.transform.rotation), 0f, 1f);
        // Once the guide is off, moving the anchor must leave the sword where it is.
        s.SetGuideActive(false);
        anchor.position = Vector3.zero;
        var at = s.transform.position;
        Host.Run(0.2f);
        Assert.Equal(at, s.transform.position);
    }

    [Fact]
    public void SwordAlignmentGuide_eases_the_tip_into_the_anchor_once_guiding()
    {
        Host.Reset();
        var s = Scene.Add<SwordAlignmentGuide>();
        // Adding the guide with no anchor must log a warning, and activating it and running 0.1 s
        // without one must not fail.
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
        s.SetGuideActive(true);
        Host.Run(0.1f);
        var anchor = Anchor(new Vector3(1f, 0f, 1f), -90f);
        Scene.Set(s, "_sheathEntryAnchor", anchor);
        Host.Run(0.1f);
        // The tip starts at (0, 0, 0.3), about 1.22 m from this anchor. A distance still between
        // 0.1 and 1.5 after 0.1 s shows the tip is eased in, not snapped.
        Assert.InRange((Tip(s) - anchor.position).magnitude, 0.1f, 1.5f);
        Host.Run(2f);
        // With yaw -90 the tip offset is (-0.3, 0, 0), so a settled sword sits near (1.3, 0, 1).
        Assert.InRange((Tip(s) - anchor.position).magnitude, 0f, 0.01f);
        Assert.InRange(Quaternion.Angle(anchor.rotation, s.transform.rotation), 0f, 1f);
    }

    [Fact]
    public void SwordManualAlignment_guides_the_scaled_tip_to_the_sheath_hole()
    {
        Host.Reset();
        var sheath = Anchor(new Vector3(0.5f, 0f, 1f), 0f);
        var s = Scene.Add<SwordManualAlignment>(x =>
        {
            Scene.Set(x, "_sheathTransform", sheath);
            // Scale 2 doubles the tip distance to 0.6, which the checks below pass to Tip.
            x.transform.localScale = Vector3.one * 2f;
        });
        Host.Run(0.2f);
        Assert.Equal(Vector3.zero, s.transform.position);
        s.SetAlignmentActive(true);
        // The hole lies 0.15 in front of the sheath along its unrotated forward axis (+Z).
        var hole = new Vector3(0.5f, 0f, 1.15f);
        Host.Run(0.5f);
        // After 0.5 s the tip must be within 6 cm of the hole and the yaw between 15 and 25
        // degrees. The hole sits to the right of and ahead of the origin, so the sword has turned
        // toward it.
        Assert.InRange((Tip(s, 0.6f) - hole).magnitude, 0f, 0.06f);
        Assert.InRange(s.transform.eulerAngles.y, 15f, 25f);
        Host.Run(1.5f);
        Assert.InRange((Tip(s, 0.6f) - hole).magnitude, 0f, 0.001f);   // settles on the hole
    }

    [Fact]
    public void SwordManualFollower_follows_the_anchor_kinematically_while_sheathing()
    {
        Host.Reset();
        var anchor = Anchor(new Vector3(0f, 1f, 0f), 45f);
        // The test expects the follower to add a Rigidbody, which it reads back as rb.
        var s = Scene.Add<SwordManualFollower>(x => Scene.Set(x, "_sheathAnchor", anchor));
        var rb = s.GetComponent<Rigidbody>();
        s.SetSheathingState(true);
        // The Rigidbody becomes kinematic inside the call, before any step runs.
        Assert.True(rb.isKinematic);
        Host.Run(1f);
        Assert.InRange((s.transform.position - anchor.position).magnitude, 0f, 0.001f);
        Assert.InRange(Quaternion.Angle(anchor.rotation, s.transform.rotation), 0f, 0.1f);
        s.SetSheathingState(false);
        Assert.False(rb.isKinematic);
        anchor.position = Vector3.zero;
        Host.Run(0.2f);
        Assert.Equal(1f, s.transform.position.y, 3);
        // Without a sheath anchor the follower turns itself off.
        Assert.False(Scene.Add<SwordManualFollower>(name: "Loose").enabled);
    }

    [Fact]
    public void LookAtIKActivationGate_keeps_the_look_off_at_start_then_gates_it_by_distance()
    {
        Host.Reset();
        var log = new List<string>();
        var target = new GameObject("Target").transform;
        target.position = new Vector3(0f, 0f, 3f);
        var ik = Scene.Add<LookAtIK>(x => x.solver.target = target, "Head");
        var gate = Scene.Add<LookAtIKActivationGate>(g =>
        {
            Scene.Set(g, "lookAtIK", ik);
            g.onEnterActive.AddListener(() => log.Add("on"));
            g.onExitActive.AddListener(() => log.Add("off"));
        });
        // Right after setup the gate holds the IK off with weight 0, even though the target at z =
        // 3 is in range.
        Assert.False(ik.enabled);
        Assert.Equal(0f, ik.solver.IKPositionWeight);
        Host.Run(0.1f);
        Assert.True(ik.enabled);
        Assert.Equal(1f, ik.solver.IKPositionWeight);
        // The expected log places z = 3 and z = 5 inside the distance gate and z = 8 and z = 20
        // outside it.
        target.position = new Vector3(0f, 0f, 8f);
        Host.Run(0.15f);
        target.position = new Vector3(0f, 0f, 20f);
        Host.Step();
        // In the default inactive behaviour, IK stays enabled and keeps the last in-range look
        // point instead of following the target out to z = 20.
        Assert.Equal(new Vector3(0f, 0f, 8f), ik.solver.IKPosition); // held
        Assert.True(ik.enabled);
        // Switching the behaviour while the target is out of range disables IK within the call.
        gate.SetInactiveBehaviorDisableIK();
        Assert.False(ik.enabled);
        target.position = new Vector3(0f, 0f, 5f);
        Host.Run(0.15f);
        Assert.True(ik.enabled);
        Assert.Equal(new[] { "on", "off", "off", "on" }, log);
        // A BoxCollider on a fresh object sits at the origin, so only targets near the origin fall
        // inside the area.
        Scene.Set(gate, "allowedArea", new GameObject("Area").AddComponent<BoxCollider>());
        gate.SetGateModeArea();
        Assert.False(ik.enabled);    // the target at z=5 is outside the area
        target.position = Vector3.zero;
        Host.Run(0.15f);
        Assert.True(ik.enabled);
    }

    [Fact]
    public void LookAtIKActivationGate_with_DisableIK_shows_the_look_when_the_target_comes_in_range()
    {
        Host.Reset();
        var target = new GameObject("Target").transform;
        target.position = new Vector3(0f, 0f, 3f);
        var ik = Scene.Add<LookAtIK>(x => x.solver.target = target, "Head");
        Scene.Add<LookAtIKActivationGate>(g =>
        {
            Scene.Set(g, "lookAtIK", ik);
            // The behaviour is chosen before start, so this covers the first in-range activation
            // under DisableIK rather than a later switch.
            Scene.Set(g, "inactiveBehavior", LookAtIKActivationGate.InactiveBehavior.DisableIK);
        });
        Host.Run(0.1f);
        Assert.True(ik.enabled);
        Assert.Equal(1f, ik.solver.IKPositionWeight);
    }
}
