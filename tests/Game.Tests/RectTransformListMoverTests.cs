/*
 * Tests two RectTransform pose-list movers and two UI toggles on the StandIn host. The movers hold
 * named poses, apply a default pose by name or index on the first step, and take moves by name,
 * index or UnityEvent. One toggle flips target objects when a hand inside a trigger area presses
 * its action. The other shows and hides a canvas's graphics and renderers while remembering their
 * previous look.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RectTransformListMoverTests
{
    /// <summary>
    /// Compares by distance, so float error in local positions doesn't fail the check.
    /// </summary>
    static void Near(Vector3 want, Vector3 got) => Assert.True((want - got).magnitude < 1e-3f, $"{want} vs {got}");

    [Fact]
    public void RectTransformLocalPoseListMover_applies_named_or_indexed_poses()
    {
        Host.Reset();
        var m = Scene.Add<RectTransformLocalPoseListMover>(c =>
        {
            c.targetPoses.Add(new RectTransformLocalPoseListMover.NamedRectLocalPose { name = "Up", localPosition = new Vector3(0, 10, 0), localEulerAngles = new Vector3(0, 0, 45) });
            c.targetPoses.Add(new RectTransformLocalPoseListMover.NamedRectLocalPose { name = "Side", localPosition = new Vector3(5, 0, 0), applyRotation = false });
            // defaultMode Name with defaultName "Side" picks the second pose on the first step.
            c.defaultMode = RectTransformLocalPoseListMover.DefaultSelectMode.Name; c.defaultName = "Side";
        });
        var rt = m.GetComponent<RectTransform>();
        Host.Step();
        Near(new Vector3(5, 0, 0), rt.localPosition);
        m.onMoveToIndex.Invoke(0);
        // The UnityEvent reaches the same move as MoveToByIndex and applies pose 0 with its 45° z.
        Near(new Vector3(0, 10, 0), rt.localPosition);
        m.MoveToByName("Side");
        // Index 9 is past the list and is ignored, leaving "Side". Side has applyRotation off, so
        // z keeps the 45 from "Up".
        m.MoveToByIndex(9);
        Near(new Vector3(5, 0, 0), rt.localPosition);
        Assert.Equal(45f, rt.localEulerAngles.z, 2);
        m.AddCurrentPoseToList();
        // The appended pose is named from its index, so the third entry becomes "Pose_2".
        Assert.Equal("Pose_2", m.targetPoses[2].name);
        m.enabled = false;
        // A disabled mover ignores move requests.
        m.MoveToByIndex(0);
        Near(new Vector3(5, 0, 0), rt.localPosition);
    }

    [Fact]
    public void RectTransformPositionListMover_sets_anchored_position_and_z_rotation()
    {
        Host.Reset();
        var m = Scene.Add<RectTransformPositionListMover>(c =>
        {
            c.targetPoses.Add(new RectTransformPositionListMover.NamedRectPose { name = "A", anchoredPosition = new Vector2(10, 20), rotationZ = 90 });
            c.targetPoses.Add(new RectTransformPositionListMover.NamedRectPose { name = "B", anchoredPosition = new Vector2(-5, 0), applyRotation = false });
            // defaultIndex 0 applies pose A on the first step.
            c.defaultMode = RectTransformPositionListMover.DefaultSelectMode.Index; c.defaultIndex = 0;
            c.logLevel = RectTransformPositionListMover.LogLevel.Error;
        });
        var rt = m.GetComponent<RectTransform>();
        Host.Step();
        Assert.Equal(new Vector2(10, 20), rt.anchoredPosition);
        Assert.Equal(90f, rt.localEulerAngles.z, 2);
        m.onMoveToName.Invoke("B");
        Assert.Equal(new Vector2(-5, 0), rt.anchoredPosition);
        // B has applyRotation off, so the 90° from A remains.
        Assert.Equal(90f, rt.localEulerAngles.z, 2);
        m.MoveToByName("Nope");
        // Even with logLevel Error, an unknown name is expected to log a warning that names it.
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("Nope"));
        m.SetRotationZ(30f);
        Assert.Equal(30f, rt.localEulerAngles.z, 2);
    }
}

public class UiToggleTests
{
    [Fact]
    public void VR_SimpleToggleManager_toggles_areas_holding_the_pressing_hand()
    {
        Host.Reset();
        GameObject objL = new GameObject("L"), objR = new GameObject("R");
        // Each area is a trigger box at the given x that filters one hand and toggles one target
        // through SetActive.
        HandAreaSimpleToggle Area(HandAreaSimpleToggle.HandFilter f, GameObject target, float x) => Scene.Add<HandAreaSimpleToggle>(c =>
        {
            c.transform.position = new Vector3(x, 0, 0);
            c.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            c.targetHands = f; c.targetObjects = new[] { target }; c.useRendererToggle = false;
        });
        var aL = Area(HandAreaSimpleToggle.HandFilter.Left, objL, 0);
        var aR = Area(HandAreaSimpleToggle.HandFilter.Right, objR, 5);
        // The hand is tagged Hand_Trigger, marked Left, and sits at the origin inside the left
        // area only.
        var hand = new GameObject("LeftHand") { tag = "Hand_Trigger" };
        hand.AddComponent<HandIdentity>().handType = HandIdentity.HandType.Left;
        hand.AddComponent<SphereCollider>();
        hand.AddComponent<Rigidbody>().isKinematic = true;
        var rl = InputRefs.Ref(out var left);
        var rr = InputRefs.Ref(out var right);
        // The null entry in the list must be tolerated.
        Scene.Add<VR_SimpleToggleManager>(c => { c.simpleToggles = new[] { aL, null, aR }; c.leftToggleAction = rl; c.rightToggleAction = rr; });
        Host.Step(); Host.Step();
        Assert.True(aL.IsHandInside(HandIdentity.HandType.Left));
        left.HostPress(); left.HostRelease();
        // The first left press turned objL off. An immediate second press is ignored, so objL
        // stays off.
        Assert.False(objL.activeSelf);
        left.HostPress(); left.HostRelease();
        Assert.False(objL.activeSelf);
        Host.Run(0.2f);
        // The right action finds no right hand in the right area, so objR stays active.
        right.HostPress(); right.HostRelease();
        Host.Run(0.2f);
        left.HostPress(); left.HostRelease();
        // After another 0.4 s a left press is accepted again and turns objL back on.
        Assert.True(objL.activeSelf);
        Assert.True(objR.activeSelf);
    }

    [Fact]
    public void CanvasAppearanceToggler_hides_and_restores_graphics_and_renderers()
    {
        Host.Reset();
        var r = InputRefs.Ref(out var a);
        Image img = null; MeshRenderer mr = null;
        int shown = 0, hidden = 0;
        var t = Scene.Add<CanvasAppearanceToggler>(c =>
        {
            c.gameObject.AddComponent<Canvas>();
            img = new GameObject("Img").AddComponent<Image>();
            img.transform.SetParent(c.transform);
            img.canvasRenderer.SetAlpha(0.8f);
            mr = new GameObject("Mesh").AddComponent<MeshRenderer>();
            mr.transform.SetParent(c.transform);
            // startHidden makes the toggler hide at once, zeroing the image alpha and disabling
            // the renderer.
            Scene.Set(c, "toggleAction", r); Scene.Set(c, "startHidden", true);
            c.onShown.AddListener(() => shown++); c.onHidden.AddListener(() => hidden++);
        });
        Assert.Equal(0f, img.canvasRenderer.GetAlpha());
        Assert.False(mr.enabled);
        a.HostPress(); a.HostRelease();
        // Showing restores the alpha the image had before hiding, 0.8.
        Assert.Equal(0.8f, img.canvasRenderer.GetAlpha());
        Assert.True(mr.enabled);
        // With useGraphicEnabledInstead, the image is hidden by disabling it rather than by alpha.
        Host.Set(t, "useGraphicEnabledInstead", true);
        t.Hide(); t.Hide();
        Assert.False(img.enabled);
        t.Show();
        Assert.True(img.enabled && mr.enabled);
        // hidden counts the start hide plus both Hide calls, 3, so a repeated Hide still fires.
        // shown counts the press and Show, 2.
        Assert.Equal((2, 3), (shown, hidden));
    }

    [Fact]
    public void CanvasAppearanceToggler_shows_the_old_look_after_a_cache_refresh_while_hidden()
    {
        Host.Reset();
        Image img = null;
        var t = Scene.Add<CanvasAppearanceToggler>(c =>
        {
            c.gameObject.AddComponent<Canvas>();
            img = new GameObject("Img").AddComponent<Image>();
            img.transform.SetParent(c.transform);
            img.canvasRenderer.SetAlpha(0.8f);
        });
        t.Hide();
        // Refreshing while hidden must not record the hidden alpha 0, so Show brings back 0.8.
        t.RefreshCache();
        t.Show();
        Assert.Equal(0.8f, img.canvasRenderer.GetAlpha());
    }
}
