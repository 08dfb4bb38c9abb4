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
        Assert.Equal(0f, flowchart.GetFloatVariable("WriteSpeed"));

        hub.TriggerNext();
        StandIn.Host.Step();
        Assert.Equal(0.02f, flowchart.GetFloatVariable("WriteSpeed"));
        Assert.False(flowchart.HasExecutingBlocks());
    }
}
