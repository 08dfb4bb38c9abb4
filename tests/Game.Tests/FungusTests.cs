/*
 * Each test builds a flowchart whose first command waits and whose second, SetWriteSpeedCommand,
 * writes the WriteSpeed variable. A WriteSpeed still at 0 therefore shows the block has not moved
 * past the wait.
 */
using Fungus;
using UnityEngine;
using Xunit;

public class FungusTests
{
    // A block of WaitForUnityTrigger then SetWriteSpeedCommand: the second runs only after the trigger continues the first.
    [Fact]
    public void BlockRunsSecondCommandOnlyAfterFirstContinues()
    {
        StandIn.Host.Reset();
        var go = new GameObject("Flowchart");
        // The object stays inactive while components are added, so they all wake together once it
        // is activated.
        go.SetActive(false);
        var flowchart = go.AddComponent<Flowchart>();
        var wait = go.AddComponent<WaitForUnityTrigger>();
        var setSpeed = go.AddComponent<SetWriteSpeedCommand>();
        setSpeed.writeSpeed = 0.02f;
        var hub = go.AddComponent<FungusTriggerHub>();
        go.SetActive(true);
        flowchart.HostAddBlock("Intro", wait, setSpeed);

        Assert.True(flowchart.ExecuteBlock("Intro"));
        StandIn.Host.Run(0.5f);
        Assert.True(flowchart.HasExecutingBlocks());
        // Half a second of waiting changes nothing: the block is still running and WriteSpeed is
        // 0.
        Assert.Equal(0f, flowchart.GetFloatVariable("WriteSpeed"));

        // TriggerNext releases the wait; one Step later the second command has written 0.02 and
        // the block is done.
        hub.TriggerNext();
        StandIn.Host.Step();
        Assert.Equal(0.02f, flowchart.GetFloatVariable("WriteSpeed"));
        Assert.False(flowchart.HasExecutingBlocks());
    }

    // SayWithAudioSource writes its line by frames, holds the block until DialogInputTriggerVR advances the dialog, then continues.
    [Fact]
    public void SayWritesTextAndWaitsForDialogInput()
    {
        StandIn.Host.Reset();
        var dialogGo = new GameObject("SayDialog");
        dialogGo.SetActive(false);
        dialogGo.AddComponent<SayDialog>();
        dialogGo.AddComponent<DialogInput>();
        var trigger = dialogGo.AddComponent<DialogInputTriggerVR>();
        var text = new GameObject("StoryText").AddComponent<UnityEngine.UI.Text>();
        text.transform.SetParent(dialogGo.transform);
        dialogGo.SetActive(true);

        var go = new GameObject("Flowchart");
        go.SetActive(false);
        var flowchart = go.AddComponent<Flowchart>();
        var say = go.AddComponent<SayWithAudioSource>();
        StandIn.Host.Set(say, "storyText", "Hello there");
        var setSpeed = go.AddComponent<SetWriteSpeedCommand>();
        go.SetActive(true);
        flowchart.HostAddBlock("Talk", say, setSpeed);

        flowchart.ExecuteBlock("Talk");
        StandIn.Host.Step();
        StandIn.Host.Step();
        // After two frames only part of the line is shown.
        Assert.True(text.text.Length > 0 && text.text.Length < "Hello there".Length);

        StandIn.Host.Run(1f);
        Assert.Equal("Hello there", text.text);
        Assert.True(flowchart.HasExecutingBlocks());
        Assert.Equal(0f, flowchart.GetFloatVariable("WriteSpeed"));

        trigger.AdvanceDialogInput();
        StandIn.Host.Run(0.1f);
        Assert.False(flowchart.HasExecutingBlocks());
        // No writeSpeed is set on this command, and the variable ends at 0.05.
        Assert.Equal(0.05f, flowchart.GetFloatVariable("WriteSpeed"));
    }
}
