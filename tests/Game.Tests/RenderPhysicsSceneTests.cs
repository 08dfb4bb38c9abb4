/*
 * Runs three components through Host frames: a dispatcher that reports overlaps with one target
 * collider, a controller that writes blend-shape weights by name, and a Reset component that
 * reloads the first registered scene on PageDown. Each test begins with Host.Reset and advances
 * with Host.Step before asserting.
 */
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class RenderPhysicsSceneTests
{
    [Fact]
    public void PhysicsTriggerDispatcher_fires_once_when_its_trigger_overlaps_the_target()
    {
        Host.Reset();
        var target = new GameObject("Target");
        var targetCol = target.AddComponent<BoxCollider>();
        target.transform.position = new Vector3(5f, 0f, 0f);

        var probe = new GameObject("Probe");
        probe.AddComponent<BoxCollider>();
        // The probe gets a kinematic Rigidbody because Unity reports trigger contacts only when at
        // least one of the two colliders has a body.
        probe.AddComponent<Rigidbody>().isKinematic = true;
        var dispatcher = probe.AddComponent<PhysicsTriggerDispatcher>();
        int hits = 0;
        dispatcher.Initialize(targetCol, () => hits++);

        Host.Step();
        Assert.Equal(0, hits); // apart: no contact

        probe.transform.position = new Vector3(4.5f, 0f, 0f); // boxes now overlap
        // Two steps while the boxes overlap still give one hit, so the callback fires on entry and
        // not on every frame of contact.
        Host.Step();
        Host.Step();
        Assert.Equal(1, hits);
    }

    [Fact]
    public void BlendShapeController_sets_a_weight_by_shape_name()
    {
        Host.Reset();
        var mesh = new Mesh { name = "Face" };
        mesh.AddBlendShapeFrame("Smile", 100f, null, null, null);
        mesh.AddBlendShapeFrame("Blink", 100f, null, null, null);

        var face = new GameObject("Face");
        face.SetActive(false);
        var smr = face.AddComponent<SkinnedMeshRenderer>();
        smr.sharedMesh = mesh;
        var controller = face.AddComponent<BlendShapeController>();
        controller.blendShapeControls = new[]
        {
            new BlendShapeController.BlendShapeControl { name = "Smile", weight = 0f },
            new BlendShapeController.BlendShapeControl { name = "Blink", weight = 0f },
        };
        face.SetActive(true);
        Host.Step();

        // Blink must read 40 while Smile stays 0, so the controller has to map the shape name to
        // that shape's own mesh index.
        controller.SetBlendShapeWeight("Blink", 40f);

        Assert.Equal(40f, smr.GetBlendShapeWeight(mesh.GetBlendShapeIndex("Blink")));
        Assert.Equal(0f, smr.GetBlendShapeWeight(mesh.GetBlendShapeIndex("Smile")));
    }

    [Fact]
    public void Reset_reloads_the_first_scene_and_keeps_the_DontDestroyOnLoad_manager()
    {
        Host.Reset();
        SceneManager.HostRegisterScene("Hub", 0, () => new GameObject("HubRoot"));
        SceneManager.HostSetActiveScene("Hub");

        var manager = new GameObject("Settings").AddComponent<DialogPositionSettingsManager>();
        var prop = new GameObject("Prop");
        new GameObject("Resetter").AddComponent<Reset>();
        int loads = 0;
        SceneManager.sceneLoaded += (s, m) => loads++;

        // Press, step, release, step: the key is down for exactly one frame, and the reload lands
        // on the second step.
        Host.PressKey(KeyCode.PageDown);
        Host.Step();
        Host.ReleaseKey(KeyCode.PageDown);
        Host.Step(); // the load happens at the start of the next frame

        Assert.Equal(1, loads);
        // Unity's == treats a destroyed object as null, so this shows Prop was destroyed by the
        // reload while the manager moved to DontDestroyOnLoad and survived.
        Assert.True(prop == null);
        Assert.True(manager != null);
        Assert.NotNull(GameObject.Find("HubRoot"));
        Assert.Equal("Hub", SceneManager.GetActiveScene().name);
        Assert.Equal("DontDestroyOnLoad", manager.gameObject.scene.name);
    }
}
