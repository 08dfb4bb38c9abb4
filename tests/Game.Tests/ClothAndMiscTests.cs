/*
 * Checks the MagicaCloth helpers, the lip-sync relays, hand visibility, the brush level-up relay,
 * wrinkle rules and a proximity trigger. Cloth objects are built by Cloth, which activates the
 * object last, so components added before activation see a complete setup. HostResetCount and
 * HostParameterChangeCount record how many resets and parameter changes the component under test
 * caused. Each test starts from Host.Reset and steps frames with Host.Step, or spans of time with
 * Host.Run, before asserting.
 */
using System;
using System.Collections.Generic;
using MagicaCloth2;
using Reallusion.Import;
using Reallusion.Import.Utility;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// MagicaCloth guards, lip-sync relays, hand visibility, level-up relay, wrinkle rules.
public class ClothAndMiscTests
{
    /// <summary>
    /// Returns an active cloth, optionally with a child SkinnedMeshRenderer whose mesh runs from
    /// (0,0,0) to (4,4,4), so its vertex bounds are centred at (2,2,2) with size 4.
    /// </summary>
    static MagicaCloth Cloth(string name, bool withSkin = true)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var cloth = go.AddComponent<MagicaCloth>();
        if (withSkin)
        {
            var hair = new GameObject(name + "Hair");
            hair.transform.SetParent(go.transform);
            hair.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(4, 4, 4) } };
        }
        go.SetActive(true);
        return cloth;
    }

    /// <summary>
    /// The true argument also finds renderers on inactive children.
    /// </summary>
    static SkinnedMeshRenderer Skin(Component c) => c.GetComponentInChildren<SkinnedMeshRenderer>(true);

    [Fact]
    public void MagicaClothSwitcher_activates_one_variant_and_resets_it()
    {
        Host.Reset();
        // The null middle variant must be skipped.
        var cloths = new[] { Cloth("A"), null, Cloth("C") };
        var s = Scene.Add<MagicaClothSwitcher>(x => Scene.Set(x, "_clothVariants", cloths));
        s.SwitchCloth(2);
        Assert.False(cloths[0].gameObject.activeSelf);
        Assert.True(cloths[2].gameObject.activeSelf);
        // Switching to 2 deactivates A, activates C and resets C once; C's renderer gets local
        // bounds of size 2, while its mesh bounds keep the vertex centre (2,2,2).
        Assert.Equal(1, cloths[2].HostResetCount);
        Assert.Equal(Vector3.one * 2f, Skin(cloths[2]).localBounds.size);
        Assert.Equal(new Vector3(2, 2, 2), Skin(cloths[2]).sharedMesh.bounds.center);
        // The variant that was switched off is not reset.
        Assert.Equal(0, cloths[0].HostResetCount);
        s.SwitchCloth(9);
        // An index past the end leaves no variant active, C included.
        Assert.False(cloths[2].gameObject.activeSelf);
    }

    [Fact]
    public void MagicaAutoReset_resets_on_enable_and_again_shortly_after()
    {
        Host.Reset();
        var cloth = Cloth("Skirt");
        cloth.gameObject.SetActive(false);
        // The component is added while the object is inactive, so activating it runs its enable
        // step.
        var r = cloth.gameObject.AddComponent<MagicaAutoReset>();
        cloth.gameObject.SetActive(true);
        Assert.Equal(1, cloth.HostResetCount);
        // Enabling resets the cloth once and sets the renderer's local bounds to size 2.
        Assert.Equal(Vector3.one * 2f, Skin(cloth).localBounds.size);
        Host.Run(0.1f);
        // A second reset follows within 0.1 seconds.
        Assert.Equal(2, cloth.HostResetCount);
        r.ExecuteReset();
        // ExecuteReset adds a third reset on demand.
        Assert.Equal(3, cloth.HostResetCount);
    }

    [Fact]
    public void MagicaNaNGuard_recovers_from_NaN_position()
    {
        Host.Reset();
        var cloth = Cloth("Cape");
        cloth.gameObject.SetActive(false);
        cloth.gameObject.AddComponent<MagicaNaNGuard>();
        cloth.transform.localPosition = new Vector3(1, 2, 3);
        cloth.gameObject.SetActive(true);
        Assert.Equal(Vector3.zero, cloth.transform.localPosition);
        // Enabling moves the local position (1,2,3) back to zero and resets the cloth once.
        Assert.Equal(1, cloth.HostResetCount);
        Host.Step();
        // A frame with a finite transform causes no reset.
        Assert.Equal(1, cloth.HostResetCount);
        cloth.transform.localPosition = new Vector3(float.NaN, 0, 0);
        cloth.transform.localRotation = Quaternion.Euler(0, 45, 0);
        Host.Step();
        Assert.Equal(Vector3.zero, cloth.transform.localPosition);
        Assert.Equal(Quaternion.identity, cloth.transform.localRotation);
        // A NaN in the position restores position zero and identity rotation, resets the cloth,
        // and logs the object's name.
        Assert.Equal(2, cloth.HostResetCount);
        Assert.Contains("[Cape] NaN detected in Transform! Forced Reset.", Host.Log);

        var bare = Scene.Add<MagicaNaNGuard>(name: "Bare");
        Assert.False(bare.enabled);
        // On an object without MagicaCloth, the guard disables itself and logs the object's name.
        Assert.Contains("[Bare] MagicaCloth not found on this object!", Host.Log);
    }

    [Fact]
    public void MagicaClothSafetySwitcher_applies_json_presets_after_build()
    {
        Host.Reset();
        var cloth = Cloth("Coat", false);
        // The hard preset sets gravity, damping and collider collision values; mode 2 is read as
        // the Edge value of ColliderCollisionSettings.Mode.
        var hard = new TextAsset("{\"gravity\":9.8,\"damping\":0.3,\"colliderCollisionConstraint\":{\"mode\":2,\"friction\":0.5,\"limitDistance\":0.1}}");
        var sw = Scene.Add<MagicaClothSafetySwitcher>(x => { Scene.Set(x, "targetCloth", cloth); Scene.Set(x, "hardJson", hard); });
        sw.SwitchToHard();
        // Switching before any frame has run changes no parameters.
        Assert.Equal(0, cloth.HostParameterChangeCount);
        Host.Step();
        sw.SwitchToHard();
        var d = cloth.SerializeData;
        Assert.Equal(9.8f, d.gravity);
        Assert.Equal(0.3f, d.damping);
        Assert.Equal(ColliderCollisionSettings.Mode.Edge, d.colliderCollisionConstraint.mode);
        Assert.Equal(0.5f, d.colliderCollisionConstraint.friction);
        // After one frame the JSON values are copied into the cloth's serialized data and one
        // parameter change is reported.
        Assert.Equal(1, cloth.HostParameterChangeCount);
        sw.SwitchToSoft();
        // No soft JSON is assigned, so switching to soft leaves the parameter change count at 1.
        Assert.Equal(1, cloth.HostParameterChangeCount);
        sw.ResetCloth();
        Assert.Equal(1, cloth.HostResetCount);

        var orphan = Scene.Add<MagicaClothSafetySwitcher>(name: "Orphan");
        Assert.False(orphan.enabled);
        // With no target cloth, the switcher disables itself and logs the object's name.
        Assert.Contains("[MagicaClothSafetySwitcher] Target MagicaCloth is not assigned on Orphan.", Host.Log);
    }

    [Fact]
    public void MagicaHierarchyRebooter_reboots_cloths_on_jump_or_snap_back()
    {
        Host.Reset();
        var cloth = Cloth("Hair", false);
        var bone = new GameObject("Bone").transform;
        // Null entries in both the cloth list and the bone list must be skipped.
        Scene.Add<MagicaHierarchyRebooter>(x => { Scene.Set(x, "_clothObjects", new[] { cloth.gameObject, null }); Scene.Set(x, "_monitorBones", new[] { bone, null }); });
        // The first frame records the bone's starting position.
        Host.Step();
        bone.position += Vector3.right * 0.004f;
        Host.Step();
        // A 0.004 m move in one frame stays below the trigger, so there is no reset.
        Assert.Equal(0, cloth.HostResetCount);
        bone.position += Vector3.right * 0.1f;
        Host.Step();
        Assert.False(cloth.gameObject.activeSelf);
        // A 0.1 m jump deactivates the cloth object and warns with the bone name and the distance
        // to four decimals.
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("Bone の 速度超過(0.1000m)"));
        Host.Step();
        Assert.True(cloth.gameObject.activeSelf);
        Assert.True(cloth.enabled);
        Assert.Equal(1, cloth.HostResetCount);
        // On the next frame the cloth object is activated and enabled again, reset once, and a
        // completion line is logged.
        Assert.Contains("<color=cyan>【復旧完了】</color>", Host.Log);

        bone.position += Vector3.right * 0.004f;
        Host.Step();
        bone.position -= Vector3.right * 0.004f;
        Host.Step();
        Host.Step();
        Assert.Equal(2, cloth.HostResetCount);
        // A 0.004 m move followed by the same move back triggers a second reset after one more
        // frame, logged with the value -1.00.
        Assert.Contains(Host.LogEntries, e => e.text.Contains("バインバイン弾け(-1.00)"));
    }

    [Fact]
    public void LipSyncBufferHandler_hands_a_private_copy_to_uLipSync()
    {
        Host.Reset();
        var h = Scene.Add<LipSyncBufferHandler>();
        var lip = h.GetComponent<uLipSync.uLipSync>();
        var samples = new[] { 0.1f, -0.2f, 0.3f, 0.4f };
        h.OnDataReceivedSafe(samples, 2);
        samples[0] = 9f;
        h.OnDataReceivedSafe(new float[0], 1);
        h.OnDataReceivedSafe(null, 1);
        // The received data still match the first call after the caller's array was changed, so
        // the handler passes on a copy; the empty and null arrays are not passed on.
        Assert.Equal(new[] { 0.1f, -0.2f, 0.3f, 0.4f }, lip.HostReceivedData);
        Assert.Equal(2, lip.HostReceivedChannels);
    }

    [Fact]
    public void ULipSyncController_switches_the_lip_sync_component()
    {
        Host.Reset();
        var c = Scene.Add<ULipSyncController>();
        var lip = c.GetComponent<uLipSync.uLipSync>();
        c.DisableLipSync();
        Assert.False(lip.enabled);
        c.ToggleLipSync(true);
        Assert.True(lip.enabled);
        c.ToggleLipSync(false);
        // Turning lip sync off with ToggleLipSync(false) and back on with EnableLipSync leaves it
        // enabled.
        c.EnableLipSync();
        Assert.True(lip.enabled);
    }

    [Fact]
    public void AutoHandVisibilityToggler_toggles_each_hand_and_both()
    {
        Host.Reset();
        var right = new GameObject("Right");
        right.AddComponent<MeshRenderer>();
        var child = new GameObject("Finger");
        child.transform.SetParent(right.transform);
        var finger = child.AddComponent<MeshRenderer>();
        // The finger object is inactive, and the assertions below show the toggler still reaches
        // its renderer.
        child.SetActive(false);
        var left = new GameObject("Left");
        var leftR = left.AddComponent<MeshRenderer>();
        leftR.enabled = false;
        var t = Scene.Add<AutoHandVisibilityToggler>(x => { Scene.Set(x, "rightHandRoot", right); Scene.Set(x, "leftHandRoot", left); });
        int rightToggles = 0;
        t.OnRightHandToggled.AddListener(() => rightToggles++);

        t.ToggleRightHand();
        Assert.False(t.IsRightHandVisible());
        // Hiding the right hand disables the finger renderer too, even though its object is
        // inactive.
        Assert.False(finger.enabled);
        t.ToggleLeftHand();
        // The left hand starts hidden, so toggling it shows it.
        Assert.True(leftR.enabled);
        t.ToggleBothHands();
        Assert.False(t.IsLeftHandVisible());
        t.ToggleBothHands();
        // Starting with the right hand hidden and the left shown, two ToggleBothHands calls in a
        // row end with both hands visible.
        Assert.True(t.IsRightHandVisible() && t.IsLeftHandVisible());
        t.ToggleRightHand();
        Assert.False(t.IsRightHandVisible());
        t.ShowRightHand();
        t.ToggleRightHand();
        Assert.False(t.IsRightHandVisible());
        // Only the three ToggleRightHand calls raised OnRightHandToggled; ToggleBothHands and
        // ShowRightHand did not.
        Assert.Equal(3, rightToggles);
    }

    [Fact]
    public void BrushLevelUpEventRelay_fires_each_level_gained_and_specific_levels()
    {
        Host.Reset();
        // A single tag A with a point cap of 1000 feeds the relay.
        var acc = Scene.Add<MultiTagOverlapPointAccumulatorSimple>(x => x.tagConfigs = new[]
            { new MultiTagOverlapPointAccumulatorSimple.TagPointConfig { targetTag = "A", maxPoint = 1000 } });
        var every = new List<int>();
        var specific = new List<string>();
        // Builds a specific-level event that records its level, with playOnce deciding whether it
        // may fire more than once.
        BrushLevelUpEventRelay.SpecificLevelEvent Spec(int level, bool once)
        {
            var e = new BrushLevelUpEventRelay.SpecificLevelEvent { level = level, playOnce = once, onReached = new UnityEvent() };
            e.onReached.AddListener(() => specific.Add($"L{level}"));
            return e;
        }
        var r = Scene.Add<BrushLevelUpEventRelay>(x =>
        {
            Scene.Set(x, "accumulator", acc);
            Host.Get<UnityEvent<int>>(x, "onEveryLevelUp").AddListener(every.Add);
            // The null entry in the specific list must be skipped.
            Scene.Set(x, "specificLevelEvents", new List<BrushLevelUpEventRelay.SpecificLevelEvent> { Spec(3, true), Spec(4, false), null });
        });
        Host.Step();
        // Without points, no level-up is reported.
        Assert.Empty(every);
        acc.AddPoint("A", 350f);
        Host.Step();
        Assert.Equal(new[] { 2, 3, 4 }, every);
        // 350 points raise the level from 1 to 4 in one step; each gained level, 2, 3 and 4, is
        // reported separately, and the level 3 and level 4 specific events fire.
        Assert.Equal(new[] { "L3", "L4" }, specific);
        r.FireLevelOnce(3);
        r.FireLevelOnce(4);
        // FireLevelOnce(3) does not repeat the play-once level 3 event, while the repeatable level
        // 4 event fires again.
        Assert.Equal(new[] { "L3", "L4", "L4" }, specific);
        r.ResetSpecificOnceFlags();
        // After ResetSpecificOnceFlags, the level 3 event can fire once more.
        r.FireLevelOnce(3);
        r.FireLevelOnce(-2);
        // Every FireLevelOnce call also reaches onEveryLevelUp, and -2 is reported as level 1.
        Assert.Equal(new[] { 2, 3, 4, 3, 4, 3, 1 }, every);
        // Level -2, reported as 1, matches no specific event.
        Assert.Equal(new[] { "L3", "L4", "L4", "L3" }, specific);
    }

    [Fact]
    public void WrinkleRuleSet_takes_weight_from_props_by_rule_name()
    {
        Host.Reset();
        var props = new Dictionary<string, WrinkleProp> { ["brow_raise"] = new WrinkleProp { weight = 0.3f } };
        var set = new WrinkleRuleSet(props, "brow_raise", 0.1f, 0.9f);
        // The weight 0.3 comes from the props entry under the rule name; min and max are the given
        // arguments.
        Assert.Equal(("brow_raise", 0.3f, 0.1f, 0.9f), (set.ruleName, set.weight, set.min, set.max));
        var other = new WrinkleRuleSet(props, "nose");
        // A rule name missing from props gives weight 1, min 0 and max 1.
        Assert.Equal((1f, 0f, 1f), (other.weight, other.min, other.max));
        // A null props dictionary also gives weight 1.
        Assert.Equal(1f, new WrinkleRuleSet(null, "brow_raise").weight);
    }
    /// <summary>
    /// A sits at the origin and B at (1,0,0); each arrival is reported once, and later frames at or
    /// beyond the same point do not repeat it.
    /// </summary>
    [Fact]
    public void ProximityEventTrigger_fires_B_then_A_once_per_arrival()
    {
        Host.Reset();
        var a = new GameObject("A").transform;
        var b = new GameObject("B").transform;
        b.position = new Vector3(1, 0, 0);
        var hand = new GameObject("Hand").transform;
        hand.position = new Vector3(0.3f, 0.5f, 0);
        var log = new List<string>();
        var t = Scene.Add<ProximityEventTrigger>(x =>
        {
            Scene.Set(x, "_pointA", a); Scene.Set(x, "_pointB", b); Scene.Set(x, "_targetTransform", hand);
            x.OnReachedA.AddListener(() => log.Add("A"));
            x.OnReachedB.AddListener(() => log.Add("B"));
        });
        Host.Step();
        hand.position = new Vector3(0.95f, -1, 0);
        Host.Step();
        hand.position = new Vector3(2f, 0, 0);
        Host.Step();
        hand.position = new Vector3(0.5f, 0, 0);
        Host.Step();
        // Across these four positions only one arrival is logged, at B.
        Assert.Equal(new[] { "B" }, log);
        hand.position = new Vector3(-1f, 0, 0);
        Host.Step();
        // Moving to (-1,0,0) is an arrival at A, and the repeated frame there adds nothing.
        Host.Step();
        hand.position = new Vector3(0.9f, 0, 0);
        Host.Step();
        // Returning to (0.9,0,0) is a new arrival at B and logs it again.
        Assert.Equal(new[] { "B", "A", "B" }, log);

        // Without points and a target assigned, the trigger disables itself.
        Assert.False(Scene.Add<ProximityEventTrigger>().enabled);
    }
}
