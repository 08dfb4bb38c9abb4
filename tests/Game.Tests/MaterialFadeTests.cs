/*
 * Tests renderer-side fades and switches on lilToon and URP-style materials. Results are read from
 * the material itself or from the renderer's MaterialPropertyBlock. The helpers build a renderer
 * with one shared material and attach the component while the object is inactive, so setup runs
 * before it enables. They also copy back the current property block. Timed effects advance with
 * Host.Run and are compared with Near at a 0.02 tolerance. Several tests also check that the
 * shared material is left alone and that disabling or destroying a component undoes its writes.
 */
using System;
using StandIn;
using UnityEngine;
using Xunit;

// lilToon / URP material fades, alpha and emission switches.
public class MaterialFadeTests
{
    /// <summary>
    /// The shader defaults to null, which is enough when only one colour property matters to the
    /// test.
    /// </summary>
    static Material Mat(string prop, Color c, Shader shader = null, string name = "Mat")
    {
        var m = new Material(shader) { name = name };
        m.SetColor(prop, c);
        return m;
    }

    /// <summary>
    /// The GameObject stays inactive while the renderer, the component and setup are added, so the
    /// component's enable-time code first runs on SetActive(true) with the configured fields.
    /// </summary>
    static T OnRenderer<T>(Material m, Action<T> setup = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.AddComponent<MeshRenderer>().sharedMaterial = m;
        var c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    static MaterialPropertyBlock Block(Component c)
    {
        // A fresh block is filled from the renderer on each call, so every read sees the latest
        // writes.
        var b = new MaterialPropertyBlock();
        c.GetComponent<Renderer>().GetPropertyBlock(b);
        return b;
    }

    static void Near(float want, float got, float tol = 0.02f) => Assert.True(Math.Abs(want - got) <= tol, $"{want} vs {got}");

    [Fact]
    public void LilToonAlphaAdjuster_writes_clamped_mask_value_on_lilToon_only()
    {
        Host.Reset();
        var mat = new Material(Shader.HostRegister("lilToon"));
        // alphaValue 0.3 is written through at start, and SetAlphaValue(2) is then clamped to 1.
        var a = Scene.Add<LilToonAlphaAdjuster>(x => { Scene.Set(x, "targetMaterial", mat); Scene.Set(x, "alphaValue", 0.3f); });
        Assert.Equal(0.3f, mat.GetFloat("_AlphaMaskValue"));
        a.SetAlphaValue(2f);
        Assert.Equal(1f, mat.GetFloat("_AlphaMaskValue"));

        // A material on another shader gets no _AlphaMaskValue, and the fixed message is logged.
        var other = new Material(Shader.HostRegister("Standard"));
        Scene.Add<LilToonAlphaAdjuster>(x => Scene.Set(x, "targetMaterial", other));
        Assert.False(other.HasProperty("_AlphaMaskValue"));
        Assert.Contains("Target material is not set or is not using lilToon shader.", Host.Log);
    }

    [Fact]
    public void PrefabTransparencyControllerLiltoon_pingpongs_alpha_on_material_instances()
    {
        Host.Reset();
        // Only this material's shader registers _Cutoff and _TransparentMode; the plain red one
        // doesn't.
        var shared = Mat("_Color", Color.white, Shader.HostRegister("lilToon", "_Cutoff", "_TransparentMode"));
        var plain = Mat("_Color", Color.red);
        // minAlpha 0.2 is the bottom of the swing, and renderers parented after the component is
        // added are still reached once time runs.
        var root = Scene.Add<PrefabTransparencyControllerLiltoon>(x => Scene.Set(x, "minAlpha", 0.2f));
        var r1 = new GameObject("A").AddComponent<MeshRenderer>();
        var r2 = new GameObject("B").AddComponent<MeshRenderer>();
        r1.sharedMaterial = shared; r2.sharedMaterial = plain;
        r1.transform.SetParent(root.transform); r2.transform.SetParent(root.transform);
        Host.Run(0.5f);
        // Both readings fit 0.2 + 0.8 × PingPong(t, 1): t = 0.5 gives 0.6, and t = 1.3 gives 0.2 +
        // 0.8 × 0.7 = 0.76.
        Near(0.6f, r1.sharedMaterial.GetColor("_Color").a);
        Near(0.6f, r2.sharedMaterial.GetColor("_Color").a);
        // The original shared asset keeps alpha 1, so each renderer now holds its own material
        // instance.
        Assert.Equal(1f, shared.GetColor("_Color").a);
        // The cutout and transparent-mode values are written only where the shader has those
        // properties.
        Assert.Equal(0.001f, r1.sharedMaterial.GetFloat("_Cutoff"));
        Assert.Equal(2f, r1.sharedMaterial.GetFloat("_TransparentMode"));
        Assert.False(r2.sharedMaterial.HasProperty("_Cutoff"));
        Host.Run(0.8f);
        Near(0.76f, r1.sharedMaterial.GetColor("_Color").a);
    }

    [Fact]
    public void SetColor2ndAlphaZeroOnEnable_puts_transparent_color_in_block_and_clears_it()
    {
        Host.Reset();
        var go = new GameObject("Cloth");
        go.SetActive(false);
        var r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = Mat("_Color2nd", new Color(0.1f, 0.2f, 0.3f, 1f));
        var pre = new MaterialPropertyBlock();
        // An unrelated _Foo in the block is set first to show the component adds to the existing
        // block rather than replacing it.
        pre.SetFloat("_Foo", 3f);
        r.SetPropertyBlock(pre);
        go.AddComponent<SetColor2ndAlphaZeroOnEnable>();
        go.SetActive(true);
        // The block colour keeps the material's RGB with alpha 0, while the shared material keeps
        // alpha 1.
        Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 0f), Block(r).GetColor("_Color2nd"));
        Assert.Equal(3f, Block(r).GetFloat("_Foo"));
        Assert.Equal(1f, r.sharedMaterial.GetColor("_Color2nd").a);
        // A renderer with no material still enables, and nothing is found under _Color2nd
        // afterwards.
        Assert.Null(Block(OnRenderer<SetColor2ndAlphaZeroOnEnable>(null)).GetTexture("_Color2nd"));
        // Disabling clears the whole block, so _Foo is lost along with _Color2nd.
        go.SetActive(false);
        Assert.Equal(default(Color), Block(r).GetColor("_Color2nd"));
        Assert.Equal(0f, Block(r).GetFloat("_Foo"));
    }

    [Fact]
    public void lilToonFader_fades_alpha_and_emission_in_over_duration()
    {
        Host.Reset();
        var mat = Mat("_Color", new Color(1, 0.5f, 0.5f, 1));
        mat.SetColor("_EmissionColor", new Color(1, 1, 1, 0.7f));
        // The fade runs over 1 s to main alpha 0.8 and emission intensity 0.5, and the emission
        // colour starts at RGB 1 with alpha 0.7.
        var f = OnRenderer<lilToonFader>(mat, x => Scene.Set(x, "_settings", new lilToonFader.FadeSettings { duration = 1f, targetMainAlpha = 0.8f, targetEmissionIntensity = 0.5f }));
        // On enable the block's main alpha starts from 0.
        Assert.Equal(0f, Block(f).GetColor("_Color").a);
        Host.Run(0.5f);
        // Halfway, alpha is 0.8 × 0.5 = 0.4 and emission red is 1 × 0.5 × 0.5 = 0.25.
        Near(0.4f, Block(f).GetColor("_Color").a);
        Near(0.25f, Block(f).GetColor("_EmissionColor").r);
        Host.Run(1f);
        // At the end the main RGB is the material's and the alpha is the target, emission RGB is
        // scaled to 0.5 with its 0.7 alpha untouched, and the material itself keeps alpha 1.
        Assert.Equal(new Color(1, 0.5f, 0.5f, 0.8f), Block(f).GetColor("_Color"));
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.7f), Block(f).GetColor("_EmissionColor"));
        Assert.Equal(1f, mat.GetColor("_Color").a);
        f.gameObject.SetActive(false);
        // Re-enabling restarts from alpha 0.
        f.gameObject.SetActive(true);
        Assert.Equal(0f, Block(f).GetColor("_Color").a);
    }

    [Fact]
    public void LiquidFadeOut_fades_after_delay_hides_renderer_and_restores_on_disable()
    {
        Host.Reset();
        int done = 0;
        // _BaseColor (0, 0, 1, 0.8) is the property this component requires.
        var f = OnRenderer<LiquidFadeOut>(Mat("_BaseColor", new Color(0, 0, 1, 0.8f)), x =>
        {
            Scene.Set(x, "delayBeforeFade", 0.2f); Scene.Set(x, "fadeDuration", 0.5f);
            Host.Get<UnityEngine.Events.UnityEvent>(x, "onFadeOutComplete").AddListener(() => done++);
        });
        var r = f.GetComponent<Renderer>();
        f.StartFadeOut();
        Host.Run(0.15f);
        // At 0.15 s the 0.2 s delay hasn't passed, and blue still reads 0 rather than 1, so
        // nothing is in the block yet.
        Assert.Equal(0f, Block(f).GetColor("_BaseColor").b);
        Host.Run(0.3f);
        // At 0.45 s the fade is 0.25 s into its 0.5 s, so alpha lies between the ends.
        var mid = Block(f).GetColor("_BaseColor").a;
        Assert.InRange(mid, 0.1f, 0.7f);
        Host.Run(0.5f);
        // By 0.95 s alpha is 0, the renderer is hidden and onFadeOutComplete has fired once.
        Assert.Equal(0f, Block(f).GetColor("_BaseColor").a);
        Assert.False(r.enabled);
        Assert.Equal(1, done);
        f.enabled = false;
        // Disabling shows the renderer again and puts back the material's 0.8 alpha.
        Assert.True(r.enabled);
        Assert.Equal(0.8f, Block(f).GetColor("_BaseColor").a);
        f.enabled = true;            // a listener restarts the fade; disabling still stops that one
        Host.Get<UnityEngine.Events.UnityEvent>(f, "onFadeOutComplete").AddListener(() => { if (done == 2) f.StartFadeOut(); });
        f.StartFadeOut();
        Host.Run(0.8f);
        // When done reached 2 the listener started another fade, and disabling stops it, so the
        // renderer stays shown.
        f.enabled = false;
        Host.Run(0.8f);
        Assert.True(r.enabled);

        // Without a _BaseColor property the component disables itself and logs the fixed message.
        var bad = OnRenderer<LiquidFadeOut>(Mat("_Color", Color.white));
        Assert.False(bad.enabled);
        Assert.Contains("Material or _BaseColor property missing on LiquidFadeOut", Host.Log);
    }

    [Fact]
    public void LilToonParticleFader_fades_then_fires_and_deactivates()
    {
        Host.Reset();
        int done = 0;
        var f = OnRenderer<LilToonParticleFader>(Mat("_Color", new Color(1, 1, 1, 0.8f)), x =>
        {
            Scene.Set(x, "fadeDuration", 0.6f);
            Host.Get<UnityEngine.Events.UnityEvent>(x, "onFadeComplete").AddListener(() => done++);
        });
        // The component starts disabled and only runs after StartFade.
        Assert.False(f.enabled);
        f.StartFade();
        Host.Run(0.3f);
        // Halfway through the 0.6 s fade, alpha is 0.8 × 0.5 = 0.4.
        Near(0.4f, Block(f).GetColor("_Color").a);
        Host.Run(0.4f);
        Assert.Equal(0f, Block(f).GetColor("_Color").a);
        Assert.Equal(1, done);
        // After 0.7 s alpha is 0, onFadeComplete has fired once and the GameObject is deactivated.
        Assert.False(f.gameObject.activeSelf);
    }

    [Fact]
    public void LiltoonFadeInOut02_fades_in_on_enable_and_reverses_from_current_alpha()
    {
        Host.Reset();
        var f = OnRenderer<LiltoonFadeInOut02>(Mat("_Color", new Color(1, 1, 1, 0.8f)), x => Scene.Set(x, "targetAlphaByEvent", 0.25f));
        // _AlphaScale starts at 0 on enable.
        Assert.Equal(0f, Block(f).GetFloat("_AlphaScale"));
        Host.Run(0.5f);
        // After 0.5 s it reads 0.5, and _Color alpha follows as 0.8 × 0.5 = 0.4.
        Near(0.5f, Block(f).GetFloat("_AlphaScale"));
        Near(0.4f, Block(f).GetColor("_Color").a);
        // The fade-out starts from the current 0.5 rather than from 1, and reads 0.375 after 0.25
        // s.
        f.StartFadeOut();
        Host.Run(0.25f);
        Near(0.375f, Block(f).GetFloat("_AlphaScale"));
        f.FadeToAlphaByEvent();
        Host.Run(1.1f);
        // The event fade rests at targetAlphaByEvent 0.25, with _Color alpha 0.8 × 0.25 = 0.2.
        Assert.Equal(0.25f, Block(f).GetFloat("_AlphaScale"));
        Assert.Equal(0.2f, Block(f).GetColor("_Color").a, 4);
        var r = f.GetComponent<Renderer>();
        // Destroying the component resets _AlphaScale to 0 in the block left on the renderer.
        UnityEngine.Object.DestroyImmediate(f);
        Assert.Equal(0f, Block(r).GetFloat("_AlphaScale"));
    }

    [Fact]
    public void LilToonEmissionToggle_switches_toggles_and_restores_emission()
    {
        Host.Reset();
        var lil = new Material(Shader.HostRegister("lilToon", "_UseEmission")) { name = "Lil" };
        lil.EnableKeyword("_EMISSION");
        var plain = new Material((Shader)null) { name = "Plain" };
        // Lil registers _UseEmission and has _EMISSION on, Plain lacks the property, and the null
        // entry is skipped.
        var t = Scene.Add<LilToonEmissionToggle>(x => { x.targetMaterials = new[] { lil, plain, null }; x.turnOffOnDisable = true; x.enableDebugLog = true; });
        // Emission starts enabled, so _UseEmission becomes 1, and the missing property on Plain is
        // logged by name.
        Assert.Equal(1f, lil.GetFloat("_UseEmission"));
        Assert.Contains("[LilToonEmissionToggle] 'Plain' に '_UseEmission' がありません。", Host.Log);
        // Toggling flips enableEmission and clears both the float and the keyword.
        t.ToggleEmission();
        Assert.Equal(0f, lil.GetFloat("_UseEmission"));
        Assert.False(lil.IsKeywordEnabled("_EMISSION"));
        Assert.False(t.enableEmission);
        t.SetEmissionOn();
        Assert.True(lil.IsKeywordEnabled("_EMISSION"));
        // turnOffOnDisable drops the keyword when the component disables.
        t.enabled = false;
        Assert.False(lil.IsKeywordEnabled("_EMISSION"));
        // Restoring puts back what was there before the first write: _UseEmission 0 and _EMISSION
        // on for Lil, with Plain's keyword still off.
        t.RestoreOriginalStates();
        Assert.Equal(0f, lil.GetFloat("_UseEmission"));
        Assert.True(lil.IsKeywordEnabled("_EMISSION"));
        Assert.False(plain.IsKeywordEnabled("_EMISSION"));
    }

    [Fact]
    public void TimedParticleActivatorWithFade_shows_then_fades_and_hides()
    {
        Host.Reset();
        var particle = new GameObject("Particle");
        particle.SetActive(false);
        var r = new GameObject("R").AddComponent<MeshRenderer>();
        var shared = Mat("_Color", new Color(0.2f, 0.4f, 0.6f, 0.5f));
        r.sharedMaterial = shared;
        var a = Scene.Add<TimedParticleActivatorWithFade>(x =>
        {
            Scene.Set(x, "particleObject", particle); Scene.Set(x, "targetRenderer", r);
            Scene.Set(x, "activeDuration", 0.5f); Scene.Set(x, "fadeDuration", 0.5f);
        });
        Host.Step();
        // Activation shows the particle and sets full alpha on the renderer's material instance.
        a.ActivateParticleTemporarily();
        Assert.True(particle.activeSelf);
        Assert.Equal(1f, r.sharedMaterial.GetColor("_Color").a);
        // 0.75 s is 0.25 s into the 0.5 s fade that follows the 0.5 s active time, so alpha is
        // mid-way and the particle still shows.
        Host.Run(0.75f);
        Assert.InRange(r.sharedMaterial.GetColor("_Color").a, 0.3f, 0.7f);
        Assert.True(particle.activeSelf);
        Host.Run(0.4f);
        // By 1.15 s alpha is 0 with RGB kept, the particle is off, and the shared material still
        // has 0.5.
        Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 0f), r.sharedMaterial.GetColor("_Color"));
        Assert.False(particle.activeSelf);
        Assert.Equal(0.5f, shared.GetColor("_Color").a);
        Assert.Contains("[TimedParticleActivatorWithFade] パーティクルOFF", Host.Log);
    }

    [Fact]
    public void SpriteFadeIn_waits_fades_in_and_fires_once()
    {
        Host.Reset();
        int done = 0;
        var go = new GameObject("Sprite");
        go.SetActive(false);
        go.AddComponent<SpriteRenderer>().color = new Color(1, 0, 0, 1);
        var f = go.AddComponent<SpriteFadeIn>();
        // Fields are set while the object is inactive, so the fade uses these values from
        // activation on.
        Scene.Set(f, "startDelay", 0.2f);
        Scene.Set(f, "fadeDuration", 0.5f);
        f.onFadeInComplete.AddListener(() => done++);
        go.SetActive(true);
        var sr = go.GetComponent<SpriteRenderer>();
        // Activation drops the sprite's alpha to 0 at once.
        Assert.Equal(0f, sr.color.a);
        Host.Run(0.45f);
        // At 0.45 s the fade is 0.25 s into its 0.5 s after the 0.2 s delay.
        Assert.InRange(sr.color.a, 0.3f, 0.7f);
        Assert.True(f.IsFading());
        Host.Run(0.4f);
        // After 0.85 s the original colour is back, IsFading is false and onFadeInComplete has
        // fired once.
        Assert.Equal(new Color(1, 0, 0, 1), sr.color);
        Assert.False(f.IsFading());
        Assert.Equal(1, done);
    }
}
