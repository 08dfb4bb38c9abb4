/*
 * Checks that a Space press read by A2Script reaches A1Script once per press, and that A2Script
 * only warns when no A1Script exists.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class CoreJobsTests
{
    /// <summary>
    /// One press spans a frame with the key down and a frame with it released.
    /// </summary>
    static void Press(KeyCode key) { Host.PressKey(key); Host.Step(); Host.ReleaseKey(key); Host.Step(); }

    [Fact]
    public void A2SpacePressReachesA1OncePerPress()
    {
        Host.Reset();
        new GameObject("A1").AddComponent<A1Script>();
        new GameObject("A2").AddComponent<A2Script>();
        Host.Step();
        Press(KeyCode.Space);
        Press(KeyCode.Space);
        // Two presses give exactly two A1 lines.
        Assert.Equal(2, Host.Log.Count(l => l.StartsWith("A1:")));
    }

    [Fact]
    public void A2WithoutA1OnlyWarns()
    {
        Host.Reset();
        new GameObject("A2").AddComponent<A2Script>();
        Host.Step();
        Press(KeyCode.Space);
        Assert.Single(Host.LogEntries, e => e.type == LogType.Warning && e.text.StartsWith("A2:"));
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("A1:"));
    }
}
