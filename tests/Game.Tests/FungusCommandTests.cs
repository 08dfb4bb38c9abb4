/*
 * Flowcharts builds the fixtures the command tests share. Cmd adds a command and fills its fields
 * by name, and Run registers commands as one block and starts it. Ev turns a tag into a UnityEvent
 * that records firing order in a list, and Act wraps a button InputAction in a reference. Each
 * test then advances time and checks the command's effects, its log lines and whether the block
 * has finished. Several tests put a command with a missing target in the block to show it logs and
 * lets the next command run.
 */
using System;
using System.Collections.Generic;
using Fungus;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using YourNamespace;
using Xunit;

// Flowchart set-up shared by the Fungus test files: commands live on the flowchart's object, run as block "Main".
static class Flowcharts
{
    /// <summary>
    /// The default object name Flowchart is what SetTextAlphaImmediate later prints in its log
    /// line.
    /// </summary>
    public static Flowchart Chart(string name = "Flowchart") => new GameObject(name).AddComponent<Flowchart>();

    public static T Cmd<T>(Flowchart fc, params (string field, object value)[] fields) where T : Command
    {
        var c = fc.gameObject.AddComponent<T>();
        // Each tuple names a field of the new command and the value Host.Set writes to it.
        foreach (var (f, v) in fields) Host.Set(c, f, v);
        return c;
    }

    public static void Run(Flowchart fc, params Command[] cmds) => Run(fc, "Main", cmds);

    public static void Run(Flowchart fc, string block, params Command[] cmds)
    {
        // ExecuteBlock must return true, so a test stops here if the block could not start; later
        // checks assume the block is running from this call.
        fc.HostAddBlock(block, cmds);
        Assert.True(fc.ExecuteBlock(block));
    }

    public static UnityEvent Ev(List<string> log, string tag)
    {
        var e = new UnityEvent();
        e.AddListener(() => log.Add(tag));
        return e;
    }

    /// <summary>
    /// With enable false the action stays disabled, which lets a test see whether the component
    /// under test enables it; the out action is the one tests press.
    /// </summary>
    public static UnityEngine.InputSystem.InputActionReference Act(string name, out UnityEngine.InputSystem.InputAction a, bool enable = true)
    {
        a = new UnityEngine.InputSystem.InputAction(name, UnityEngine.InputSystem.InputActionType.Button);
        if (enable) a.Enable();
        return UnityEngine.InputSystem.InputActionReference.Create(a);
    }
}

public class FungusCommandTests
{
    [Fact]
    public void AutoHandVisibilityCommand_runs_hand_actions_in_order_and_skips_missing_toggler()
    {
        Host.Reset();
        var right = new GameObject("R").AddComponent<MeshRenderer>();
        var left = new GameObject("L").AddComponent<MeshRenderer>();
        var tog = Scene.Add<AutoHandVisibilityToggler>(t => { Scene.Set(t, "rightHandRoot", right.gameObject); Scene.Set(t, "leftHandRoot", left.gameObject); });
        var fc = Flowcharts.Chart();
        // Hide both hands, then run a command with no toggler, then toggle the right hand. The
        // right hand ends visible again, the left stays hidden, and the unset command only logs.
        Flowcharts.Run(fc,
            Flowcharts.Cmd<AutoHandVisibilityCommand>(fc, ("toggler", tog), ("handTarget", AutoHandVisibilityCommand.HandTarget.BothHands), ("action", AutoHandVisibilityCommand.VisibilityAction.Hide)),
            Flowcharts.Cmd<AutoHandVisibilityCommand>(fc),
            Flowcharts.Cmd<AutoHandVisibilityCommand>(fc, ("toggler", tog), ("handTarget", AutoHandVisibilityCommand.HandTarget.RightHand), ("action", AutoHandVisibilityCommand.VisibilityAction.Toggle)));
        // One Step is enough for all three commands to run and the block to finish.
        Host.Step();
        Assert.True(right.enabled);
        Assert.False(left.enabled);
        Assert.Contains("[AutoHandVisibilityCommand] Toggler が未設定です。", Host.Log);
        Assert.False(fc.HasExecutingBlocks());
    }

