/*
 * Covers hand-driven areas and inputs: trigger areas that filter by hand type, multi-stage areas
 * and their manager, an owner-only input gate, a wrist menu controller, a pointer layer guard and
 * the hand animator reset. Hands are kinematic box colliders carrying a HandIdentity and a tag.
 * Host.Run gives physics time to report trigger entry and exit, and it also spaces presses beyond
 * the areas' repeat guards.
 */
using System.Collections.Generic;
using Autohand;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;

// Hand areas, hand buttons, wrist menu, pointer guard and the hand animator reset.
public class HandAreaTests
{
    /// <summary>
    /// The object stays inactive until its identity, 0.1 box and kinematic body are in place and it
    /// sits at pos. Only then does it enter physics.
    /// </summary>
    static GameObject HandCol(HandIdentity.HandType type, string tag, Vector3 pos)
    {
        var go = new GameObject(type + "Hand") { tag = tag };
        go.SetActive(false);
        go.AddComponent<HandIdentity>().handType = type;
        go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
        go.AddComponent<Rigidbody>().isKinematic = true;
        go.transform.position = pos;
        go.SetActive(true);
        return go;
    }

    static T Area<T>(System.Action<T> setup, Vector3 pos = default) where T : Component
    {
        // Each area gets a trigger BoxCollider, 1 unit on a side by default, at pos before the
        // test's setup runs.
        var c = Scene.Add<T>(t => { var b = t.gameObject.AddComponent<BoxCollider>(); b.isTrigger = true; t.transform.position = pos; setup(t); });
        return c;
    }

    static (InputAction, InputActionReference) Button(string name)
    {
        var a = new InputAction(name, InputActionType.Button);
        var r = ScriptableObject.CreateInstance<InputActionReference>();
        r.Set(a);
        return (a, r);
    }

    static bool Trig(Animator a, string n)
    {
        // This reads the Animator's private parameter table by name hash. It returns true only
        // when an entry exists and its field b is set, which is how a fired trigger is detected.
        var p = Host.Get<System.Collections.IDictionary>(a, "_params")[Animator.StringToHash(n)];
        return p != null && (bool)p.GetType().GetField("b").GetValue(p);
    }

    /// <summary>
    /// One full press and release, which is what the toggle components respond to.
    /// </summary>
    static void Press(InputAction a) { a.HostPress(); a.HostRelease(); }

    [Fact]
    public void HandAreaSimpleToggle_tracks_matching_hands_and_toggles_targets()
    {
        Host.Reset();
        var shown = new GameObject("Shown").AddComponent<MeshRenderer>();
        var obj = new GameObject("Obj");
        int offs = 0;
        var t = Area<HandAreaSimpleToggle>(c =>
        {
            c.targetHands = HandAreaSimpleToggle.HandFilter.Right;
            c.targetObjects = new[] { shown.gameObject, null };
            c.onDisableToggle.AddListener(() => offs++);
        });
        var right = HandCol(HandIdentity.HandType.Right, "Hand_Trigger", Vector3.zero);
        HandCol(HandIdentity.HandType.Left, "Hand_Trigger", Vector3.zero);
        // Both hands sit inside the area, but with HandFilter.Right only the right one counts.
        Host.Run(0.05f);
        Assert.True(t.IsHandInside(HandIdentity.HandType.Right));
        Assert.False(t.IsHandInside(HandIdentity.HandType.Left));
        right.transform.position = Vector3.one * 5;
        Host.Run(0.05f);
        Assert.False(t.IsAnyHandInside());

        // Toggle turns the MeshRenderer off. After DisableToggle, another Toggle changes nothing
        // and is expected to fire onDisableToggle exactly once.
        t.Toggle();
        Assert.False(shown.enabled);
        t.DisableToggle();
        t.Toggle();
        Assert.False(shown.enabled);
        Assert.Equal(1, offs);
        t.EnableToggle();
        t.useRendererToggle = false;
        t.targetObjects = new[] { obj };
        // With useRendererToggle off, targets are switched by GameObject active state instead of
        // by renderer.
        t.SetObjectsActive(false);
        Assert.False(obj.activeSelf);
    }

