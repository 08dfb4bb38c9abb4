/*
 * Checks three components that copy a tag's overlap points onto lilToon material properties. Acc
 * gives the Smile tag a rise and decay of 100 points per second with no delay, and places a tagged
 * finger at the origin so it overlaps from the first frame. TouchThenLeave then moves the finger
 * away. The expected values read 50 points as half of full scale.
 */
using StandIn;
using UnityEngine;
using Xunit;

public class LilToonSyncTests
{
    /// <summary>
    /// Set by Acc and moved by TouchThenLeave, so each test must call Acc first.
    /// </summary>
    static GameObject finger;

    static MultiTagOverlapPointAccumulator Acc()
    {
        var acc = Scene.Add<MultiTagOverlapPointAccumulator>(c =>
        {
            Scene.Set(c, "targetLayer", (LayerMask)~0);
            c.tagConfigs.Add(new MultiTagOverlapPointAccumulator.TagPointConfig
                { targetTag = "Smile", pointIncreaseRate = 100f, delayBeforeAdding = 0f, enableDecay = true, pointDecayRate = 100f });
        });
        finger = new GameObject("Finger") { tag = "Smile" };
        finger.AddComponent<SphereCollider>();
        return acc;
    }

    static Material Mat()
    {
        // The starting colors let tests check that only alpha changes: green keeps its green
        // channel and _Color keeps alpha 1.
        var m = new Material((Shader)null);
        m.SetColor("_Color", Color.red);
        m.SetColor("_Color2nd", Color.green);
        m.SetFloat("_OutlineWidth", 0f);
        return m;
    }

    static void TouchThenLeave(float touch = 0.5f, float away = 0.3f)
    {
        Host.Run(touch);
        finger.transform.position = new Vector3(9, 0, 0);
        Host.Run(away);
    }

    [Fact]
    public void LilToonAlphaSyncByTag_follows_the_tag_point_on_the_chosen_color()
    {
        Host.Reset();
        var mat = Mat();
        var acc = Acc();
        Scene.Add<LilToonAlphaSyncByTag>(c =>
        {
            Scene.Set(c, "accumulator", acc); Scene.Set(c, "targetTag", "Smile"); Scene.Set(c, "lilToonMaterial", mat);
            Scene.Set(c, "alphaTarget", "MainColor2nd"); Scene.Set(c, "oneWayMode", false);
        });
        Host.Run(0.5f);
        Assert.InRange(mat.GetColor("_Color2nd").a, 0.45f, 0.55f);
        // A zero-length touch leaves at once. 0.3 s of decay takes 50 points down to 20, which
        // gives alpha near 0.2 because one-way mode is off.
        TouchThenLeave(0f, 0.3f);
        var c2 = mat.GetColor("_Color2nd");
        Assert.InRange(c2.a, 0.15f, 0.25f);
        Assert.Equal(1f, c2.g);
        Assert.Equal(1f, mat.GetColor("_Color").a);
    }

    [Fact]
    public void LilToonColor2ndAlphaSyncByTag_keeps_the_highest_alpha_in_one_way_mode()
    {
        Host.Reset();
        var mat = Mat();
        var acc = Acc();
        Scene.Add<LilToonColor2ndAlphaSyncByTag>(c =>
        {
            Scene.Set(c, "accumulator", acc); Scene.Set(c, "targetTag", "Smile"); Scene.Set(c, "lilToonMaterial", mat);
            c.minAlpha = 0.2f; c.maxAlpha = 0.6f;
        });
        TouchThenLeave();
        // One-way mode keeps the 0.4 reached at 50 points (0.2 + 0.5 × 0.4) after the finger
        // leaves.
        Assert.InRange(mat.GetColor("_Color2nd").a, 0.38f, 0.42f);
        Assert.Equal(1f, mat.GetColor("_Color").a);
    }

    [Fact]
    public void LilToonParamSyncByTag_maps_points_to_a_float_property()
    {
        Host.Reset();
        var mat = Mat();
        var acc = Acc();
        var s = Scene.Add<LilToonParamSyncByTag>(c =>
        {
            Scene.Set(c, "accumulator", acc); Scene.Set(c, "targetTag", "Smile"); Scene.Set(c, "lilToonMaterial", mat);
            Scene.Set(c, "minValue", 1f); Scene.Set(c, "maxValue", 3f);
        });
        TouchThenLeave();
        Assert.InRange(mat.GetFloat("_OutlineWidth"), 1.9f, 2.1f);
        Host.Set(s, "oneWayMode", false);
        Host.Step();
        // With one-way off, the next step follows the decayed points, mapped between 1 and 3.
        // Naming an absent property afterwards must not add it to the material.
        Assert.InRange(mat.GetFloat("_OutlineWidth"), 1.0f, 1.5f);
        Host.Set(s, "lilToonProperty", "_Missing");
        finger.transform.position = Vector3.zero;
        Host.Run(0.5f);
        Assert.False(mat.HasProperty("_Missing"));
    }
}
