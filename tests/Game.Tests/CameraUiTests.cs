/*
 * Checks the camera and canvas UI components by building them with Scene.Add, advancing single
 * frames with Host.Step or spans of time with Host.Run, and asserting on colors, alphas, active
 * flags, render targets and log entries. Every test starts with Host.Reset, and the exact warning
 * counts below rely on the log being empty at that point. Fields are set in the Scene.Add
 * callback, or by adding components to an inactive object and activating it afterwards, so the
 * component's startup code sees the finished setup.
 */
using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

// Camera switching, fades and canvas UI.
public class CameraUiTests
{
    /// <summary>
    /// The slider has two color effects: a short dark flash after each discrete increase, and a
    /// pulse that runs while the coordinator reports it is increasing.
    /// </summary>
    [Fact]
    public void BrushAwakenSliderColorController_pulses_and_flashes_the_slider_color()
    {
        Host.Reset();
        var sl = UiParts.Slider();
        var coord = Scene.Add<BrushLevelCoordinator3Way>();
        var c = Scene.Add<BrushAwakenSliderColorController>(x => { Scene.Set(x, "targetSlider", sl); Scene.Set(x, "coordinator", coord); });
        Host.Step();
        Assert.Equal(Color.white, sl.colors.normalColor);
        c.OnDiscreteIncrease();
        Host.Step();
        // One frame after the increase, a red value below 0.2 shows that the flash color has
        // replaced white.
        Assert.True(sl.colors.normalColor.r < 0.2f);
        Host.Run(0.6f);
        // By 0.6 seconds the flash has ended and the color is exactly white again.
        Assert.Equal(Color.white, sl.colors.normalColor);
        // IsIncreasing is set by writing its backing field by name.
        Host.Set(coord, "<IsIncreasing>k__BackingField", true);
        Host.Run(0.3f);
        // Within 0.3 seconds of entering the increasing state, the pulse has pulled blue below
        // 0.9.
        Assert.True(sl.colors.normalColor.b < 0.9f);
    }

    [Fact]
    public void CameraButtonManager_highlights_clicked_button_and_switches_camera()
    {
        Host.Reset();
        // Each button gets an Image because the highlight state is read from the Image color.
        Button Btn() { var b = UiParts.New<Button>(); b.gameObject.AddComponent<Image>(); return b; }
        Camera a = UiParts.New<Camera>(), c = UiParts.New<Camera>();
        // The buttons' cameraIndex values refer to this list, where 0 is camera a and 1 is camera
        // c.
        Scene.Add<CameraManager>(x => Scene.Set(x, "cameras", new List<Camera> { a, c }));
        var b0 = Btn(); var b1 = Btn();
        var m = Scene.Add<CameraButtonManager>(x => x.cameraButtons = new List<CameraButtonManager.CameraButton> {
            new CameraButtonManager.CameraButton { button = b0, cameraIndex = 0 }, new CameraButtonManager.CameraButton { button = b1, cameraIndex = 1 } });
        Host.Step();
        // Without the fade, a click switches at once: the clicked button turns yellow, the other
        // reverts to white, and only camera c stays active.
        b1.HostClick();
        Assert.Equal(Color.yellow, b1.GetComponent<Image>().color);
        Assert.Equal(Color.white, b0.GetComponent<Image>().color);
        Assert.True(c.gameObject.activeSelf);
        Assert.False(a.gameObject.activeSelf);
        // With the fade on, the highlight moves immediately, but camera c stays active until the
        // fade completes.
        m.useFadeEffect = true;
        b0.HostClick();
        Assert.Equal(Color.yellow, b0.GetComponent<Image>().color);
        Assert.True(c.gameObject.activeSelf);
        // After 1.1 seconds the switch to camera a has happened and c is off.
        Host.Run(1.1f);
        Assert.True(a.gameObject.activeSelf);
        Assert.False(c.gameObject.activeSelf);
    }

