using System;
using System.Collections.Generic;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// Group fades over shared materials and a blend-shape driven lilToon alpha.
public class MaterialGroupTests
{
    /// <summary>
    /// A null shader name leaves the material without a shader. Otherwise the name is registered
    /// with the host, so the faders can tell lilToon, URP and other shaders apart.
    /// </summary>
    static Material Mat(string shader, string prop, Color c, string name = "Mat")
    {
        var m = new Material(shader == null ? null : Shader.HostRegister(shader)) { name = name };
        m.SetColor(prop, c);
        return m;
    }

    [Fact]
    public void LilToonAlphaFadeGroupController_fades_out_fires_preset_fades_in_and_restores_masks()
    {
        Host.Reset();
        var m1 = Mat(null, "_Color", new Color(1, 0, 0, 0.3f));
        m1.SetColor("_OutlineColor", Color.black);
        m1.SetFloat("_AlphaMask", 0.7f);
        var m2 = Mat(null, "_Color", Color.green);
        var g = Scene.Add<LilToonAlphaFadeGroupController>(x =>
        {
            x.fadeOutDuration = 0.5f; x.delayAfterFadeOut = 0.2f; x.transparentWaitDuration = 0.3f;
            x.fadeInDuration = 0.5f; x.waitBeforeFadeOutAgain = 0.2f; x.enableDebugLog = true;
        });
        var r1 = new GameObject("R1").AddComponent<MeshRenderer>();
        r1.sharedMaterials = new[] { m1, m2 };
        r1.transform.SetParent(g.transform);
        // m2 sits on both renderers, and the logged auto-detected count of 2 shows shared
        // materials are counted once.
        var r2 = new GameObject("R2").AddComponent<MeshRenderer>();
        r2.sharedMaterial = m2;
        r2.transform.SetParent(g.transform);
        int fired = 0;
        g.unityEventPresets.Add(new LilToonAlphaFadeGroupController.UnityEventPreset { presetName = "A", onTransparentDelayEvent = new UnityEvent() });
        g.unityEventPresets.Add(new LilToonAlphaFadeGroupController.UnityEventPreset { presetName = "Vanish", onTransparentDelayEvent = new UnityEvent() });
        g.unityEventPresets[1].onTransparentDelayEvent.AddListener(() => fired++);

        // An unknown name only logs, so Vanish can still start.
        g.PlayPresetByName("Nope");
        g.PlayPresetByName("Vanish");
        Assert.Contains("[LilToonAlphaFadeGroupController] プリセット名 'Nope' が見つかりません。", Host.Log);
        Assert.Contains("[LilToonAlphaFadeGroupController] 自動検出マテリアル数: 2", Host.Log);
        Host.Run(0.25f);
        // This is halfway through the 0.5 s fade-out. The range brackets 0.5, the midpoint of a
        // fade from 1 rather than from 0.3. The fade also zeroes _AlphaMask.
        Assert.InRange(m1.GetColor("_Color").a, 0.3f, 0.7f);
        Assert.Equal(0f, m1.GetFloat("_AlphaMask"));
        // A play request during a fade is refused with a log, and the original timing carries on.
        g.PlayPreset(1);
        Assert.Contains("[LilToonAlphaFadeGroupController] すでにフェード中です", Host.Log);
        Host.Run(0.35f);
        // By 0.6 s the fade-out has ended, outline alpha included. The event waits for the 0.2 s
        // delay and fires at 0.7 s.
        Assert.Equal(0f, m2.GetColor("_Color").a);
        Assert.Equal(0f, m1.GetColor("_OutlineColor").a);
        Assert.Equal(0, fired);
        Host.Run(0.2f);
        Assert.Equal(1, fired);
        // By 1.8 s the 0.3 s wait, the 0.5 s fade-in and the 0.2 s pause (ending at 1.7 s) are all
        // done. Alpha returns to 1, and RGB and the mask are restored.
        Host.Run(1f);
        Assert.Equal(new Color(1, 0, 0, 1), m1.GetColor("_Color"));
        Assert.Equal(0.7f, m1.GetFloat("_AlphaMask"));
        Assert.False(Host.Get<bool>(g, "isFading"));
        g.PlayPreset(5);
        Assert.Contains("[LilToonAlphaFadeGroupController] 指定プリセット番号が不正です", Host.Log);
    }

