/*
 * Covers the piston controller and its input sources, the photo and billboard helpers, and a
 * second class for a camera follower and a contact-gated mode cycler. The Piston helper builds a
 * PistonController whose Animator has a PistonProgress float. It then adds one PistonGrabBridge
 * per handle name, each bound to the controller between two anchors. Progress reaches the Animator
 * only from the source the controller has selected, which is what the gate and switcher tests read
 * back. The later tests place a MainCamera-tagged camera, step host time and compare transforms
 * within small tolerances.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem.Controls;
using Xunit;

public class PistonPhotoBillboardTests
{
    static PistonController Piston(out Animator anim, params string[] handles)
    {
        var ctrl = new RuntimeAnimatorController();
        ctrl.AddParameter("PistonProgress", AnimatorControllerParameterType.Float);
        Animator a = null;
        var pc = Scene.Add<PistonController>(c => { a = c.GetComponent<Animator>(); a.runtimeAnimatorController = ctrl; });
        anim = a;
        var ancA = new GameObject("A").transform;
        var ancB = new GameObject("B").transform;
        ancB.position = new Vector3(0, 0, 2);
        // Every bridge sits at z 0.5 between anchors at z 0 and z 2, a quarter of the way along.
        foreach (var h in handles)
            Scene.Add<PistonGrabBridge>(c =>
            {
                c.transform.position = new Vector3(0, 0, 0.5f);
                Scene.Set(c, "myHandleName", h); Scene.Set(c, "controller", pc);
                Scene.Set(c, "anchorA", ancA); Scene.Set(c, "anchorB", ancB);
            });
        return pc;
    }

    [Fact]
    public void PistonInputGate_forwards_progress_as_Gate_unless_locked()
    {
        Host.Reset();
        var pc = Piston(out var anim, "Gate");
        var gate = pc.gameObject.AddComponent<PistonInputGate>();
        // Before any target is selected, the gate's progress is dropped.
        gate.ReceiveProgress(0.3f);
        Assert.Equal(0f, anim.GetFloat("PistonProgress"));
        pc.SetTargetByName("Gate");
        gate.ReceiveProgress(0.3f);
        Assert.Equal(0.3f, anim.GetFloat("PistonProgress"));
        // Progress received while locked is discarded rather than held, so unlocking keeps 0.3.
        gate.SetLock(true);
        gate.ReceiveProgress(0.9f);
        gate.SetLock(false);
        Assert.Equal(0.3f, anim.GetFloat("PistonProgress"));
        gate.ReceiveProgress(0.7f);
        Assert.Equal(0.7f, anim.GetFloat("PistonProgress"));
    }

    [Fact]
    public void PistonSetSwitcher_selects_a_registered_handle_or_none()
    {
        Host.Reset();
        var pc = Piston(out var anim, "Gate", "Handle_A");
        var gate = pc.gameObject.AddComponent<PistonInputGate>();
        var sw = Scene.Add<PistonSetSwitcher>(c => Scene.Set(c, "controller", pc));
        sw.SwitchByName("Gate");
        // An unknown name doesn't clear the earlier Gate selection, so the gate still drives the
        // Animator.
        sw.SwitchByName("Nope");
        gate.ReceiveProgress(0.6f);
        Assert.Equal(0.6f, anim.GetFloat("PistonProgress"));
        sw.SwitchByName("Handle_A");
        pc.StartSmoothSync();
        gate.ReceiveProgress(0.9f);
        Host.Run(1.5f);
        // With Handle_A selected, smooth sync follows that bridge and not the gate's 0.9, settling
        // near 0.25, which is 0.5 m along the 2 m anchor line.
        Assert.InRange(anim.GetFloat("PistonProgress"), 0.245f, 0.26f);
        // With no selection neither the handle's input nor the gate's moves the value.
        sw.ResetSelection();
        pc.ReceiveProgress("Handle_A", 1f);
        gate.ReceiveProgress(1f);
        Assert.InRange(anim.GetFloat("PistonProgress"), 0.245f, 0.26f);
    }

    [Fact]
    public void PhotoApplier_puts_the_photo_on_the_quad_material()
    {
        Host.Reset();
        var quad = new GameObject("Quad").AddComponent<MeshRenderer>();
        quad.sharedMaterial = new Material((Shader)null);
        var p = Scene.Add<PhotoApplier>(c => c.quadRenderer = quad);
        var photo = new Texture2D(2, 2);
        p.ApplyPhotoToQuad(photo);
        Assert.Same(photo, quad.material.mainTexture);
        // A null photo leaves the previous texture in place.
        p.ApplyPhotoToQuad(null);
        Assert.Same(photo, quad.material.mainTexture);
    }

    [Fact]
    public void TiltedBillboardText_faces_away_from_the_camera_with_a_roll()
    {
        Host.Reset();
        // With no MainCamera-tagged camera, a Step must not throw.
        Scene.Add<TiltedBillboardText>();
        Host.Step();
        Assert.DoesNotContain(Host.LogEntries, e => e.type == LogType.Exception);
        var cam = new GameObject("Cam") { tag = "MainCamera" }.AddComponent<Camera>();
        // With the camera at the origin, text at z 5 faces +z, away from the camera, and rolls 30°
        // about that axis; the camera found is exposed as cam.
        var t = Scene.Add<TiltedBillboardText>(c => { c.transform.position = new Vector3(0, 0, 5); c.tiltAngleZ = 30f; });
        Host.Step();
        Assert.True((t.transform.forward - Vector3.forward).magnitude < 1e-3f);
        Assert.Equal(30f, t.transform.eulerAngles.z, 2);
        Assert.Same(cam, t.cam);
        // Moving the camera to (5, 0, 5) puts the text straight along its −x, so forward turns to
        // Vector3.left.
        cam.transform.position = new Vector3(5, 0, 5);
        Host.Run(0.05f);
        Assert.True((t.transform.forward - Vector3.left).magnitude < 1e-3f);
    }
}

public class FollowAndGateTests
{
    static void Near(Vector3 want, Vector3 got, float tol = 1e-3f) => Assert.True((want - got).magnitude < tol, $"{want} vs {got}");

    [Fact]
    public void VRLagBillboardFollower_snaps_then_lags_behind_the_camera()
    {
        Host.Reset();
        var cam = new GameObject("Cam") { tag = "MainCamera" }.AddComponent<Camera>();
        var f = Scene.Add<VRLagBillboardFollower>(c => c.localOffset = new Vector3(0, 0, 2));
        // The first step snaps straight to the 2 m offset in front of the camera and faces
        // forward.
        Host.Step();
        Near(new Vector3(0, 0, 2), f.transform.position);
        Near(Vector3.forward, f.transform.forward);
        cam.transform.position = new Vector3(1, 0, 0);
        Host.Step();
        // After one step the follower has only started toward x = 1, and after 2 s it has caught
        // up.
        Assert.InRange(f.transform.position.x, 0.01f, 0.2f);
        Host.Run(2f);
        Near(new Vector3(1, 0, 2), f.transform.position);
        // With following off, the position holds while the camera moves.
        f.SetFollowEnabled(false);
        cam.transform.position = new Vector3(5, 0, 0);
        Host.Step();
        Near(new Vector3(1, 0, 2), f.transform.position);
        f.SetFollowEnabled(true);
        // Zero lag with facing off makes a single step reach the new offset point.
        f.SetPositionLag(0f);
        f.SetFaceCamera(false);
        Host.Step();
        Near(new Vector3(5, 0, 2), f.transform.position);
    }

    [Fact]
    public void AH_ColliderContactModeGate_cycles_mode_only_while_in_contact()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a);
        ButtonControl lb = new ButtonControl("/left/a"), rb = new ButtonControl("/right/a");
        // One action bound to both A buttons feeds the contact gate, and two more, one button
        // each, serve as the hand gate's left and right inputs.
        a.HostBind(lb); a.HostBind(rb);
        var left = InputRefs.Ref(out var la, name: "L"); la.HostBind(lb);
        var right = InputRefs.Ref(out var ra, name: "R"); ra.HostBind(rb);
        void Press(ButtonControl b) { b.HostPress(); b.HostRelease(); }
        var log = new List<string>();
        // Each mode logs its name on enter.
        AH_ModeCycler.Mode M(string n) { var m = new AH_ModeCycler.Mode { name = n, onEnter = new UnityEngine.Events.UnityEvent(), onExit = new UnityEngine.Events.UnityEvent() }; m.onEnter.AddListener(() => log.Add(n)); return m; }
        AH_ColliderContactModeGate g = null;
        AH_HandExclusiveInputGate hand = null;
        // Both gates share the cycler's GameObject and are configured before it activates.
        Scene.Add<AH_ModeCycler>(c =>
        {
            c.modes = new[] { M("OFF"), M("ON"), M("HIGH") };
            hand = c.gameObject.AddComponent<AH_HandExclusiveInputGate>();
            Scene.Set(hand, "leftButton", left);
            Scene.Set(hand, "rightButton", right);
            g = c.gameObject.AddComponent<AH_ColliderContactModeGate>();
            Scene.Set(g, "inputAction", r);
        });
        Host.Step();
        hand.SetOwnerLeft();
        Press(lb);
        g.OnContactEnter();
        Press(lb);
        Press(rb);                    // the other hand doesn't hold it
        hand.ClearOwner();
        Press(lb);                    // nothing is held
        hand.SetOwnerLeft();
        Press(lb);
        g.OnContactExit();
        Press(lb);
        g.OnContactEnter();
        g.enabled = false; g.enabled = true;
        Press(lb);
        // The log holds only OFF, ON and HIGH, so presses made before contact, from the right
        // hand, with no owner, after contact exit or after the disable and enable toggle add
        // nothing more.
        Assert.Equal(new[] { "OFF", "ON", "HIGH" }, log);
        // A gate with no cycler or hand gate on its object ignores a press even while in contact.
        var lone = Scene.Add<AH_ColliderContactModeGate>(c => Scene.Set(c, "inputAction", r));
        lone.OnContactEnter();
        a.HostPress(); a.HostRelease();
        Assert.Equal(3, log.Count);
    }
}
