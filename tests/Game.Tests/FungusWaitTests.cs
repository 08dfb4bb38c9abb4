/*
 * Each test starts a block of waiting commands, then supplies or withholds what they wait for:
 * presses, voice playback, animator values, collider overlap or event ids. It then checks with
 * HasExecutingBlocks or ActiveCommand whether the block has moved on. Lists handed to the commands
 * often carry null slots to show these are skipped. Actions come from Flowcharts.Act, which
 * enables them unless asked not to.
 */
using System.Collections.Generic;
using Fungus;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

// Fungus commands that hold their block until an input, a contact, a parameter or a call arrives.
public class FungusWaitTests
{
    [Fact]
    public void IconToggleInputAction_shows_icons_until_every_input_then_hides_and_fires_post()
    {
        Host.Reset();
        var log = new List<string>();
        var refA = Flowcharts.Act("A", out var a);
        var refB = Flowcharts.Act("B", out var b);
        var icon = new GameObject("Icon");
        icon.SetActive(false);
        var fc = Flowcharts.Chart();
        // Every list has null entries; only the non-null actions are waited on, and each non-null
        // event fires once.
        Flowcharts.Run(fc, Flowcharts.Cmd<IconToggleInputAction>(fc,
            ("preInputEvents", new List<UnityEvent> { Flowcharts.Ev(log, "pre"), null }),
            ("toggleObjects", new List<GameObject> { icon, null }),
            ("waitInputActions", new List<InputActionReference> { refA, null, refB }),
            ("postInputEvents", new List<UnityEvent> { Flowcharts.Ev(log, "post1"), Flowcharts.Ev(log, "post2") })));
        // The icon is shown as soon as the command starts.
        Assert.True(icon.activeSelf);
        // Pressing A twice still leaves only pre in the log, since B has not been pressed yet.
        a.HostPress(); a.HostRelease(); a.HostPress();
        Host.Step();
        Assert.Equal(new[] { "pre" }, log);
        Assert.True(fc.HasExecutingBlocks());
        // B completes the set: the icon is hidden, both post events fire in list order and the
        // block ends.
        b.HostPress();
        Host.Step();
        Assert.False(icon.activeSelf);
        Assert.Equal(new[] { "pre", "post1", "post2" }, log);
        Assert.False(fc.HasExecutingBlocks());
    }

    [Fact]
    public void InvokeMultipleEventsAndWaitForInputs_fires_pre_waits_for_inputs_then_post_once()
    {
        Host.Reset();
        var log = new List<string>();
        var refA = Flowcharts.Act("A", out var a);
        var fc = Flowcharts.Chart();
        Flowcharts.Run(fc, Flowcharts.Cmd<InvokeMultipleEventsAndWaitForInputs>(fc,
            ("preInputEvents", new List<UnityEvent> { Flowcharts.Ev(log, "pre") }),
            ("waitInputActions", new List<InputActionReference> { refA, null }),
            ("postInputEvents", new List<UnityEvent> { Flowcharts.Ev(log, "post") })));
        // After 0.2 s only pre has fired and the command still waits for A.
        Host.Run(0.2f);
        Assert.Equal(new[] { "pre" }, log);
        Assert.True(fc.HasExecutingBlocks());
        // Two presses of A yield a single post, so the post events fire once.
        a.HostPress(); a.HostRelease(); a.HostPress();
        Host.Step();
        Assert.Equal(new[] { "pre", "post" }, log);
        Assert.False(fc.HasExecutingBlocks());
    }

    [Fact]
    public void SayNoClick_blocks_clicks_and_hides_button_until_voice_ends_then_fades_and_restores()
    {
        Host.Reset();
        var dlg = new GameObject("SayDialog");
        // The dialog is built inactive so its parts wake together with the text and continue
        // button already in place.
        dlg.SetActive(false);
        dlg.AddComponent<SayDialog>();
        var input = dlg.AddComponent<DialogInput>();
        var group = dlg.AddComponent<CanvasGroup>();
        var text = new GameObject("Text").AddComponent<Text>();
        text.transform.SetParent(dlg.transform);
        var btn = new GameObject("Continue");
        btn.transform.SetParent(dlg.transform);
        var img = btn.AddComponent<Image>();
        btn.AddComponent<Button>();
        dlg.SetActive(true);
        var voice = new GameObject("Voice").AddComponent<AudioSource>();
        // At 44100 samples per second, 44100 samples make a 1 s voice clip.
        var clip = AudioClip.Create("vo", 44100, 1, 44100, false);
        var fc = Flowcharts.Chart();
        var say = Flowcharts.Cmd<SayNoClick>(fc, ("storyText", "Hi"), ("voiceOverClip", clip), ("customAudioSource", voice));
        Flowcharts.Run(fc, say);
        // At 0.5 s the line is written and the voice plays. Meanwhile the continue button is
        // transparent, the group is not interactable and DialogInput clicks are disabled.
        Host.Run(0.5f);
        Assert.Equal("Hi", text.text);
        Assert.True(voice.isPlaying);
        Assert.Equal(0f, img.color.a);
        Assert.False(group.interactable);
        Assert.Equal(ClickMode.Disabled, Host.Get<ClickMode>(input, "clickMode"));
        Assert.True(fc.HasExecutingBlocks());

        // At 1.2 s the voice has ended but the block still runs. By 1.8 s the text has faded to 0,
        // the button and ClickAnywhere are back, and the block is done.
        Host.Run(0.7f);
        Assert.False(voice.isPlaying);
        Assert.True(fc.HasExecutingBlocks());
        Host.Run(0.6f);
        Assert.Equal(0f, text.color.a);
        Assert.Equal(1f, img.color.a);
        Assert.Equal(ClickMode.ClickAnywhere, Host.Get<ClickMode>(input, "clickMode"));
        Assert.False(fc.HasExecutingBlocks());
    }