    [Fact]
    public void HandAreaTrigger_cycles_toggle_and_animation_stages()
    {
        Host.Reset();
        var ctrl = new RuntimeAnimatorController();
        ctrl.AddParameter("TriggerA", AnimatorControllerParameterType.Trigger);
        ctrl.AddParameter("TriggerB", AnimatorControllerParameterType.Trigger);
        var anim = new GameObject("Anim").AddComponent<Animator>();
        anim.runtimeAnimatorController = ctrl;
        var obj = new GameObject("Obj");
        int stage0 = 0;
        var area = Area<HandAreaTrigger>(c =>
        {
            c.targetObjects = new[] { obj }; c.useRendererToggle = false; c.targetAnimator = anim;
            c.onStage0Events.AddListener(() => stage0++);
        });
        HandCol(HandIdentity.HandType.Left, "Hand", Vector3.zero);
        Host.Run(0.05f);
        // No right hand is inside, so a right-hand action leaves the stage at 0.
        area.PerformStageAction(HandIdentity.HandType.Right);
        Assert.Equal(0, area.GetCurrentStage());

        area.PerformStageAction(HandIdentity.HandType.Left);
        // The immediate second press is ignored, so stage 0 runs once. The 0.12 s waits let the
        // next presses fire TriggerA and then TriggerB, after which the stage wraps to 0 and the
        // object is active again.
        area.PerformStageAction(HandIdentity.HandType.Left);
        Assert.False(obj.activeSelf);
        Assert.Equal(1, stage0);
        Assert.Equal(1, area.GetCurrentStage());
        Host.Run(0.12f);
        area.PerformStageAction(HandIdentity.HandType.Left);
        Assert.True(Trig(anim, "TriggerA"));
        Host.Run(0.12f);
        area.PerformStageAction(HandIdentity.HandType.Left);
        Assert.True(Trig(anim, "TriggerB"));
        Assert.True(obj.activeSelf);
        Assert.Equal(0, area.GetCurrentStage());
    }

    [Fact]
    public void VR_MultiStageToggleManager_advances_every_area_the_pressing_hand_is_in()
    {
        Host.Reset();
        var log = new List<string>();
        StageAreaEventTrigger Stage(string n, Vector3 pos) => Area<StageAreaEventTrigger>(c =>
        {
            c.stages = new List<StageAreaEventTrigger.StageEvents>();
            for (int i = 0; i < 2; i++)
            {
                int k = i;
                var e = new StageAreaEventTrigger.StageEvents { events = new UnityEvent() };
                e.events.AddListener(() => log.Add(n + k));
                c.stages.Add(e);
            }
        }, pos);
        var s1 = Stage("A", Vector3.zero);
        var s2 = Stage("B", new Vector3(0.3f, 0, 0));
        var far = Stage("C", new Vector3(9, 0, 0));
        var (left, lref) = Button("L");
        var (right, rref) = Button("R");
        // The null entry checks that the manager can hold empty slots. The hand at x=0.2 lies
        // inside the unit boxes around 0 and 0.3 but not inside C at 9.
        Scene.Add<VR_MultiStageToggleManager>(m => { m.areaTriggers = new[] { s1, null, s2, far }; m.leftToggleAction = lref; m.rightToggleAction = rref; });
        HandCol(HandIdentity.HandType.Left, "Hand_Trigger", new Vector3(0.2f, 0, 0));
        Host.Run(0.05f);

        Press(left);
        // The instant second press adds nothing. The right button has no right hand inside any
        // area, and after 0.15 s the next left press advances A and B to stage 1.
        Press(left);
        Assert.Equal(new[] { "A0", "B0" }, log);
        Host.Run(0.15f);
        Press(right);
        Host.Run(0.15f);
        Press(left);
        Assert.Equal(new[] { "A0", "B0", "A1", "B1" }, log);
    }