    [Fact]
    public void ForceTextAlphaCommand_forces_alpha_once_or_every_frame_until_stopped()
    {
        Host.Reset();
        var legacy = new GameObject("Legacy").AddComponent<Text>();
        legacy.color = new Color(1, 1, 1, 0.2f);
        var tmp = new GameObject("Tmp").AddComponent<TextMeshProUGUI>();
        tmp.color = new Color(1, 1, 1, 0f);
        var fc = Flowcharts.Chart();
        // The first command has no target and the second sets the legacy text once. The third
        // targets both texts with no forceEveryFrame given, and it keeps the block open.
        Flowcharts.Run(fc,
            Flowcharts.Cmd<ForceTextAlphaCommand>(fc),
            Flowcharts.Cmd<ForceTextAlphaCommand>(fc, ("targetLegacyText", legacy), ("forceEveryFrame", false)),
            Flowcharts.Cmd<ForceTextAlphaCommand>(fc, ("targetTMPText", tmp), ("targetLegacyText", legacy), ("enableDebugLog", true)));
        // Alpha is already 1 right after Run, before any Step.
        Assert.Equal(1f, legacy.color.a);
        Assert.Equal(1f, tmp.color.a);
        // Lowering the TMP alpha to 0.3 is undone on the next frame while the third command is
        // running.
        tmp.color = new Color(1, 1, 1, 0.3f);
        Host.Step();
        Assert.Equal(1f, tmp.color.a);
        Assert.True(fc.HasExecutingBlocks());
        Assert.Contains("[ForceTextAlphaCommand] Alpha forced to 1.0", Host.Log);

        // After StopAllBlocks nothing forces the alpha, so 0.3 survives a Step.
        fc.StopAllBlocks();
        tmp.color = new Color(1, 1, 1, 0.3f);
        Host.Step();
        Assert.Equal(0.3f, tmp.color.a, 3);
    }

    [Fact]
    public void InvokeSEListPlayer_plays_after_its_delay_then_force_stops()
    {
        Host.Reset();
        // The clip lasts 5 s, so it is still playing at every check below.
        var clip = AudioClip.Create("door", 44100 * 5, 1, 44100, false);
        var se = Scene.Add<SEListPlayer>(p =>
        {
            p.playMode = SEListPlayer.PlayMode.LoopBGM;
            Scene.Set(p, "seList", new List<SEListPlayer.SEEntry> { new SEListPlayer.SEEntry { key = "door", clip = clip } });
        });
        var src = se.GetComponent<AudioSource>();
        var fc = Flowcharts.Chart();
        // The first command has no player; the second waits 0.3 s, then plays door at volume 0.5.
        Flowcharts.Run(fc,
            Flowcharts.Cmd<InvokeSEListPlayer>(fc),
            Flowcharts.Cmd<InvokeSEListPlayer>(fc, ("targetPlayer", se), ("delaySeconds", 0.3f), ("request", new SEPlayRequest("door", 0.5f))));
        // At 0.15 s the delay is still running and the block waits; at 0.4 s the clip plays and
        // the block has finished.
        Host.Run(0.15f);
        Assert.False(src.isPlaying);
        Assert.True(fc.HasExecutingBlocks());
        Host.Run(0.25f);
        Assert.True(src.isPlaying);
        Assert.Same(clip, src.clip);
        Assert.Equal(0.5f, src.volume);
        Assert.False(fc.HasExecutingBlocks());

        // ForceStop runs in its own block and leaves the source stopped with no clip.
        Flowcharts.Run(fc, "Stop", Flowcharts.Cmd<InvokeSEListPlayer>(fc, ("targetPlayer", se), ("action", InvokeSEListPlayer.ActionType.ForceStop)));
        Assert.False(src.isPlaying);
        Assert.Null(src.clip);
    }

    [Fact]
    public void InvokeUnityEventAfterIK_invokes_at_end_of_frame_then_continues()
    {
        Host.Reset();
        var log = new List<string>();
        var fc = Flowcharts.Chart();
        // The event does not fire during Run. It fires on the first Step, and the block finishes
        // on the second, one frame later.
        Flowcharts.Run(fc, Flowcharts.Cmd<InvokeUnityEventAfterIK>(fc, ("unityEvent", Flowcharts.Ev(log, "ik"))));
        Assert.Empty(log);
        Host.Step();
        Assert.Equal(new[] { "ik" }, log);
        Host.Step();
        Assert.False(fc.HasExecutingBlocks());
    }

