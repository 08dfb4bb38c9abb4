/*
 * Covers components that react to a grabbable being taken and released: body locks, transform
 * resets, a deferred reset, a piston driver, a grab-distance trigger, a side splitter, an
 * angle-only rotator, collision ignoring, an input action set switcher and a grip-to-grab helper.
 * Hands are plain Hand objects placed by position. Most components are added through AddTo, so
 * their fields are set before they activate, and the host's grab, step and key calls drive them.
 */
using System.Collections.Generic;
using Autohand;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;

// Grabbable-driven jobs: locks, resets, splitters and rotators reacting to the host's grab and release.
public class GrabbableTests
{
    static Hand NewHand(string name, Vector3 pos = default, bool left = false)
    {
        var h = new GameObject(name).AddComponent<Hand>();
        h.left = left;
        h.transform.position = pos;
        return h;
    }

    /// <summary>
    /// The object is inactive while the component is added, so Unity runs Awake and OnEnable only
    /// when it is reactivated. By then the setup callback has already filled the linked fields
    /// those callbacks read.
    /// </summary>
    static T AddTo<T>(GameObject go, System.Action<T> setup) where T : Component
    {
        go.SetActive(false);
        var c = go.AddComponent<T>();
        setup(c);
        go.SetActive(true);
        return c;
    }

    [Fact]
    public void AutoHandGrabLockController_unlocks_body_only_while_held()
    {
        Host.Reset();
        var item = Scene.Add<Grabbable>();
        var other = Scene.Add<Grabbable>();
        // The controller shares the item's object. The body read on the next line is expected to
        // be kinematic straight after activation.
        var ctl = AddTo<AutoHandGrabLockController>(item.gameObject, c => Scene.Set(c, "linkedGrabbable", item));
        var rb = item.GetComponent<Rigidbody>();
        Assert.True(rb.isKinematic);
        Scene.Add<AutoHandGrabLockController>(name: "Unlinked");
        Assert.Contains(Host.Log, s => s.Contains("Linked Grabbable is not assigned"));

        var hand = NewHand("H");
        hand.HostGrab(item);
        Assert.False(rb.isKinematic);
        // A non-zero velocity is set before release so the next asserts can check that release
        // both locks the body and zeroes its velocity.
        rb.velocity = Vector3.one;
        hand.HostRelease();
        Assert.True(rb.isKinematic);
        Assert.Equal(Vector3.zero, rb.velocity);
        // Another hand grabbing an unrelated grabbable must leave this body locked.
        NewHand("H2").HostGrab(other);
        Assert.True(rb.isKinematic);
    }

    [Fact]
    public void AutoHandGrabLockController_stays_unlocked_while_other_hand_holds()
    {
        Host.Reset();
        var item = Scene.Add<Grabbable>();
        AddTo<AutoHandGrabLockController>(item.gameObject, c => Scene.Set(c, "linkedGrabbable", item));
        var rb = item.GetComponent<Rigidbody>();
        Hand a = NewHand("A"), b = NewHand("B");
        // Both hands hold. The first release must keep the body free, and only the last one locks
        // it.
        a.HostGrab(item); b.HostGrab(item);
        a.HostRelease();
        Assert.False(rb.isKinematic);
        b.HostRelease();
        Assert.True(rb.isKinematic);
    }

    [Fact]
    public void AutoHandLinkedTransformReset_returns_object_on_release()
    {
        Host.Reset();
        var item = Scene.Add<Grabbable>();
        // The pose at activation, (1,2,3) with identity rotation, is what release is expected to
        // restore, along with zero velocity and one onResetExecuted call.
        item.transform.position = new Vector3(1, 2, 3);
        var rb = item.gameObject.AddComponent<Rigidbody>();
        int resets = 0;
        AddTo<AutoHandLinkedTransformReset>(item.gameObject, c =>
        {
            Scene.Set(c, "linkedGrabbable", item);
            Host.Get<UnityEvent>(c, "onResetExecuted").AddListener(() => resets++);
        });
        var hand = NewHand("H");
        hand.HostGrab(item);
        item.transform.SetPositionAndRotation(new Vector3(5, 5, 5), Quaternion.Euler(0, 90, 0));
        rb.velocity = Vector3.up;
        hand.HostRelease();
        Assert.Equal(new Vector3(1, 2, 3), item.transform.position);
        Assert.True(Quaternion.Angle(Quaternion.identity, item.transform.rotation) < 0.01f);
        Assert.Equal(Vector3.zero, rb.velocity);
        Assert.Equal(1, resets);
    }

