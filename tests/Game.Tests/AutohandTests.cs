/*
 * Checks that the Autohand components react to hand grabs driven through the host. The router
 * relays grab and release to per-hand event arrays, and the latch holds the object in the hand
 * until it is unlocked. Each test resets host state, builds the item inactive and activates it
 * once its fields are set, so component start-up sees the configured values. It then steps the
 * host once before any grab.
 */
using System.Collections.Generic;
using Autohand;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class AutohandTests
{
    /// <summary>
    /// Builds an event whose only listener appends the tag, so the log records which events fired
    /// and in what order.
    /// </summary>
    static UnityEvent Recorder(List<string> log, string tag)
    {
        var ev = new UnityEvent();
        ev.AddListener(() => log.Add(tag));
        return ev;
    }

    [Fact]
    public void GrabReleaseRouter_FiresLeftHandEvents_WhenHostGrabsAndReleases()
    {
        StandIn.Host.Reset();
        var log = new List<string>();

        var item = new GameObject("Item");
        item.SetActive(false);
        var grabbable = item.AddComponent<Grabbable>();
        var router = item.AddComponent<AutoHandGrabReleaseHandEventRouter>();
        StandIn.Host.Get<AutoHandGrabReleaseHandEventRouter.UnityEventArray>(router, "onGrabLeft").events = new[] { Recorder(log, "grabLeft") };
        // onGrabRight gets a recorder too, so a left grab routed to the wrong hand would show up
        // as grabRight in the log.
        StandIn.Host.Get<AutoHandGrabReleaseHandEventRouter.UnityEventArray>(router, "onGrabRight").events = new[] { Recorder(log, "grabRight") };
        StandIn.Host.Get<AutoHandGrabReleaseHandEventRouter.UnityEventArray>(router, "onReleaseLeft").events = new[] { Recorder(log, "releaseLeft") };
        item.SetActive(true);

        var hand = new GameObject("HandLeft").AddComponent<Hand>();
        // The left flag is what selects the left-hand arrays, so only grabLeft and releaseLeft are
        // expected.
        hand.left = true;
        StandIn.Host.Step();

        Assert.True(hand.HostGrab(grabbable));
        Assert.Equal(new[] { "grabLeft" }, log);
        Assert.Same(grabbable, hand.GetHeld());
        Assert.Contains(hand, grabbable.GetHeldBy());

        Assert.True(hand.HostRelease());
        Assert.Equal(new[] { "grabLeft", "releaseLeft" }, log);
        Assert.Null(hand.GetHeld());
        Assert.False(grabbable.IsHeld());
    }

    [Fact]
    public void PersistentGrabLatch_LocksAfterDelay_AndUnlockAndReleaseLetsGo()
    {
        StandIn.Host.Reset();
        var item = new GameObject("Latch");
        item.SetActive(false);
        var latch = item.AddComponent<PersistentGrabLatch>();
        item.SetActive(true);
        // GetComponent is used, not AddComponent, because the test expects the latch to bring
        // Grabbable and GrabLock onto the object itself.
        var grabbable = item.GetComponent<Grabbable>();
        var grabLock = item.GetComponent<GrabLock>();
        var hand = new GameObject("HandRight").AddComponent<Hand>();
        StandIn.Host.Step();

        Assert.False(grabLock.enabled);
        hand.HostGrab(grabbable);
        // 0.3 seconds of running time is enough for the latch to enable the lock, which was off
        // right after the grab.
        StandIn.Host.Run(0.3f);
        Assert.True(grabLock.enabled);

        Assert.False(hand.HostRelease());   // the lock keeps the object in the hand
        Assert.True(grabbable.IsHeld());

        // One call both disables the lock and lets the object go.
        latch.UnlockAndRelease();
        Assert.False(grabbable.IsHeld());
        Assert.False(grabLock.enabled);
    }
}
