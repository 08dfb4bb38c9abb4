/*
 * Grabbing should pause the MagicaCloth simulation by disabling the cloth component, and the cloth
 * should resume only when no counted hand still holds. Each test resets the host and builds its
 * components through Scene.Add, filling private fields with Scene.Set. It then drives grabs and
 * releases either through Hand.HostGrab/HostRelease or by calling the manager directly, and checks
 * cloth.enabled after each step.
 */
using Autohand;
using MagicaCloth2;
using StandIn;
using UnityEngine;
using Xunit;

// Grabbing a cloth-carrying object pauses its MagicaCloth simulation.
public class GrabClothTests
{
    static Hand NewHand(string name, bool left = false)
    {
        var h = new GameObject(name).AddComponent<Hand>();
        h.left = left;
        return h;
    }

    [Fact]
    public void GrabbableToClothBridge_pauses_cloth_while_any_hand_holds()
    {
        Host.Reset();
        var cloth = new GameObject("Cloth").AddComponent<MagicaCloth>();
        var item = Scene.Add<Grabbable>();
        // The null slot next to the real cloth checks that the manager can hold empty entries and
        // still pause the cloth that is there.
        var mgr = Scene.Add<ClothGrabManager>(m => Scene.Set(m, "magicaCloths", new[] { cloth, null }));
        Scene.Add<GrabbableToClothBridge>(b => { Scene.Set(b, "grabbable", item); Scene.Set(b, "manager", mgr); });
        Scene.Add<GrabbableToClothBridge>(b => Scene.Set(b, "grabbable", item)); // no manager: stays unsubscribed
        // One host step runs the bridges' start-up before any hand grabs, so the wired bridge is
        // listening when the first grab arrives.
        Host.Step();
        Hand l = NewHand("L", true), r = NewHand("R");

        l.HostGrab(item);
        r.HostGrab(item);
        Assert.False(cloth.enabled);
        // The right hand still holds, so releasing the left one must keep the cloth paused. Only
        // the last release brings it back.
        l.HostRelease();
        Assert.False(cloth.enabled);
        r.HostRelease();
        Assert.True(cloth.enabled);
    }

    [Fact]
    public void ClothGrabManager_counts_each_hand_once_and_resumes_on_disable()
    {
        Host.Reset();
        var cloth = new GameObject("Cloth").AddComponent<MagicaCloth>();
        var mgr = Scene.Add<ClothGrabManager>(m => Scene.Set(m, "magicaCloths", new[] { cloth }));
        Hand a = NewHand("A"), b = NewHand("B");

        // A second grab by hand A adds nothing. A release from hand B, which never grabbed, must
        // not lower the count either. So later, once B has grabbed and A lets go, B still keeps
        // the cloth paused.
        mgr.OnGrab(a); mgr.OnGrab(a);
        mgr.OnRelease(b);
        Assert.False(cloth.enabled);
        mgr.OnGrab(b);
        mgr.OnRelease(a);
        Assert.False(cloth.enabled);
        mgr.OnRelease(b);
        Assert.True(cloth.enabled);
        mgr.OnGrab(b);
        // B is still holding here, yet disabling the manager must turn the cloth back on.
        mgr.enabled = false;
        Assert.True(cloth.enabled);
    }

    [Fact]
    public void MagicaClothAutoHandBridge_follows_identified_hands_only()
    {
        Host.Reset();
        var cloth = new GameObject("Cloth").AddComponent<MagicaCloth>();
        var item = Scene.Add<Grabbable>();
        var bridge = Scene.Add<MagicaClothAutoHandBridge>(b => { Scene.Set(b, "grabbable", item); Scene.Set(b, "magicaCloths", new[] { cloth }); });
        // The bridge with nothing assigned is expected to log a message that starts with its
        // object name and a colon.
        Scene.Add<MagicaClothAutoHandBridge>(name: "Unset");
        Assert.Contains(Host.Log, s => s.StartsWith("Unset:"));
        Hand anon = NewHand("Anon"), left = NewHand("Left", true);
        left.gameObject.AddComponent<HandIdentity>().handType = HandIdentity.HandType.Left;

        // The anonymous hand has no HandIdentity, so the test expects its grab to be ignored and
        // the cloth to stay enabled. For the same reason its release at the next step cannot
        // resume anything.
        anon.HostGrab(item);
        Assert.True(cloth.enabled);
        left.HostGrab(item);
        Assert.False(cloth.enabled);
        anon.HostRelease();
        Assert.False(cloth.enabled);
        left.HostRelease();
        Assert.True(cloth.enabled);

        left.HostGrab(item);
        bridge.enabled = false;
        Assert.True(cloth.enabled);
    }
}
