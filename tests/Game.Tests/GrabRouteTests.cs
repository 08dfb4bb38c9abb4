/*
 * Covers the set-up and routing components around grabbables: a hand-type switcher, a pose reset,
 * a side-aware event router, a brightness slider, a wrist menu follower and guide icons. Each test
 * starts from Host.Reset and builds objects with Scene.Add, which takes a set-up callback. Private
 * fields are read and written through Host.Get and Scene.Set. Simulated time moves with Host.Step
 * and Host.Run, and log output is collected in Host.Log, where some tests check exact messages.
 */
using System.Collections.Generic;
using Autohand;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

// Grabbable routing and setup: hand-type switcher, pose reset, event router, brightness slider, wrist menu and guide icons.
public class GrabRouteTests
{
    [Fact]
    public void GrabbableHandTypeSwitcher_sets_hand_type_on_child_grabbables()
    {
        Host.Reset();
        var root = new GameObject("Root");
        var a = new GameObject("A").AddComponent<Grabbable>();
        var b = new GameObject("B").AddComponent<Grabbable>();
        a.transform.SetParent(root.transform); b.transform.SetParent(root.transform);
        // B is made inactive before the switcher is added, yet the later assert shows that
        // SetLeftOnly still reaches it.
        b.gameObject.SetActive(false);
        var seen = new List<HandType>();
        var sw = root.AddComponent<GrabbableHandTypeSwitcher>();
        sw.OnHandTypeChanged.AddListener(seen.Add);
        sw.SetLeftOnly();
        Assert.Equal(HandType.left, b.handType);
        // Hand.left defaults to false, so this is a right hand. After SetLeftOnly its grab is
        // expected to be refused, and HostGrab returns false.
        Assert.False(new GameObject("R").AddComponent<Hand>().HostGrab(a));
        // 7 is not one of the named values. The test expects the switcher to settle on right. The
        // listener then sees exactly two changes, left followed by right.
        sw.SetHandTypeByInt(7);
        Assert.Equal(HandType.right, a.handType);
        Assert.Equal(new[] { HandType.left, HandType.right }, seen);

        // A switcher with no child grabbables still takes its defaultHandType as the current type.
        var lone = Scene.Add<GrabbableHandTypeSwitcher>(s => Scene.Set(s, "defaultHandType", HandType.left));
        Assert.Equal(HandType.left, Host.Get<HandType>(lone, "currentHandType"));
    }

    [Fact]
    public void GrabPOSReset_frees_body_while_held_and_realigns_to_parent_offset()
    {
        Host.Reset();
        var drawer = new GameObject("Cabinet").transform;
        int aligned = 0;
        var r = Scene.Add<GrabPOSReset>(c =>
        {
            // The local offset of (0,0.5,0) under the drawer is what release restores. The drawer
            // moves to (1,0,0) and the hand leaves the object at (3,3,3) turned 45°. Release must
            // still put it at world (1,0.5,0) with identity rotation.
            c.transform.SetParent(drawer, false);
            c.transform.localPosition = new Vector3(0, 0.5f, 0);
            c.gameObject.AddComponent<Rigidbody>();
            c.gameObject.AddComponent<Grabbable>();
            c.OnAlignedOnRelease.AddListener(() => aligned++);
        });
        // Without a Grabbable on the same object, the component is expected to log exactly the
        // message checked on the next line.
        Scene.Add<GrabPOSReset>(name: "Bare");
        Assert.Contains("[GrabPOSReset] Grabbable が見つかりません。このスクリプトは Grabbable と一緒に使用してください。", Host.Log);
        var rb = r.GetComponent<Rigidbody>();
        // The body starts kinematic, is freed by the grab and becomes kinematic again on release.
        // The aligned counter confirms OnAlignedOnRelease fires once for that single release.
        Assert.True(rb.isKinematic);
        var hand = new GameObject("H").AddComponent<Hand>();
        hand.HostGrab(r.GetComponent<Grabbable>());
        Assert.False(rb.isKinematic);
        r.transform.SetPositionAndRotation(new Vector3(3, 3, 3), Quaternion.Euler(0, 45, 0));
        drawer.position = new Vector3(1, 0, 0);
        hand.HostRelease();
        Assert.True(rb.isKinematic);
        Assert.Equal(new Vector3(1, 0.5f, 0), r.transform.position);
        Assert.True(Quaternion.Angle(Quaternion.identity, r.transform.rotation) < 0.01f);
        Assert.Equal(1, aligned);
    }