    [Fact]
    public void LilToonAlphaFadeGroupController_skips_an_empty_material_slot_and_plays_again()
    {
        Host.Reset();
        var m = Mat(null, "_Color", Color.green);
        int fired = 0;
        var g = Scene.Add<LilToonAlphaFadeGroupController>(x =>
        {
            // Five 0.1 s phases make each play last 0.5 s, so every 1 s run finishes before the
            // next play. The null list entry must be skipped.
            x.fadeOutDuration = x.delayAfterFadeOut = x.transparentWaitDuration = x.fadeInDuration = x.waitBeforeFadeOutAgain = 0.1f;
            Scene.Set(x, "materials", new List<Material> { m, null });
        });
        g.unityEventPresets.Add(new LilToonAlphaFadeGroupController.UnityEventPreset { onTransparentDelayEvent = new UnityEvent() });
        g.unityEventPresets[0].onTransparentDelayEvent.AddListener(() => fired++);
        g.PlayPreset(0);
        Host.Run(1f);
        g.PlayPreset(0);
        Host.Run(1f);
        Assert.Equal(2, fired);
        Assert.Equal(Color.green, m.GetColor("_Color"));
    }

    static MaterialBatchAlphaFaderURPAndLilToon Batch(params Material[] mats)
    {
        // Target is a private nested type, so entries are created by reflection and only their
        // material field is set.
        var type = typeof(MaterialBatchAlphaFaderURPAndLilToon).GetNestedType("Target", BindingFlags.NonPublic);
        var arr = Array.CreateInstance(type, mats.Length);
        for (int i = 0; i < mats.Length; i++)
        {
            var t = Activator.CreateInstance(type);
            type.GetField("material").SetValue(t, mats[i]);
            arr.SetValue(t, i);
        }
        return Scene.Add<MaterialBatchAlphaFaderURPAndLilToon>(x =>
        {
            Scene.Set(x, "targets", arr); Scene.Set(x, "waitAfterEvent", 0.2f);
            Scene.Set(x, "fadeInStartAlpha", 0.4f); Scene.Set(x, "enableDebugLogs", true);
        });
    }

    [Fact]
    public void MaterialBatchAlphaFader_runs_out_event_in_sequence_on_lilToon_and_URP()
    {
        Host.Reset();
        var lil = Mat("lilToon/Opaque", "_Color", new Color(1, 0, 0, 0.5f));
        lil.SetColor("_Color2nd", new Color(0, 1, 0, 0.2f));
        var urp = Mat("Universal Render Pipeline/Lit", "_BaseColor", Color.blue);
        urp.SetFloat("_Surface", 0f);
        var other = Mat("Standard", "_Color", new Color(1, 1, 1, 0.3f));
        // lilToon and URP materials are faded, the Standard material is left alone and the null
        // target is skipped.
        var f = Batch(lil, urp, other, null);
        var log = new List<string>();
        f.OnFadeOutComplete.AddListener(() => log.Add("out"));
        f.OnSequenceComplete.AddListener(() => log.Add("done"));
        Assert.False(f.enabled);

        // Starting forces lilToon alpha to 1 and switches URP to a transparent surface before any
        // frame runs.
        f.StartFadeSequence();
        Assert.Equal(1f, lil.GetColor("_Color").a);
        Assert.Equal(1f, urp.GetFloat("_Surface"));
        Assert.True(urp.IsKeywordEnabled("_SURFACE_TYPE_TRANSPARENT"));
        Host.Run(0.25f);
        Assert.InRange(lil.GetColor("_Color2nd").a, 0.4f, 0.6f);
        Host.Run(0.3f);
        Assert.Equal(0f, urp.GetColor("_BaseColor").a);
        Assert.Equal(new[] { "out" }, log);
        Host.Run(0.3f);
        // After the 0.2 s waitAfterEvent, the fade-in starts from 0.4 rather than 0.
        Assert.InRange(lil.GetColor("_Color").a, 0.45f, 0.8f);
        Host.Run(0.5f);
        Assert.Equal(new[] { "out", "done" }, log);
        Assert.Equal(new Color(1, 0, 0, 1), lil.GetColor("_Color"));
        Assert.Equal(0f, urp.GetFloat("_Surface"));
        Assert.False(urp.IsKeywordEnabled("_SURFACE_TYPE_TRANSPARENT"));
        // The URP material returns to opaque with render queue 2000, Unity's geometry queue, and
        // the fader disables itself.
        Assert.Equal(2000, urp.renderQueue);
        Assert.Equal(0.3f, other.GetColor("_Color").a);
        Assert.False(f.enabled);

        f.StartFadeSequence();
        Host.Run(0.2f);
        // Stopping mid-sequence restores the starting alphas, 0.5 and 0.2, not the forced 1.
        f.StopAndRestore();
        Assert.Equal(0.5f, lil.GetColor("_Color").a);
        Assert.Equal(0.2f, lil.GetColor("_Color2nd").a);
        Assert.False(f.enabled);

        var empty = Batch();
        empty.StartFadeSequence();
        Assert.Contains("[MaterialBatchAlphaFaderURPAndLilToon] 有効な対象がありません。targets を設定してください。", Host.Log);
    }