    /// <summary>
    /// Preset P records its black and clear events into log, so their order can be checked.
    /// </summary>
    [Fact]
    public void CameraFadeInOut_fades_in_at_start_and_runs_preset_sequences()
    {
        Host.Reset();
        var log = new List<string>();
        var p = new FadeEventPreset { presetName = "P", onFadeToBlackComplete = new UnityEvent(), onFadeToClearComplete = new UnityEvent() };
        p.onFadeToBlackComplete.AddListener(() => log.Add("black"));
        p.onFadeToClearComplete.AddListener(() => log.Add("clear"));
        var f = Scene.Add<CameraFadeInOut>(x => Scene.Set(x, "_presets", new List<FadeEventPreset> { p }));
        var cg = f.GetComponent<CanvasGroup>();
        // GameObject.Find only returns active objects, so an active PC_FadeCanvas object must
        // exist after Add; its CanvasGroup is the second overlay whose alpha is checked.
        var pc = GameObject.Find("PC_FadeCanvas").GetComponent<CanvasGroup>();
        Assert.Equal(1f, cg.alpha);
        f.StartInitialFadeIn();
        Host.Run(0.4f);
        // 0.4 seconds into the initial fade-in the alpha is still 1, so black is held for a while
        // before fading starts.
        Assert.Equal(1f, cg.alpha);
        Host.Run(2.2f);
        // By 2.6 seconds in total, both overlays are fully clear and no fade is in progress.
        Assert.Equal(0f, cg.alpha);
        Assert.Equal(0f, pc.alpha);
        Assert.False(f.IsFading);
        int done = 0;
        f.OnCurrentFadeCompleted += () => done++;
        f.StartSequenceByName("P");
        Host.Run(1.1f);
        // The sequence fades to black first: by 1.1 seconds the screen is black, the overlay
        // blocks raycasts so input under it is stopped, and OnCurrentFadeCompleted has been raised
        // once.
        Assert.True(f.IsBlack);
        Assert.True(cg.blocksRaycasts);
        Assert.Equal(1, done);
        Host.Run(2.2f);
        Assert.Equal(0f, cg.alpha);
        // The sequence then fades back to clear within 2.2 more seconds, raising the black event
        // before the clear event.
        Assert.Equal(new[] { "black", "clear" }, log);
        // With a second handler attached, each later completion adds 2 to done.
        f.OnCurrentFadeCompleted += () => done++;
        f.FadeToBlackByName("none");
        Host.Run(0.3f);
        f.ForceReset();
        // done reaches 2 only because the clear half completed while there was a single handler (1
        // to 2); neither the unknown-name fade nor ForceReset raised the event, since that would
        // have added 2 more.
        Assert.Equal(2, done);
        Assert.Equal(0f, cg.alpha);
    }