    [Fact]
    public void AutoHandReleaseDeferredController_resets_once_on_next_fixed_step()
    {
        Host.Reset();
        var item = Scene.Add<Grabbable>();
        // The reset component lives on a separate Target with its own linked grabbable. The
        // deferred controller on the item is what triggers it.
        var reset = AddTo<AutoHandLinkedTransformReset>(new GameObject("Target"), c => Scene.Set(c, "linkedGrabbable", Scene.Add<Grabbable>()));
        int resets = 0;
        Host.Get<UnityEvent>(reset, "onResetExecuted").AddListener(() => resets++);
        AddTo<AutoHandReleaseDeferredController>(item.gameObject, c => { Scene.Set(c, "linkedGrabbable", item); Scene.Set(c, "transformReset", reset); });
        Scene.Add<AutoHandReleaseDeferredController>(name: "Unlinked");
        Assert.Contains(Host.Log, s => s.Contains("Linked Grabbable is not assigned"));
        Host.Step();

        Hand a = NewHand("A"), b = NewHand("B");
        a.HostGrab(item); b.HostGrab(item);
        reset.transform.position = Vector3.one;
        // Two releases happen before any step. The reset waits for the next Host.Step and then
        // runs once, bringing Target from (1,1,1) back to its starting origin. A further step does
        // not repeat it.
        a.HostRelease(); b.HostRelease();
        Assert.Equal(0, resets);
        Host.Step();
        Assert.Equal(1, resets);
        Assert.Equal(Vector3.zero, reset.transform.position);
        Host.Step();
        Assert.Equal(1, resets);
    }

    [Fact]
    public void PistonGrabBridge_drives_animator_from_the_active_handle()
    {
        Host.Reset();
        var ctrl = new RuntimeAnimatorController();
        ctrl.AddParameter("PistonProgress", AnimatorControllerParameterType.Float);
        var piston = new GameObject("Piston");
        // The piston stays inactive while the Animator and PistonController are added, so both
        // start with the controller and its float parameter already in place.
        piston.SetActive(false);
        var anim = piston.AddComponent<Animator>();
        anim.runtimeAnimatorController = ctrl;
        var pc = piston.AddComponent<PistonController>();
        piston.SetActive(true);
        var a = new GameObject("A").transform;
        var b = new GameObject("B").transform;
        // Anchor A is at the origin and B is at (0,0,2). A handle at z=1 lies halfway, giving
        // progress 0.5, and z=9 lies past B, which the test expects to clamp to 1.
        b.position = new Vector3(0, 0, 2);
        // Each bridge is named after its handle object and shares the same controller and anchors.
        // The tests then take the bridge's Grabbable from that object.
        PistonGrabBridge Bridge(string n) => AddTo<PistonGrabBridge>(new GameObject(n), c =>
        {
            Scene.Set(c, "myHandleName", n); Scene.Set(c, "controller", pc);
            Scene.Set(c, "anchorA", a); Scene.Set(c, "anchorB", b);
        });
        var h1 = Bridge("Handle_A");
        var h2 = Bridge("Handle_B");
        Host.Step();

        var hand = NewHand("H");
        hand.HostGrab(h1.GetComponent<Grabbable>());
        h1.transform.position = new Vector3(0, 0, 1);
        Host.Step();
        Assert.Equal(0.5f, anim.GetFloat("PistonProgress"), 3);
        h1.transform.position = new Vector3(0, 0, 9);
        Host.Step();
        Assert.Equal(1f, anim.GetFloat("PistonProgress"), 3);

        // A second hand takes handle B and handle A moves back to the origin. Progress is then
        // expected to read 0 after the step.
        NewHand("H2").HostGrab(h2.GetComponent<Grabbable>());
        h1.transform.position = Vector3.zero;
        Host.Step();
        Assert.Equal(0f, anim.GetFloat("PistonProgress"), 3);
    }

    [Fact]
    public void GrabDistanceRestrictor_sizes_trigger_and_opens_while_grabbed()
    {
        Host.Reset();
        // A boxSize of 0.2 should give a cubic trigger 0.2 on each side, centred at centerOffset.
        var r = Scene.Add<GrabDistanceRestrictor>(c => { Scene.Set(c, "boxSize", 0.2f); Scene.Set(c, "centerOffset", Vector3.up); });
        var box = r.GetComponent<BoxCollider>();
        Assert.True(box.isTrigger);
        Assert.Equal(new Vector3(0.2f, 0.2f, 0.2f), box.size);
        Assert.Equal(Vector3.up, box.center);
        var g = r.gameObject.AddComponent<Grabbable>();
        // Grab and release are wired by hand to the restrictor, which disables its box while held
        // and re-enables it on release.
        g.onGrab.AddListener((h, x) => r.OnGrabEntered());
        g.onRelease.AddListener((h, x) => r.OnGrabExited());
        var hand = NewHand("H");
        hand.HostGrab(g);
        Assert.False(box.enabled);
        hand.HostRelease();
        Assert.True(box.enabled);
    }