    [Fact]
    public void AutoHandGrabHandUnityEventRouter_routes_by_side_with_cooldown_and_follows_a_new_target()
    {
        Host.Reset();
        var item = new GameObject("Item").AddComponent<Grabbable>();
        var log = new List<string>();
        var router = Scene.Add<AutoHandGrabHandUnityEventRouter>(r =>
        {
            r.transform.SetParent(item.transform);
            // The router is a child of the item, so ParentsUpward lets it find the item's
            // Grabbable by walking up its parents.
            r.resolveMode = AutoHandGrabHandUnityEventRouter.ResolveMode.ParentsUpward;
            r.cooldownSecondsPerSide = 1f;
            r.OnLeft.AddListener(() => log.Add("L"));
            r.OnRight.AddListener(() => log.Add("R"));
            r.OnAny.AddListener(() => log.Add("*"));
        });
        var left = new GameObject("Hand").AddComponent<Hand>();
        left.gameObject.AddComponent<HandIdentity>().handType = HandIdentity.HandType.Left;
        // This hand has no HandIdentity and left unset, and the test expects it to route to
        // OnRight.
        var right = new GameObject("Hand2").AddComponent<Hand>();
        Host.Step();

        left.HostGrab(item); left.HostRelease();
        right.HostGrab(item); right.HostRelease();
        // All three grabs happen with no time passing. The left hand's second grab falls inside
        // its 1 s cooldown and adds nothing, so the log holds two L/R,* pairs.
        left.HostGrab(item); left.HostRelease();
        Assert.Equal(new[] { "L", "*", "R", "*" }, log);
        // After 1.1 s the left side's cooldown has run out, so this grab adds L and * and the
        // count reaches 6.
        Host.Run(1.1f);
        left.HostGrab(item);
        Assert.Equal(6, log.Count);
        left.HostRelease();
        // With the phase switched to OnReleased and cooldowns cleared, the right hand's
        // grab-and-release pair is expected to add exactly one R,* pair.
        router.phase = AutoHandGrabHandUnityEventRouter.GrabPhase.OnReleased;
        router.ResetState();
        right.HostGrab(item);
        right.HostRelease();
        Assert.Equal(new[] { "L", "*", "R", "*", "L", "*", "R", "*" }, log);

        // Pointed at another grabbable, the router follows it and leaves the old one.
        var other = new GameObject("Other").AddComponent<Grabbable>();
        var third = new GameObject("Third").AddComponent<Grabbable>();
        // A zero cooldown lets every matched event fire, so the expected log depends only on which
        // grabbable the router follows.
        router.cooldownSecondsPerSide = 0f;
        router.ResetState();
        log.Clear();
        // With the anchor moved to other, the grab of item is ignored and the grab of other logs
        // R,*. RebindFrom(third) then drops other and follows third, which gives exactly the two
        // pairs asserted below.
        router.SetResolveAnchor(other.transform);
        right.HostGrab(item); right.HostRelease();
        right.HostGrab(other); right.HostRelease();
        router.RebindFrom(third.transform);
        right.HostGrab(other); right.HostRelease();
        right.HostGrab(third); right.HostRelease();
        Assert.Equal(new[] { "R", "*", "R", "*" }, log);
    }

    [Fact]
    public void AutoHandBrightnessSlider_maps_slider_to_exposure_offset()
    {
        Host.Reset();
        var profile = ScriptableObject.CreateInstance<VolumeProfile>();
        profile.Add<ColorAdjustments>();
        var volume = new GameObject("Volume").AddComponent<Volume>();
        volume.sharedProfile = profile;
        // The manager works on this volume, whose profile carries a ColorAdjustments override.
        var bm = Scene.Add<BrightnessManager>(x => Scene.Set(x, "brightnessOverrideVolume", volume));
        var seen = new List<float>();
        var s = Scene.Add<AutoHandBrightnessSlider>(c =>
        {
            c.gameObject.AddComponent<PhysicsGadgetSlider>();
            // With mappingCenter at 1, the test expects slider value 0.5 to give an exposure
            // offset of 2.5 and value 1 to give 3.
            Scene.Set(c, "mappingCenter", 1f);
            c.onBrightnessChanged.AddListener(seen.Add);
        });
        var slider = s.GetComponent<PhysicsGadgetSlider>();
        slider.HostSetValue(0.5f);
        Host.Run(0.05f);
        Assert.Equal(2.5f, bm.ExposureOffset, 3);
        // The small step from 0.5 to 0.502 is expected to raise no onBrightnessChanged. That is
        // why seen ends with two values, not three.
        slider.HostSetValue(0.502f);
        Host.Run(0.05f);
        slider.HostSetValue(1f);
        Host.Run(0.05f);
        Assert.Equal(3f, bm.ExposureOffset, 3);
        Assert.Equal(2, seen.Count);
    }