    [Fact]
    public void AH_HandExclusiveInputGate_passes_only_the_owner_hand()
    {
        Host.Reset();
        var (left, lref) = Button("L");
        var (right, rref) = Button("R");
        int allowed = 0;
        var gate = Scene.Add<AH_HandExclusiveInputGate>(g => { Scene.Set(g, "leftButton", lref); Scene.Set(g, "rightButton", rref); g.onAllowedButton.AddListener(() => allowed++); });
        // With no owner, neither button passes. Each SetOwner call lets only that side's button
        // fire onAllowedButton.
        Press(left); Press(right);
        Assert.Equal(0, allowed);
        gate.SetOwnerLeft();
        Press(left); Press(right);
        Assert.Equal(1, allowed);
        gate.SetOwnerRight();
        Press(right);
        Assert.Equal(2, allowed);
        gate.enabled = false;
        // Disabling and re-enabling the gate clears the owner, so right no longer passes. The left
        // action is still enabled afterwards.
        gate.enabled = true;
        Press(right);
        Assert.Equal(2, allowed);
        Assert.True(left.enabled);
    }

    [Fact]
    public void HandWristMenuController_toggles_menu_on_button()
    {
        Host.Reset();
        var menu = new GameObject("Menu");
        var (btn, bref) = Button("Menu");
        var ctl = Scene.Add<HandWristMenuController>(c => { Scene.Set(c, "menuCanvas", menu); Scene.Set(c, "toggleAction", bref); });
        Assert.False(menu.activeSelf);
        Press(btn);
        Assert.True(menu.activeSelf);
        // HideMenu closes the menu, so the next press opens it again rather than closing it.
        ctl.HideMenu();
        Press(btn);
        Assert.True(menu.activeSelf);
        Press(btn);
        Assert.False(menu.activeSelf);
        ctl.enabled = false;
        Press(btn);
        Assert.False(menu.activeSelf);
    }

    [Fact]
    public void HandPointerLayerGuard_hides_beam_off_allowed_layers()
    {
        Host.Reset();
        var marker = new GameObject("Marker");
        var go = new GameObject("Pointer");
        go.SetActive(false);
        var line = go.AddComponent<LineRenderer>();
        var guard = go.AddComponent<HandPointerLayerGuard>();
        var ptr = go.GetComponent<HandCanvasPointer>();
        ptr.hitPointMarker = marker;
        // Only layer 5, Unity's UI layer, is allowed. Wall is on the default layer, so pointing at
        // it should hide the marker, disable the line and clear autoShowTarget.
        Scene.Set(guard, "allowedLayers", (LayerMask)(1 << 5));
        go.SetActive(true);
        var wall = new GameObject("Wall");
        var ui = new GameObject("UI") { layer = 5 };

        ptr.HostPointAt(wall);
        Host.Step();
        Assert.False(marker.activeSelf);
        Assert.False(line.enabled);
        Assert.False(ptr.autoShowTarget);

        ptr.HostPointAt(ui);
        Host.Step();
        Assert.True(ptr.autoShowTarget);
        // After the step restores autoShowTarget, pointing again brings the marker back.
        ptr.HostPointAt(ui);
        Assert.True(marker.activeSelf);
    }

    [Fact]
    public void VRHandAnimatorLinker_resets_pose_restarts_and_releases()
    {
        Host.Reset();
        var handGo = new GameObject("HandRight");
        var hand = handGo.AddComponent<Hand>();
        var ha = handGo.AddComponent<HandAnimator>();
        var item = new GameObject("Item").AddComponent<Grabbable>();
        var link = Scene.Add<VRHandAnimatorLinker>(c => Scene.Set(c, "handAnimatorObject", handGo));
        Host.Step();
        hand.HostGrab(item);
        // A pose area and posing flag are set so the reset can be seen clearing them.
        ha.HostPoseArea = "Door"; ha.HostPosing = true;

        // The reset is expected to clear the pose state and release the held item. It runs the
        // animator's start a second time after the scene step, and it leaves both components
        // enabled.
        link.ForceResetAndReconstruct();
        Assert.Null(ha.HostPoseArea);
        Assert.False(ha.HostPosing);
        Assert.Equal(2, ha.HostStartCount);
        Assert.False(item.IsHeld());
        Assert.True(hand.enabled && ha.enabled);

        // A target with no Hand or HandAnimator makes the linker disable itself and log the
        // message with its object name in brackets.
        var bad = Scene.Add<VRHandAnimatorLinker>(c => Scene.Set(c, "handAnimatorObject", new GameObject("Empty")), "Bad");
        Assert.False(bad.enabled);
        Assert.Contains("[Bad] AutoHand components missing on target.", Host.Log);
    }
}
