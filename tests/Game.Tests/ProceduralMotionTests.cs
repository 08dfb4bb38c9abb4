/*
 * Steps procedural-motion components on the StandIn host and checks their transforms frame by
 * frame. The components are a shaker that jitters around a base following its parent, a key that
 * appears behind an anchor and stabs toward it, and a palm that circles a centre. Each test also
 * checks the start, stop or hide controls and the events they fire.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

public class ProceduralMotionTests
{
    [Fact]
    public void ShakerSettingsLooperShakesAroundAMovingBaseAndRestoresIt()
    {
        Host.Reset();
        // A fixed seed makes the random shake offsets repeat between runs.
        Random.InitState(5);
        var parent = EventFields.Go("Parent").transform;
        var log = new List<string>();
        var s = Scene.Add<ShakerSettingsLooper>(c =>
        {
            c.transform.SetParent(parent);
            c.onShakeStart.AddListener(() => log.Add("start"));
            c.onShakeStop.AddListener(() => log.Add("stop"));
        });
        float maxOff = 0f;
        for (int i = 0; i < 30; i++)
        {
            Host.Step();
            var p = s.transform.position;
            // Every axis offset stays within 0.1 of the parent, which sits at the origin.
            Assert.True(Mathf.Abs(p.x) <= 0.1f + 1e-4f && Mathf.Abs(p.y) <= 0.1f + 1e-4f && Mathf.Abs(p.z) <= 0.1f + 1e-4f, p.ToString());
            maxOff = Mathf.Max(maxOff, p.magnitude);
        }
        Assert.True(maxOff > 0.01f);
        // The parent moves while shaking. Stopping must then put the object on the parent's new
        // position, not the old base.
        parent.position = new Vector3(5, 0, 0);
        Host.Step();
        s.StopShakeEvent();
        Assert.True(Vector3.Distance(new Vector3(5, 0, 0), s.transform.position) < 1e-4f);
        s.StartShakeEvent();
        // Enabling fired the first start; the explicit calls add one stop and one start.
        Assert.Equal(new[] { "start", "stop", "start" }, log);
    }

    [Fact]
    public void KeyStabControllerAppearsBeforeAnchorAndStabsWithLockedAxis()
    {
        Host.Reset();
        var anchor = EventFields.Go("Anchor").transform;
        anchor.SetPositionAndRotation(new Vector3(0, 1, 0), Quaternion.Euler(0, 90, 0));
        var k = Scene.Add<KeyStabController>(c => { Scene.Set(c, "targetAnchor", anchor); Scene.Set(c, "lockPositionY", true); });
        k.Hide();
        Assert.False(k.gameObject.activeSelf);
        k.ShowAndPrepare();
        Assert.True(k.gameObject.activeSelf);
        // The anchor at (0,1,0) faces +x, and the key appears 0.5 behind it at x -0.5.
        // lockPositionY keeps y at 0 instead of the anchor's 1.
        Assert.True(Vector3.Distance(new Vector3(-0.5f, 0, 0), k.transform.position) < 1e-4f, k.transform.position.ToString());
        k.ExecuteStab();
        Host.Run(0.25f);
        // Partway through the stab, the key lies between its start and the anchor's x.
        Assert.InRange(k.transform.position.x, -0.3f, -0.2f);
        Host.Run(0.3f);
        Assert.True(Vector3.Distance(Vector3.zero, k.transform.position) < 1e-4f);
        anchor.position = new Vector3(3, 1, 0);
        // The anchor has moved, yet the stab still ends at the origin, so it does not follow an
        // anchor moved after ShowAndPrepare.
        k.ExecuteStab();
        Host.Run(0.6f);
        Assert.True(Vector3.Distance(Vector3.zero, k.transform.position) < 1e-4f);
        Host.Set(k, "targetAnchor", null);
        k.ShowAndPrepare();
        // With no anchor, ShowAndPrepare logs a warning.
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
    }

    [Fact]
    public void PalmStomachRubAnimatorCirclesThePalmAroundTheCentre()
    {
        Host.Reset();
        var palm = EventFields.Go("Palm").transform;
        palm.rotation = Quaternion.Euler(10, 20, 30);
        var center = EventFields.Go("Center").transform;
        center.position = new Vector3(0, 1, 0);
        int starts = 0;
        var a = Scene.Add<PalmStomachRubAnimator>(c => { c.handPalm = palm; c.stomachCenter = center; c.onStartRub.AddListener(() => starts++); });
        var seen = new List<Vector3>();
        for (int i = 0; i < 60; i++)
        {
            Host.Step();
            var d = palm.position - center.position;
            Assert.InRange(Mathf.Abs(d.z), 0f, 0.0201f);
            // The palm stays 0.15 from the centre in the XY plane, with at most 0.02 of z wobble.
            Assert.Equal(0.15f, new Vector2(d.x, d.y).magnitude, 3);
            seen.Add(d);
        }
        // Thirty steps apart the palm is well round the circle: more than 0.2 away on a 0.3
        // diameter.
        Assert.True(Vector3.Distance(seen[0], seen[30]) > 0.2f);
        // Only position is driven, so the palm keeps its rotation.
        Assert.Equal(Quaternion.Euler(10, 20, 30), palm.rotation);
        a.SetActive(false);
        var stopped = palm.position;
        Host.Run(0.5f);
        Assert.Equal(stopped, palm.position);
        a.SetActive(true);
        Host.Step();
        // onStartRub fires on the first enable and again after re-enabling, giving 2.
        Assert.Equal(2, starts);
    }

    [Fact]
    public void PalmStomachRubAnimatorKeepsAGentleSpeedAfterRunningLong()
    {
        Host.Reset();
        var palm = EventFields.Go("Palm").transform;
        var center = EventFields.Go("Center").transform;
        Scene.Add<PalmStomachRubAnimator>(c => { c.handPalm = palm; c.stomachCenter = center; });
        Host.Run(30f);
        for (int i = 0; i < 60; i++)
        {
            var before = palm.position;
            Host.Step();
            // After 30 s of running, each step still moves the palm at most 0.012, so the speed
            // doesn't build up over time.
            Assert.InRange(Vector3.Distance(before, palm.position), 0f, 0.012f);
        }
    }
}