    [Fact]
    public void SayNoClick_gives_the_dialog_its_clicks_back_after_the_line()
    {
        Host.Reset();
        var dlg = new GameObject("SayDialog");
        dlg.AddComponent<SayDialog>();
        var group = dlg.AddComponent<CanvasGroup>();
        var fc = Flowcharts.Chart();
        // This dialog has no DialogInput, text or voice. After 3 s the block has ended and the
        // group is interactable and blocks raycasts again.
        Flowcharts.Run(fc, Flowcharts.Cmd<SayNoClick>(fc, ("storyText", "Hi")));
        Host.Run(3f);
        Assert.False(fc.HasExecutingBlocks());
        Assert.True(group.interactable && group.blocksRaycasts);
    }

    [Fact]
    public void WaitForActionInput_holds_block_until_performed_and_skips_missing_reference()
    {
        Host.Reset();
        var r = Flowcharts.Act("Primary", out var act);
        var fc = Flowcharts.Chart();
        // The first command has no reference, logs with the block name Main, and the block goes on
        // to the second command.
        Flowcharts.Run(fc, Flowcharts.Cmd<WaitForActionInput>(fc), Flowcharts.Cmd<WaitForActionInput>(fc, ("actionInput", r)));
        Assert.Contains("WaitForActionInput: InputActionReference is missing on Main", Host.Log);
        // Without a press the block keeps waiting; one press and a Step end it.
        Host.Run(0.3f);
        Assert.True(fc.HasExecutingBlocks());
        act.HostPress();
        Host.Step();
        Assert.False(fc.HasExecutingBlocks());
    }

    [Fact]
    public void WaitForAnimatorParameterPolling_continues_past_threshold_and_times_out_on_wrong_type()
    {
        Host.Reset();
        var ctrl = new RuntimeAnimatorController();
        // Arousal starts at 0.2, below the 0.5 threshold.
        ctrl.AddParameter("Arousal", AnimatorControllerParameterType.Float, 0.2f);
        var anim = Scene.Add<Animator>(x => x.runtimeAnimatorController = ctrl);
        var fc = Flowcharts.Chart();
        var poll = Flowcharts.Cmd<WaitForAnimatorParameterPolling>(fc, ("animator", anim), ("parameterName", "Arousal"), ("threshold", 0.5f));
        // The second command asks for an Int where the parameter is a Float, with a 1 s fail-safe
        // timeout.
        var wrong = Flowcharts.Cmd<WaitForAnimatorParameterPolling>(fc, ("animator", anim), ("parameterName", "Arousal"),
            ("parameterType", WaitForAnimatorParameterPolling.ParameterType.Int), ("failSafeTimeout", 1f));
        Flowcharts.Run(fc, poll, wrong);
        Host.Run(0.5f);
        Assert.Same(poll, fc.FindBlock("Main").ActiveCommand);
        // A value equal to the threshold keeps the first command active; only 0.6 moves the block
        // on to the second.
        anim.SetFloat("Arousal", 0.5f);
        Host.Run(0.5f);
        Assert.Same(poll, fc.FindBlock("Main").ActiveCommand);
        anim.SetFloat("Arousal", 0.6f);
        Host.Run(0.3f);
        Assert.Same(wrong, fc.FindBlock("Main").ActiveCommand);
        // The second command became active somewhere in the 0.3 s run. The block is still running
        // after another 0.6 s and finished after 0.5 s more, consistent with the 1 s timeout.
        Host.Run(0.6f);
        Assert.True(fc.HasExecutingBlocks());
        Host.Run(0.5f);
        Assert.False(fc.HasExecutingBlocks());
    }

