/*
 * Tests PlayMaker state actions that act on scene objects: hand haptics, trigger colliders on
 * child parts, tag point accumulation, lilToon material properties, blend shapes, an anchor
 * follower and a radial slider. Each test builds objects after Host.Reset and wires actions into
 * an FSM, through FsmBuilder or directly on a PlayMakerFSM. It then advances with Host.Step or
 * Host.Run and checks the targets, the active state name and the captured log. On wraps a
 * GameObject in an FsmOwnerDefault set to SpecifyGameObject, so an action works on that object
 * rather than on the FSM owner.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Michsky.MUIP;
using PlayMakerAutoHandActions;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class PlayMakerObjectActionTests
{
    static FsmOwnerDefault On(GameObject go) => new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = go };

    [Fact]
    public void Haptic_actions_start_pulse_and_stop_the_hand_controller_by_name_and_warn_when_missing()
    {
        Host.Reset();
        var handGo = new GameObject("Hand");
        var ctrl = handGo.AddComponent<Autohand.HandHapticController>();
        // Gives loop pulses a set strength; the count below keeps only entries whose duration and
        // strength equal the single-haptic values.
        ctrl.loopHapticStrength = 0.2f;
        var hand = handGo.GetComponent<Autohand.Hand>();
        // Bare has no haptic controller; the last action points at it to reach the
        // missing-controller warning checked at the end.
        var bare = new GameObject("Bare");
        var pm = new GameObject("Fsm").AddComponent<PlayMakerFSM>();
        // names and acts are parallel arrays: state names[i] runs acts[i].
        string[] names = { "Start", "Pulse", "Pulse2", "Stop", "Missing" };
        FsmStateAction[] acts =
        {
            FsmBuilder.A<HandHapticLoopStartAction>(a => a.gameObject = On(handGo)),
            FsmBuilder.A<HandHapticSingleTriggerAction>(a => a.gameObject = On(handGo)),
            FsmBuilder.A<HandHapticTriggerAction>(a => a.gameObject = On(handGo)),
            FsmBuilder.A<HandHapticLoopStopAction>(a => a.gameObject = On(handGo)),
            FsmBuilder.A<HandHapticTriggerAction>(a => a.gameObject = On(bare)),
        };
        for (int i = 0; i < names.Length; i++) pm.Fsm.AddState(names[i], acts[i]);
        pm.Fsm.AddState("Done");
        // Chains the states on FINISHED: Start → Pulse → Pulse2 → Stop → Missing → Done, so
        // reaching Done after one step means every action finished on entry.
        for (int i = 0; i < names.Length; i++) pm.Fsm.AddTransition(names[i], "FINISHED", i + 1 < names.Length ? names[i + 1] : "Done");
        Host.Step();
        Assert.Equal("Done", pm.ActiveStateName);
        // Pulse and Pulse2 each add one single pulse, giving 2; the Missing action targets Bare
        // and adds nothing to this hand.
        Assert.Equal(2, hand.HostHaptics.FindAll(h => h.duration == ctrl.singleHapticDuration && h.strength == ctrl.singleHapticStrength).Count);
        // isLooping is private and read through Host.Get; the Stop action must have cleared it.
        Assert.False(Host.Get<bool>(ctrl, "isLooping"));
        // Any loop pulses sent between Start and Stop are counted here; 0.2 s later the count must
        // be unchanged, so no loop is still sending.
        int loopPulses = hand.HostHaptics.Count;
        Host.Run(0.2f);
        Assert.Equal(loopPulses, hand.HostHaptics.Count);
        // The Start action logs this exact text when the call succeeds.
        Assert.Contains("[HandHapticLoopStartAction] StartHapticLoop 呼び出し成功", Host.Log);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.StartsWith("[HandHapticTriggerAction]"));
    }

    [Fact]
    public void MultiChildColliderTriggerEvent_sends_its_event_when_a_tagged_body_enters_any_child_collider()
    {
        Host.Reset();
        var parent = new GameObject("Body");
        var arm = new GameObject("Arm");
        arm.transform.SetParent(parent.transform);
        // Arm and leg sit 5 units to either side of the parent, so a body moved onto the leg
        // touches the leg's box and not the arm's.
        arm.transform.position = new Vector3(5, 0, 0);
        var leg = new GameObject("Leg");
        leg.transform.SetParent(parent.transform);
        leg.transform.position = new Vector3(-5, 0, 0);
        foreach (var part in new[] { arm, leg }) part.AddComponent<BoxCollider>().isTrigger = true;
        var knee = leg.AddComponent<BoxCollider>();   // a second collider on the leg, out of reach
        knee.isTrigger = true;
        // Centered 20 units below the leg, this box stays clear of a body placed at the leg's
        // position.
        knee.center = new Vector3(0, -20, 0);
        // Each mover has a box and a kinematic rigidbody and starts at y = 50, away from every
        // collider on the body.
        GameObject Mover(string tag)
        {
            var m = new GameObject(tag) { tag = tag };
            m.AddComponent<BoxCollider>();
            m.AddComponent<Rigidbody>().isKinematic = true;
            m.transform.position = new Vector3(0, 50, 0);
            return m;
        }
        var hand = Mover("Player");
        var other = Mover("Enemy");
        var act = FsmBuilder.A<MultiChildColliderTriggerEvent>(a => { a.parentObject = parent; a.collideTag = "Player"; a.sendEvent = new FsmEvent("TOUCH"); a.storeCollider = new FsmGameObject(); });
        // The assertions expect this FSM to wait in Run until the TOUCH event moves it to the
        // TOUCH state.
        var pm = FsmBuilder.Make(null, "TOUCH", act);
        pm.Fsm.AddTransition("TOUCH", "TOUCH", "Done");   // a second event would leave TOUCH
        Host.Step();
        // Enemy does not match collideTag, so touching the leg must leave the FSM in Run.
        other.transform.position = leg.transform.position;
        Host.Run(0.1f);
        Assert.Equal("Run", pm.ActiveStateName);
        hand.transform.position = leg.transform.position;
        Host.Run(0.1f);
        Assert.Equal("TOUCH", pm.ActiveStateName);
        // storeCollider holds the entering Player object itself.
        Assert.Same(hand, act.storeCollider.Value);
    }

    [Fact]
    public void PM_AddPointToTag_adds_points_to_the_accumulator_tag_sends_its_event_and_logs_a_missing_one()
    {
        Host.Reset();
        int maxed = 0;
        var acc = Scene.Add<MultiTagOverlapPointAccumulator>(s =>
        {
            // Starts at 90, so a single add of 15 crosses the top.
            s.tagConfigs.Add(new MultiTagOverlapPointAccumulator.TagPointConfig { targetTag = "Breast", currentPoint = 90f, onMaxPointReached = new UnityEvent() });
            s.tagConfigs[0].onMaxPointReached.AddListener(() => maxed++);
        });
        var act = FsmBuilder.A<PM_AddPointToTag>(a => { a.targetTag = "Breast"; a.addValue = 15f; a.onPointAdded = new FsmEvent("ADDED"); });
        var pm = FsmBuilder.Make(acc.gameObject, "ADDED", act);
        // This FSM has no owner, so the action finds no accumulator; it logs the error checked
        // below and still finishes to Done. No onPointAdded event is set here.
        var lost = FsmBuilder.Make(null, "ADDED", FsmBuilder.A<PM_AddPointToTag>(a => { a.targetTag = "Breast"; a.addValue = 5f; }));
        Host.Step();
        // 90 + 15 = 105 is reported as 100, and the max-reached listener runs once.
        Assert.Equal(100f, acc.GetCurrentPoint("Breast"));
        Assert.Equal(1, maxed);
        Assert.Equal("ADDED", pm.ActiveStateName);
        Assert.Equal("Done", lost.ActiveStateName);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Error && e.text.Contains("MultiTagOverlapPointAccumulator が見つかりません"));
    }

    [Fact]
    public void PM_ChangeLilToonShadowMask_sets_the_mask_on_the_given_material_first_else_on_the_renderer()
    {
        Host.Reset();
        var tex = new Texture2D(4, 4);
        // Two separate lilToon materials show which one each action writes to.
        Material rendererMat = new Material(Shader.Find("lilToon")), directMat = new Material(Shader.Find("lilToon"));
        var body = new GameObject("Body");
        body.AddComponent<MeshRenderer>().sharedMaterial = rendererMat;
        // All three actions run in one state, in order. With targetMaterial set, the texture goes
        // to directMat; without it, to the renderer's sharedMaterial. With no texture, only the
        // message below is logged.
        var pm = FsmBuilder.Make(null, null,
            FsmBuilder.A<PM_ChangeLilToonShadowMask>(a => { a.targetObject = On(body); a.targetMaterial = directMat; a.newShadowMaskTexture = tex; }),
            FsmBuilder.A<PM_ChangeLilToonShadowMask>(a => { a.targetObject = On(body); a.newShadowMaskTexture = tex; }),
            FsmBuilder.A<PM_ChangeLilToonShadowMask>(a => { a.targetObject = On(body); }));
        Host.Step();
        Assert.Same(tex, directMat.GetTexture("_ShadowMaskTex"));
        Assert.Same(tex, rendererMat.GetTexture("_ShadowMaskTex"));
        // The action that has no texture still lets the state finish.
        Assert.Equal("Done", pm.ActiveStateName);
        Assert.Contains("[PM_ChangeLilToonShadowMask] newShadowMaskTextureが未設定です。", Host.Log);
    }

    [Fact]
    public void SetBlendShapeWeightAction_drives_a_named_shape_through_the_controller_every_frame()
    {
        Host.Reset();
        var mesh = new Mesh();
        // Smile is shape index 0 and Blink is index 1; the weight checks below read them by index.
        mesh.AddBlendShapeFrame("Smile", 100f, null, null, null);
        mesh.AddBlendShapeFrame("Blink", 100f, null, null, null);
        var face = new GameObject("Face");
        // Face stays inactive while its renderer, controller and FSM are set up, and is activated
        // once all are in place.
        face.SetActive(false);
        var smr = face.AddComponent<SkinnedMeshRenderer>();
        smr.sharedMesh = mesh;
        face.AddComponent<BlendShapeController>().blendShapeControls = new[]
        {
            new BlendShapeController.BlendShapeControl { name = "Smile" },
            new BlendShapeController.BlendShapeControl { name = "Blink" },
        };
        var act = FsmBuilder.A<SetBlendShapeWeightAction>(a => { a.blendShapeName = "Blink"; a.weight = 70f; a.everyFrame = true; });
        FsmBuilder.Make(face, null, act);
        face.SetActive(true);
        Host.Step();
        Assert.Equal(70f, smr.GetBlendShapeWeight(1));
        // Changing the FsmFloat after the first step shows everyFrame applying the new weight on
        // the next step.
        act.weight.Value = 30f;
        Host.Step();
        Assert.Equal(30f, smr.GetBlendShapeWeight(1));
        // Only Blink is driven; Smile keeps its weight of 0.
        Assert.Equal(0f, smr.GetBlendShapeWeight(0));
    }

    [Fact]
    public void SetFollowParentAnchorSettings_retargets_the_follower_with_offset_scale_and_rotation()
    {
        Host.Reset();
        var anchor = new GameObject("Anchor");
        anchor.transform.position = new Vector3(1, 2, 3);
        var follower = Scene.Add<FollowParentAnchor>();
        var pm = FsmBuilder.Make(follower.gameObject, null, FsmBuilder.A<SetFollowParentAnchorSettings>(a =>
        {
            a.newAnchor = anchor;
            a.newOffset = new Vector3(0, 1, 0);
            a.newScale = Vector3.one * 2f;
            a.newRotation = new Vector3(0, 90, 0);
        }));
        Host.Step();
        Assert.Equal("Done", pm.ActiveStateName);
        // Anchor (1,2,3) plus offset (0,1,0) gives (1,3,3). A 90° yaw leaves a y offset unchanged,
        // so this check holds whether or not the offset is rotated.
        Assert.Equal(new Vector3(1, 3, 3), follower.transform.position);
        Assert.Equal(Vector3.one * 2f, follower.transform.localScale);
        // Compared by angle within 0.01° to allow for float error.
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), follower.transform.rotation) < 0.01f);
    }

    [Fact]
    public void SetLilToonMainColor2ndTransparency_replaces_only_the_clamped_alpha_of_Color2nd()
    {
        Host.Reset();
        var mat = new Material(Shader.Find("lilToon"));
        mat.SetColor("_Color2nd", new Color(0.2f, 0.4f, 0.6f, 1f));
        var body = new GameObject("Body");
        body.AddComponent<MeshRenderer>().sharedMaterial = mat;
        // No object is named, so the action works on the FSM owner, Body, and on its renderer's
        // material.
        var act = FsmBuilder.A<SetLilToonMainColor2ndTransparency>(a => { a.transparency = 0.3f; a.everyFrame = true; });
        FsmBuilder.Make(body, null, act);
        Host.Step();
        // RGB stays 0.2, 0.4, 0.6; only alpha becomes 0.3.
        Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 0.3f), mat.GetColor("_Color2nd"));
        // 1.7 is outside 0..1; the next step writes it clamped to 1.
        act.transparency.Value = 1.7f;
        Host.Step();
        Assert.Equal(1f, mat.GetColor("_Color2nd").a);
    }

    [Fact]
    public void SetRadialSliderValue_sets_once_and_finishes_or_each_frame_and_logs_a_missing_slider()
    {
        Host.Reset();
        var slider = new GameObject("Dial").AddComponent<RadialSlider>();
        // 150 asks for more than the slider holds; the first check reads back 100.
        var act = FsmBuilder.A<SetRadialSliderValue>(a => { a.value = 150f; a.everyFrame = true; });
        var pm = FsmBuilder.Make(slider.gameObject, null, act);
        var single = new GameObject("Dial1").AddComponent<RadialSlider>();
        // Without everyFrame, this action sets 42 once and its FSM finishes to Done.
        var once = FsmBuilder.Make(single.gameObject, null, FsmBuilder.A<SetRadialSliderValue>(a => a.value = 42f));
        // No owner means no RadialSlider: the action logs the missing-component message and
        // finishes.
        var lost = FsmBuilder.Make(null, null, FsmBuilder.A<SetRadialSliderValue>());
        Host.Step();
        Assert.Equal(100f, slider.SliderValueRaw);
        act.value.Value = 40f;
        Host.Step();
        Assert.Equal(40f, slider.SliderValueRaw);
        // The everyFrame FSM keeps running in Run.
        Assert.Equal("Run", pm.ActiveStateName);
        Assert.Equal(42f, single.SliderValueRaw);
        Assert.Equal("Done", once.ActiveStateName);
        Assert.Equal("Done", lost.ActiveStateName);
        Assert.Contains("Missing RadialSlider component on Owner", Host.Log);
    }
}