    [Fact]
    public void CameraFadeInOut_keeps_the_fallback_overlay_clear_when_not_starting_black()
    {
        Host.Reset();
        // The component is told not to start black, and its group already sits at alpha 0.
        Scene.Add<CameraFadeInOut>(x => { Scene.Set(x, "_startWithBlack", false); x.GetComponent<CanvasGroup>().alpha = 0f; });
        Host.Step();
        // After one frame the fallback overlay found by name is still at 0, so the screen is not
        // blacked out.
        Assert.Equal(0f, GameObject.Find("PC_FadeCanvas").GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void CameraFadeInOutManual_fades_by_preset_and_back_out()
    {
        Host.Reset();
        var cg = UiParts.New<CanvasGroup>();
        var log = new List<string>();
        var p = new CameraFadeInOutManual.FadeEventPreset { presetName = "Dark", onFadeInComplete = new UnityEvent(), onFadeOutComplete = new UnityEvent() };
        p.onFadeInComplete.AddListener(() => log.Add("in"));
        p.onFadeOutComplete.AddListener(() => log.Add("out"));
        var f = Scene.Add<CameraFadeInOutManual>(x => { x.fadeCanvasGroup = cg; x.presets.Add(p); });
        f.FadeOut();
        f.FadeInByIndex(5);
        // Fading out before anything has faded in, and asking for index 5 when there is a single
        // preset, each log a warning, two in all.
        Assert.Equal(2, Host.LogEntries.FindAll(e => e.type == LogType.Warning).Count);
        f.FadeInByName("Dark");
        Host.Run(0.5f);
        // Half a second into fading in by the name Dark, alpha is near 0.5, so the fade runs for
        // about one second.
        Assert.InRange(cg.alpha, 0.4f, 0.6f);
        Host.Run(0.6f);
        Assert.Equal(1f, cg.alpha);
        f.FadeOut();
        Host.Run(1.1f);
        Assert.Equal(0f, cg.alpha);
        // The preset's in event fires when the fade-in ends, and its out event fires when the
        // later fade-out ends.
        Assert.Equal(new[] { "in", "out" }, log);
        f.FadeOut();
        // A fade-out while already clear warns again, making three.
        Assert.Equal(3, Host.LogEntries.FindAll(e => e.type == LogType.Warning).Count);
    }

    [Fact]
    public void CameraFovWatcher_warns_on_fov_change_with_cooldown()
    {
        Host.Reset();
        var cam = UiParts.New<Camera>();
        cam.fieldOfView = 60f;
        // The null entry in the watched list must be skipped without error.
        Scene.Add<CameraFovWatcher>(w => w.watchedCameras = new[] { cam, null });
        int Warns() => Host.LogEntries.FindAll(e => e.type == LogType.Warning).Count;
        Host.Step();
        // The first frame only records the starting field of view, so no warning is logged.
        Assert.Equal(0, Warns());
        cam.fieldOfView = 70f;
        Host.Step();
        // A change from 60 to 70 warns once.
        Assert.Equal(1, Warns());
        cam.fieldOfView = 80f;
        Host.Step();
        // The change to 80 comes inside the cooldown and is not reported.
        Assert.Equal(1, Warns());
        Host.Run(0.6f);
        cam.fieldOfView = 80.05f;
        Host.Step();
        // No warning follows the 0.6 seconds of waiting, so the change made during the cooldown is
        // not reported late, and the 0.05 step after it is too small to count.
        Assert.Equal(1, Warns());
        cam.fieldOfView = 40f;
        Host.Step();
        // A change to 40 after the cooldown warns again, making two.
        Assert.Equal(2, Warns());
        var lone = Scene.Add<CameraFovWatcher>();
        // A watcher with no cameras assigned disables itself.
        Assert.False(lone.enabled);
    }

    [Fact]
    public void ChildColliderHandFilter_ignores_colliders_of_the_other_hand()
    {
        Host.Reset();
        // Builds a hand whose HandIdentity is on the parent object while its collider sits on a
        // child.
        Collider Hand(HandIdentity.HandType t)
        {
            var h = UiParts.New<HandIdentity>(); h.handType = t;
            var child = new GameObject("finger"); child.transform.SetParent(h.transform);
            return child.AddComponent<SphereCollider>();
        }
        var left = Hand(HandIdentity.HandType.Left); var right = Hand(HandIdentity.HandType.Right);
        // The button object is inactive while its components are added, so the filter starts only
        // once the BoxCollider already exists.
        var go = new GameObject("button"); go.SetActive(false);
        var mine = go.AddComponent<BoxCollider>();
        go.AddComponent<ChildColliderHandFilter>();
        go.SetActive(true);
        Host.Step();
        // With default settings, the left-hand collider is ignored against the button's collider
        // and the right-hand one is not.
        Assert.True(Physics.GetIgnoreCollision(mine, left));
        Assert.False(Physics.GetIgnoreCollision(mine, right));
    }

    [Fact]
    public void CameraMoveWithLabel_moves_camera_directly_or_behind_a_fade()
    {
        Host.Reset();
        var cam = UiParts.New<Camera>();
        var a = new GameObject("Front").transform; a.position = new Vector3(1, 2, 3);
        var b = new GameObject("Side").transform; b.position = new Vector3(-4, 0, 0); b.rotation = Quaternion.Euler(0, 90, 0);
        var label = UiParts.New<TextMeshProUGUI>();
        var m = Scene.Add<CameraMoveWithLabel>(x => { x.moveCamera = cam; x.labelTMP = label; x.useFade = false; x.enableDebugLog = true;
            x.moveTargets = new[] { new CameraMoveTarget { point = a, fieldOfView = 40f }, new CameraMoveTarget { point = b } }; });
        // A move without fade is immediate: the camera takes the target's position and its field
        // of view of 40, and the label shows the target object's name.
        m.MoveToIndex(0);
        Assert.Equal(a.position, cam.transform.position);
        Assert.Equal(40f, cam.fieldOfView);
        Assert.Equal("Front", label.text);
        m.MoveToIndex(7);
        // With debug logging on, index 7 into a two-entry list logs a message containing the
        // checked fragment.
        Assert.Contains(Host.Log, l => l.Contains("範囲外"));
        var img = UiParts.New<Image>();
        m.fadeImage = img; m.useFade = true; m.fadeTime = 1f;
        m.MoveToIndex(1);
        Host.Run(0.3f);
        Assert.Equal("Front", label.text);
        // 0.3 seconds into a move with a one-second fade time, the image is partly dark and the
        // label still reads Front, so the move waits behind the fade.
        Assert.InRange(img.color.a, 0.4f, 0.8f);
        Host.Run(0.8f);
        Assert.Equal("Side", label.text);
        Assert.Equal(b.position, cam.transform.position);
        // By 1.1 seconds the camera sits at Side, the label is updated, and the fade image is
        // clear again.
        Assert.Equal(0f, img.color.a);
    }

    [Fact]
    public void CameraOverlayRenderer_routes_camera_into_raw_image_and_frees_it()
    {
        Host.Reset();
        var cam = UiParts.New<Camera>();
        var img = UiParts.New<RawImage>();
        var r = Scene.Add<CameraOverlayRenderer>(x => { x.overlayCamera = cam; x.overlayImage = img; x.overlayResolution = new Vector2Int(128, 64); });
        Assert.NotNull(cam.targetTexture);
        Assert.Same(cam.targetTexture, img.texture);
        // With a 128 by 64 resolution, the camera renders into a new texture that the RawImage
        // also shows; the texture height comes from the y value, 64.
        Assert.Equal(64, cam.targetTexture.height);
        Object.Destroy(r.gameObject);
        Host.Step();
        // Destroying the object clears the camera's target texture within one frame.
        Assert.Null(cam.targetTexture);
        // Without a camera and image assigned, the renderer disables itself.
        Assert.False(Scene.Add<CameraOverlayRenderer>().enabled);
    }

    [Fact]
    public void CanvasUIUniformAlphaFader_fades_all_graphics_from_zero_to_target()
    {
        Host.Reset();
        // The root stays inactive until targetAlpha and duration are set, so the fader starts with
        // those values.
        var root = new GameObject("Canvas"); root.SetActive(false);
        var img = root.AddComponent<Image>();
        var txt = new GameObject("t").AddComponent<TextMeshProUGUI>(); txt.transform.SetParent(root.transform);
        var f = root.AddComponent<CanvasUIUniformAlphaFader>();
        f.targetAlpha = 0.8f; f.duration = 1f;
        root.SetActive(true);
        Assert.Equal(0f, img.color.a);
        // On enable, every graphic, including the child text, is set to alpha 0.
        Assert.Equal(0f, txt.color.a);
        Host.Run(0.5f);
        // At 0.5 seconds of a one-second fade, alpha is 0.8 × 0.5 = 0.4, inside the allowed range
        // of 0.35 to 0.45.
        Assert.InRange(txt.color.a, 0.35f, 0.45f);
        Host.Run(0.6f);
        Assert.Equal(0.8f, img.color.a, 3);
        // After 1.1 seconds both graphics rest at the target of 0.8.
        Assert.Equal(0.8f, txt.color.a, 3);
    }
}