    [Fact]
    public void WaitForMultiActionInput_enables_actions_and_any_one_continues()
    {
        Host.Reset();
        var ra = Flowcharts.Act("A", out var a, enable: false);
        var rb = Flowcharts.Act("B", out var b, enable: false);
        var fc = Flowcharts.Chart();
        Flowcharts.Run(fc,
            Flowcharts.Cmd<WaitForMultiActionInput>(fc, ("actionInputs", new[] { ra, null, rb })),
            Flowcharts.Cmd<WaitForMultiActionInput>(fc));
        // Both actions were created disabled and are enabled by the command as the block starts;
        // the null slot between them is passed over.
        Assert.True(a.enabled && b.enabled);
        Host.Run(0.2f);
        Assert.True(fc.HasExecutingBlocks());
        // One press of B alone continues. The second command has no actions, logs and continues at
        // once, ending the block in the same Step.
        b.HostPress();
        Host.Step();
        Assert.False(fc.HasExecutingBlocks());
        Assert.Contains("WaitForMultiActionInput: No actions assigned on Main", Host.Log);
    }

    [Fact]
    public void WaitForMultiActionInput_continues_when_no_slot_has_an_action()
    {
        Host.Reset();
        var fc = Flowcharts.Chart();
        // A list holding only null behaves like no actions, and the block ends after one Step.
        Flowcharts.Run(fc, Flowcharts.Cmd<WaitForMultiActionInput>(fc, ("actionInputs", new UnityEngine.InputSystem.InputActionReference[] { null })));
        Host.Step();
        Assert.False(fc.HasExecutingBlocks());
    }

    [Fact]
    public void WaitForPhysicsTrigger_continues_when_observer_touches_target()
    {
        Host.Reset();
        var observer = new GameObject("Hand").AddComponent<SphereCollider>();
        // The kinematic Rigidbody on the hand lets trigger contacts with the static boxes be
        // reported.
        observer.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        var target = new GameObject("Button").AddComponent<BoxCollider>();
        target.transform.position = new Vector3(5, 0, 0);
        // Other sits at the origin overlapping the hand, but it is not the target.
        var other = new GameObject("Other").AddComponent<BoxCollider>();
        var fc = Flowcharts.Chart();
        Flowcharts.Run(fc, Flowcharts.Cmd<WaitForPhysicsTrigger>(fc, ("observerCollider", observer)),
            Flowcharts.Cmd<WaitForPhysicsTrigger>(fc, ("observerCollider", observer), ("targetCollider", target)));
        // The command has turned the observer collider into a trigger.
        Assert.True(observer.isTrigger);
        Host.Run(0.2f);
        Assert.True(fc.HasExecutingBlocks());
        // At x 0.3 the target box overlaps the hand sphere, and the block ends within 0.1 s.
        target.transform.position = new Vector3(0.3f, 0, 0);
        Host.Run(0.1f);
        Assert.False(fc.HasExecutingBlocks());
    }

    [Fact]
    public void WaitForUnityTriggerMulti_releases_every_waiter_with_the_id_in_the_flowchart()
    {
        Host.Reset();
        var log = new List<string>();
        var fc = Flowcharts.Chart();
        // door1 and door2 sit in separate blocks, while late waits behind bell in block Three.
        var door1 = Flowcharts.Cmd<WaitForUnityTriggerMulti>(fc, ("eventId", "door"), ("onTriggered", Flowcharts.Ev(log, "d1")));
        var door2 = Flowcharts.Cmd<WaitForUnityTriggerMulti>(fc, ("eventId", "door"), ("onTriggered", Flowcharts.Ev(log, "d2")));
        var bell = Flowcharts.Cmd<WaitForUnityTriggerMulti>(fc, ("eventId", "bell"));
        var late = Flowcharts.Cmd<WaitForUnityTriggerMulti>(fc, ("eventId", "door"), ("onTriggered", Flowcharts.Ev(log, "late")));
        Flowcharts.Run(fc, "One", door1);
        Flowcharts.Run(fc, "Two", door2);
        Flowcharts.Run(fc, "Three", bell, late);
        // An empty id releases nothing. The door call, though made on bell, releases the active
        // door waiters in One and Two.
        bell.InvokeByEventId("");
        bell.InvokeByEventId("door");
        Host.Step();
        Assert.Equal(new[] { "d1", "d2" }, log);
        Assert.False(fc.FindBlock("One").IsExecuting() || fc.FindBlock("Two").IsExecuting());
        // late was not yet the active command, so Three stays on bell.
        Assert.True(fc.FindBlock("Three").IsExecuting());
        // The bell call releases bell, the Step moves Three on to late, and the next door call
        // releases late.
        door1.InvokeByEventId("bell");
        Host.Step();
        door1.InvokeByEventId("door");
        Host.Step();
        Assert.Equal(new[] { "d1", "d2", "late" }, log);
        Assert.False(fc.HasExecutingBlocks());
    }
}