    [Fact]
    public void GrabEventSplitter_routes_by_nearest_side_collider()
    {
        Host.Reset();
        var log = new List<string>();
        BoxCollider Col(float x) { var c = new GameObject().AddComponent<BoxCollider>(); c.transform.position = new Vector3(x, 0, 0); return c; }
        var sp = Scene.Add<GrabEventSplitter>(c =>
        {
            Scene.Set(c, "leftCollider", Col(-1)); Scene.Set(c, "rightCollider", Col(1));
            foreach (var n in new[] { "onGrabLeft", "onReleaseLeft", "onGrabRight", "onReleaseRight" })
                Host.Get<UnityEvent>(c, n).AddListener(() => log.Add(n));
        });
        var g = sp.GetComponent<Grabbable>();
        g.onGrab.AddListener((h, x) => sp.ProcessGrab());
        g.onRelease.AddListener((h, x) => sp.ProcessRelease());
        // L at x=-0.8 is nearer the left collider at -1, and R at 0.9 is nearer the right collider
        // at 1. That nearness decides the event side.
        Hand l = NewHand("L", new Vector3(-0.8f, 0, 0)), r = NewHand("R", new Vector3(0.9f, 0, 0));

        l.HostGrab(g); r.HostGrab(g);
        // Both hands have already been reported, so an extra ProcessGrab must not emit a further
        // grab event. The log keeps one grab and one release per side.
        sp.ProcessGrab();
        l.HostRelease(); r.HostRelease();
        Assert.Equal(new[] { "onGrabLeft", "onGrabRight", "onReleaseLeft", "onReleaseRight" }, log);
    }