    [Fact]
    public void WristMenuFollower_follows_left_hand_and_toggles_menu()
    {
        Host.Reset();
        // A right hand also exists, so the follower has to pick the hand whose left flag is set.
        new GameObject("HandR").AddComponent<Hand>();
        var left = new GameObject("HandL").AddComponent<Hand>();
        left.left = true;
        // The left hand sits at (1,1,0) with a 90° yaw. The local forward offset of 0.1 then
        // points along +X, so the follower should end at (1.1,1,0) with yaw 90.
        left.transform.SetPositionAndRotation(new Vector3(1, 1, 0), Quaternion.Euler(0, 90, 0));
        var menu = new GameObject("Menu");
        var btn = new InputAction("Menu", InputActionType.Button);
        var r = ScriptableObject.CreateInstance<InputActionReference>();
        r.Set(btn);
        var f = Scene.Add<WristMenuFollower>(c => { Scene.Set(c, "menuCanvas", menu); Scene.Set(c, "toggleAction", r); Scene.Set(c, "positionOffset", new Vector3(0, 0, 0.1f)); });
        Assert.False(menu.activeSelf);
        Host.Step();
        Assert.True(Vector3.Distance(new Vector3(1.1f, 1, 0), f.transform.position) < 1e-4f);
        Assert.Equal(90f, f.transform.eulerAngles.y, 1);
        // One full press and release opens the menu, and HideMenu closes it again.
        btn.HostPress(); btn.HostRelease();
        Assert.True(menu.activeSelf);
        f.HideMenu();
        Assert.False(menu.activeSelf);
    }

    [Fact]
    public void GuideIconController_hides_icons_on_input_and_brings_them_back()
    {
        Host.Reset();
        // Each icon gets its own enabled button action, wrapped in a reference, and a
        // SpriteRenderer object as its root, so the test can watch that renderer's enabled flag.
        GuideIconData Icon(string n, bool once, out InputAction act, out SpriteRenderer sr)
        {
            act = new InputAction(n, InputActionType.Button);
            act.Enable();
            var r = ScriptableObject.CreateInstance<InputActionReference>();
            r.Set(act);
            sr = new GameObject(n).AddComponent<SpriteRenderer>();
            return new GuideIconData { inputAction = r, guideIconRoot = sr.gameObject, showOnce = once, onGuideShow = new UnityEvent(), onGuideHide = new UnityEvent() };
        }
        var a = Icon("Grip", false, out var grip, out var gripIcon);
        var b = Icon("Menu", true, out var menu, out var menuIcon);
        int shows = 0, hides = 0;
        a.onGuideShow.AddListener(() => shows++);
        a.onGuideHide.AddListener(() => hides++);
        // The null entry checks that the controller can hold empty icon slots. With no AutoHand
        // Player assigned, it logs the exact message asserted next.
        var gc = Scene.Add<GuideIconController>(c => { Scene.Set(c, "guideIcons", new[] { a, b, null }); Scene.Set(c, "reappearDelaySeconds", 1f); });
        Assert.Contains("[GuideIconController] AutoHand Playerが割り当てられていません。", Host.Log);
        Host.Step();

        // Pressing both buttons hides both icons at once. Only the grip icon has listeners, so the
        // hides counter tracks grip alone.
        grip.HostPress(); menu.HostPress();
        Assert.False(gripIcon.enabled || menuIcon.enabled);
        Host.Run(0.5f);
        Assert.Equal(1, hides);
        grip.HostRelease(); menu.HostRelease();
        // Both buttons are released, and with a 1 s reappear delay the grip icon is still hidden
        // 0.8 s later. It is back after a further 0.4 s. The showOnce menu icon stays hidden.
        Host.Run(0.8f);
        Assert.False(gripIcon.enabled);
        Host.Run(0.4f);
        Assert.True(gripIcon.enabled);
        Assert.Equal(1, shows);
        grip.HostPress(); Host.Step(); grip.HostRelease();
        // After another grip press and a manual ShowGuideIcon(0), 1.2 s of running is expected to
        // yield exactly one more hide and one more show.
        gc.ShowGuideIcon(0);
        Host.Run(1.2f);
        Assert.Equal(2, hides);
        Assert.Equal(2, shows);
        Assert.False(menuIcon.enabled);
        // Once used, a showOnce icon will not show on request until ResetGuideOnceState clears its
        // state.
        gc.ShowGuideIcon(1);
        Assert.False(menuIcon.enabled);
        gc.ResetGuideOnceState(1);
        gc.ShowGuideIcon(1);
        Assert.True(menuIcon.enabled);
    }
}