    [Fact]
    public void LilToonColor2ndAlphaSync_follows_blend_shape_weight_with_one_way_latch()
    {
        Host.Reset();
        var mesh = new Mesh();
        mesh.AddBlendShapeFrame("Other", 100, null, null, null);
        mesh.AddBlendShapeFrame("Key", 100, null, null, null);
        var smr = new GameObject("Body").AddComponent<SkinnedMeshRenderer>();
        smr.sharedMesh = mesh;
        smr.SetBlendShapeWeight(1, 40f);
        var mat = Mat(null, "_Color2nd", new Color(0.1f, 0.2f, 0.3f, 1f));
        var seen = new List<float>();
        var s = Scene.Add<LilToonColor2ndAlphaSyncByBlendShapeSimple>(x =>
        {
            Scene.Set(x, "targetSkinnedMesh", smr); Scene.Set(x, "lilToonMaterial", mat);
            Scene.Set(x, "evaluateInterval", 0f);
            Host.Get<UnityEvent<float>>(x, "onAlphaApplied").AddListener(seen.Add);
        });
        // Weight 40 against a 100 maximum gives alpha 0.4 as soon as the component is added. With
        // evaluateInterval 0, every step re-evaluates.
        Assert.Equal(0.4f, mat.GetColor("_Color2nd").a, 4);
        smr.SetBlendShapeWeight(1, 20f);
        Host.Step();
        // One-way mode latches the highest alpha, so lowering the weight changes nothing.
        Assert.Equal(0.4f, mat.GetColor("_Color2nd").a, 4);
        smr.SetBlendShapeWeight(1, 150f);
        Host.Step();
        Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 1f), mat.GetColor("_Color2nd"));
        s.ResetLatched();
        Assert.Equal(0f, mat.GetColor("_Color2nd").a);
        // The event is raised only when alpha changes, so the latched step adds no entry.
        Assert.Equal(new[] { 0.4f, 1f, 0f }, seen);

        Scene.Set(s, "oneWayMode", false);
        s.SetOverrideMaxWeight(200f);
        smr.SetBlendShapeWeight(1, 50f);
        Host.Step();
        // With one-way off and a 200 override, weight 50 gives 50 / 200 = 0.25.
        Assert.Equal(0.25f, mat.GetColor("_Color2nd").a, 4);
        Scene.Set(s, "enableDebugLog", true);
        s.SetBlendShapeName("Nope");
        Host.Step();
        Assert.Contains(Host.Log, l => l == "[BSync] BlendShape 'Nope' が見つかりません（Renderer: Body）");
    }
}