    [Fact]
    public void AutoHandAngleOnlyRotator_turns_pivot_by_hand_angle_within_limits()
    {
        Host.Reset();
        // Limits of ±45° bound the turn.
        var rot = Scene.Add<AutoHandAngleOnlyRotator>(c => { Scene.Set(c, "minAngle", -45f); Scene.Set(c, "maxAngle", 45f); });
        var g = rot.GetComponent<Grabbable>();
        // The hand starts straight ahead on +Z. The step before the grab and the grab itself fix
        // that direction as the zero angle.
        var hand = NewHand("H", new Vector3(0, 0, 1));
        Host.Step();
        hand.HostGrab(g);
        hand.transform.position = new Vector3(1, 5, 1);   // 45 deg around +Y, height ignored
        Host.Step();
        Assert.Equal(45f, rot.transform.eulerAngles.y, 1);
        hand.transform.position = new Vector3(-1, 0, 0);  // -90 clamps to -45
        Host.Step();
        Assert.Equal(315f, rot.transform.eulerAngles.y, 1);
        // After release, moving the hand to where it would mean +45° must leave the pivot at 315°,
        // the wrapped form of -45°.
        hand.HostRelease();
        hand.transform.position = new Vector3(1, 0, 1);
        Host.Step();
        Assert.Equal(315f, rot.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void AutoHandAngleOnlyRotator_turns_tilted_pivot_about_world_axis()
    {
        Host.Reset();
        var rot = Scene.Add<AutoHandAngleOnlyRotator>();
        // The pivot is tilted 90° about X. The expected rotation applies the 45° world-Y turn on
        // the left of that tilt, so the axis does not follow the tilt.
        rot.transform.rotation = Quaternion.Euler(90, 0, 0);
        var hand = NewHand("H", new Vector3(0, 0, 1));
        Host.Step();
        hand.HostGrab(rot.GetComponent<Grabbable>());
        hand.transform.position = new Vector3(1, 0, 1);   // 45 deg around world +Y
        Host.Step();
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 45, 0) * Quaternion.Euler(90, 0, 0), rot.transform.rotation) < 0.1f);
    }

    [Fact]
    public void IgnoreGrabbableCollision_ignores_grabbables_on_other_layers()
    {
        Host.Reset();
        var body = new GameObject("Body");
        var mine = body.AddComponent<BoxCollider>();
        // Other sits on layer 3, while same shares the body's default layer. Only the grabbable on
        // a different layer gets its collisions ignored.
        var other = new GameObject("Other") { layer = 3 };
        var otherCol = other.AddComponent<BoxCollider>();
        other.AddComponent<Grabbable>();
        var same = new GameObject("Same");
        var sameCol = same.AddComponent<BoxCollider>();
        same.AddComponent<Grabbable>();
        body.AddComponent<IgnoreGrabbableCollision>();
        Host.Step();
        Assert.True(Physics.GetIgnoreCollision(mine, otherCol));
        Assert.False(Physics.GetIgnoreCollision(mine, sameCol));

        // Late appears after the first scan on layer 4. It is not ignored until the R key is
        // pressed and another step runs.
        var late = new GameObject("Late") { layer = 4 };
        var lateCol = late.AddComponent<BoxCollider>();
        late.AddComponent<Grabbable>();
        Host.Step();
        Assert.False(Physics.GetIgnoreCollision(mine, lateCol));
        Host.PressKey(KeyCode.R);
        Host.Step();
        Assert.True(Physics.GetIgnoreCollision(mine, lateCol));
    }

    [Fact]
    public void InputActionSetSwitcher_swaps_trigger_actions_and_resets_on_release()
    {
        Host.Reset();
        InputActionReference Ref(string n) { var r = ScriptableObject.CreateInstance<InputActionReference>(); r.Set(new InputAction(n)); return r; }
        InputActionReference a = Ref("A"), b = Ref("B"), block = Ref("Block");
        var item = Scene.Add<Grabbable>();
        var sw = Scene.Add<InputActionSetSwitcher>(c =>
        {
            // Set 1 adds a blocking action. Switching to it must copy both its action list and its
            // blocking reference into the trigger component.
            Scene.Set(c, "_actionSets", new[] {
                new InputActionSetSwitcher.ActionSet { actionReferences = new[] { a } },
                new InputActionSetSwitcher.ActionSet { actionReferences = new[] { b }, blockingActionReference = block } });
            Scene.Set(c, "_initialSetIndex", 0);
            Scene.Set(c, "_autoResetGrabbable", item);
        });
        var trig = sw.GetComponent<InputActionUnityEventTriggerDelayedMulti>();
        Host.Step();
        Assert.Equal(new[] { a }, Host.Get<InputActionReference[]>(trig, "actionReferences"));
        sw.SwitchActionSet(1);
        Assert.Equal(new[] { b }, Host.Get<InputActionReference[]>(trig, "actionReferences"));
        Assert.Same(block, Host.Get<InputActionReference>(trig, "blockingActionReference"));
        // Index 7 is past the two sets, so an "Invalid set index: 7" message is expected.
        sw.SwitchActionSet(7);
        Assert.Contains(Host.Log, s => s.Contains("Invalid set index: 7"));

        var hand = NewHand("H");
        hand.HostGrab(item);
        // Releasing the auto-reset grabbable is expected to empty the trigger's actions and clear
        // its blocking reference, not restore set 0.
        hand.HostRelease();
        Assert.Empty(Host.Get<InputActionReference[]>(trig, "actionReferences"));
        Assert.Null(Host.Get<InputActionReference>(trig, "blockingActionReference"));
    }

    [Fact]
    public void GripPressGrabOnce_grabs_nearest_on_press_and_not_while_holding()
    {
        Host.Reset();
        var grip = new InputAction("Grip", InputActionType.Button);
        var gref = ScriptableObject.CreateInstance<InputActionReference>();
        gref.Set(grip);
        var hand = NewHand("H");
        var near = new GameObject("Near").AddComponent<Grabbable>();
        near.transform.position = new Vector3(0.1f, 0, 0);
        var second = new GameObject("Second").AddComponent<Grabbable>();
        second.transform.position = new Vector3(0.2f, 0, 0);
        // Assigning the action makes the component enable it, as the next assert shows. debugLog
        // is on so the grab message can be checked in Host.Log.
        Scene.Add<GripPressGrabOnce>(c => { c.hand = hand; c.gripPressAction = gref; c.debugLog = true; });
        Assert.True(grip.enabled);

        // The hand is at the origin, so Near at 0.1 beats Second at 0.2.
        grip.HostPress();
        Assert.Same(near, hand.GetHeld());
        Assert.Contains(Host.Log, s => s.Contains("Grab() called on H"));
        grip.HostRelease();
        // A second press while already holding must neither grab Second nor change the held item.
        grip.HostPress();
        Assert.Same(near, hand.GetHeld());
        Assert.False(second.IsHeld());
    }
}
