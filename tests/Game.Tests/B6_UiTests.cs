using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

public class B6_UiTests
{
    static void Near(Vector3 want, Vector3 got) => Assert.True((want - got).magnitude < 1e-3f, $"{want} vs {got}");

    [Fact]
    public void RectTransformLocalPoseListMover_applies_named_or_indexed_poses()
    {
        Host.Reset();
        var m = Scene.Add<RectTransformLocalPoseListMover>(c =>
        {
            c.targetPoses.Add(new RectTransformLocalPoseListMover.NamedRectLocalPose { name = "Up", localPosition = new Vector3(0, 10, 0), localEulerAngles = new Vector3(0, 0, 45) });
            c.targetPoses.Add(new RectTransformLocalPoseListMover.NamedRectLocalPose { name = "Side", localPosition = new Vector3(5, 0, 0), applyRotation = false });
            c.defaultMode = RectTransformLocalPoseListMover.DefaultSelectMode.Name; c.defaultName = "Side";
        });
        var rt = m.GetComponent<RectTransform>();
        Host.Step();
        Near(new Vector3(5, 0, 0), rt.localPosition);
        m.onMoveToIndex.Invoke(0);
        Near(new Vector3(0, 10, 0), rt.localPosition);
        m.MoveToByName("Side");
        m.MoveToByIndex(9);
        Near(new Vector3(5, 0, 0), rt.localPosition);
        Assert.Equal(45f, rt.localEulerAngles.z, 2);
        m.AddCurrentPoseToList();
        Assert.Equal("Pose_2", m.targetPoses[2].name);
        m.enabled = false;
        m.MoveToByIndex(0);
        Near(new Vector3(5, 0, 0), rt.localPosition);
    }

    [Fact]
    public void RectTransformPositionListMover_sets_anchored_position_and_z_rotation()
    {
        Host.Reset();
        var m = Scene.Add<RectTransformPositionListMover>(c =>
        {
            c.targetPoses.Add(new RectTransformPositionListMover.NamedRectPose { name = "A", anchoredPosition = new Vector2(10, 20), rotationZ = 90 });
            c.targetPoses.Add(new RectTransformPositionListMover.NamedRectPose { name = "B", anchoredPosition = new Vector2(-5, 0), applyRotation = false });
            c.defaultMode = RectTransformPositionListMover.DefaultSelectMode.Index; c.defaultIndex = 0;
            c.logLevel = RectTransformPositionListMover.LogLevel.Error;
        });
        var rt = m.GetComponent<RectTransform>();
        Host.Step();
        Assert.Equal(new Vector2(10, 20), rt.anchoredPosition);
        Assert.Equal(90f, rt.localEulerAngles.z, 2);
        m.onMoveToName.Invoke("B");
        Assert.Equal(new Vector2(-5, 0), rt.anchoredPosition);
        Assert.Equal(90f, rt.localEulerAngles.z, 2);
        m.MoveToByName("Nope");
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("Nope"));
        m.SetRotationZ(30f);
        Assert.Equal(30f, rt.localEulerAngles.z, 2);
    }
}