    [Fact]
    public void InvokeUnityEventDelayed_waits_its_delay_and_zero_delay_runs_at_once()
    {
        Host.Reset();
        var log = new List<string>();
        var fc = Flowcharts.Chart();
        // Nothing fires by 0.2 s. By 0.4 s the 0.3 s command has fired and the zero-delay one has
        // fired after it, giving late then now.
        Flowcharts.Run(fc,
            Flowcharts.Cmd<InvokeUnityEventDelayed>(fc, ("delaySeconds", 0.3f), ("unityEvent", Flowcharts.Ev(log, "late"))),
            Flowcharts.Cmd<InvokeUnityEventDelayed>(fc, ("delaySeconds", 0f), ("unityEvent", Flowcharts.Ev(log, "now"))));
        Host.Run(0.2f);
        Assert.Empty(log);
        Host.Run(0.2f);
        Assert.Equal(new[] { "late", "now" }, log);
        Assert.False(fc.HasExecutingBlocks());
    }

    [Fact]
    public void SetTextAlphaImmediate_sets_color_and_renderer_alpha_over_a_running_fade()
    {
        Host.Reset();
        var text = new GameObject("Line").AddComponent<Text>();
        var cr = text.gameObject.AddComponent<CanvasRenderer>();
        text.color = new Color(1, 0, 0, 0.2f);
        // A 2 s fade to 0 is already under way, so full alpha at 0.5 s shows the command overrode
        // it.
        text.CrossFadeAlpha(0f, 2f, true);
        Host.Step();
        var fc = Flowcharts.Chart();
        // The first command has no text and logs with the flowchart's name; the second targets the
        // fading text.
        Flowcharts.Run(fc, Flowcharts.Cmd<SetTextAlphaImmediate>(fc), Flowcharts.Cmd<SetTextAlphaImmediate>(fc, ("targetText", text)));
        Host.Run(0.5f);
        Assert.Equal(1f, text.color.a);
        Assert.Equal(1f, cr.GetAlpha());
        Assert.Contains("[SetTextAlphaImmediate] Target Text is null in Flowchart: Flowchart", Host.Log);
        Assert.False(fc.HasExecutingBlocks());
    }

    [Fact]
    public void SetVRBlendShape_sets_linker_weights_clamped_and_warns_without_linker()
    {
        Host.Reset();
        var go = new GameObject("Face");
        // Components on an inactive object get no Awake until it is activated, so the linker's
        // shape list is in place before it wakes.
        go.SetActive(false);
        var mesh = new Mesh();
        mesh.AddBlendShapeFrame("Smile", 100, null, null, null);
        mesh.AddBlendShapeFrame("Blink", 100, null, null, null);
        var smr = go.AddComponent<SkinnedMeshRenderer>();
        smr.sharedMesh = mesh;
        var linker = go.AddComponent<VRBlendShapeAnimatorLinker>();
        Scene.Set(linker, "controlledShapes", new List<VRBlendShapeAnimatorLinker.BlendShapeMap>
        {
            new VRBlendShapeAnimatorLinker.BlendShapeMap { shapeName = "Smile" },
            new VRBlendShapeAnimatorLinker.BlendShapeMap { shapeName = "Blink" },
        });
        go.SetActive(true);
        var fc = Flowcharts.Chart();
        // Smile is set to 70, then a command without a linker runs, then Blink is set to 150,
        // which lands at 100. Index 0 is Smile and 1 is Blink, by the order the frames were added.
        Flowcharts.Run(fc,
            Flowcharts.Cmd<SetVRBlendShape>(fc, ("targetLinker", linker), ("shapeName", "Smile"), ("targetWeight", 70f)),
            Flowcharts.Cmd<SetVRBlendShape>(fc, ("shapeName", "Smile"), ("targetWeight", 5f)),
            Flowcharts.Cmd<SetVRBlendShape>(fc, ("targetLinker", linker), ("shapeName", "Blink"), ("targetWeight", 150f)));
        Host.Step();
        Assert.Equal(70f, smr.GetBlendShapeWeight(0));
        Assert.Equal(100f, smr.GetBlendShapeWeight(1));
        Assert.Contains("Target Linker is not set in Fungus Command.", Host.Log);
        Assert.False(fc.HasExecutingBlocks());
    }
}
