/*
 * Tests camera-facing sprites and canvases, a camera switcher and singleton managers,
 * render-texture hookup, photo capture, focus-based frame-rate limits, exposure offsets,
 * front-drawn material clones and light intensity blending. Each test resets Host, creates a
 * camera with Cam where one is needed, adds the component with Scene.Add and advances frames with
 * Host.Step or Host.Run. The manager singletons are checked for destroying a second instance and
 * for moving to the DontDestroyOnLoad scene.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.XR;
using Xunit;

// Cameras, billboards, render targets, frame rate and exposure.
public class CameraTests
{
    static void Near(Vector3 want, Vector3 got) => Assert.True((want - got).magnitude < 1e-3f, $"{want} vs {got}");

    /// <summary>
    /// The default MainCamera tag lets components that look up the main camera find this one.
    /// </summary>
    static Camera Cam(Vector3 pos, string tag = "MainCamera", string name = "Cam")
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.position = pos;
        return go.AddComponent<Camera>();
    }

    [Fact]
    public void BillboardSpriteFollowCamera_faces_then_follows_the_main_camera()
    {
        Host.Reset();
        var cam = Cam(Vector3.zero);
        cam.transform.rotation = Quaternion.Euler(0, 90, 0);
        var b = Scene.Add<BillboardSpriteFollowCamera>(x => { x.followPosition = true; x.transform.position = new Vector3(0, 0, 5); });
        Assert.NotNull(b.GetComponent<SpriteRenderer>());
        Host.Step();
        // The camera at the origin faces +x after the 90° yaw, and the follow places the sprite 2
        // units in front of it, at (2,0,0).
        Near(new Vector3(2, 0, 0), b.transform.position);
        // The first frame still faces along the camera-to-old-position direction, (0,0,5), which
        // is +z; the second frame faces the new position along +x.
        Near(Vector3.forward, b.transform.forward);
        Host.Step();
        Near(Vector3.right, b.transform.forward);
    }

    [Fact]
    public void BillboardSpriteRenderer_turns_to_camera_with_optional_y_lock()
    {
        Host.Reset();
        var cam = Cam(new Vector3(5, 10, 0));
        var locked = Scene.Add<BillboardSpriteRenderer>(x => Scene.Set(x, "lockYRotation", true));
        var free = Scene.Add<BillboardSpriteRenderer>(x => Scene.Set(x, "targetCamera", cam));
        var overhead = Scene.Add<BillboardSpriteRenderer>(x => { Scene.Set(x, "lockYRotation", true); Scene.Set(x, "targetCamera", cam); x.transform.position = new Vector3(5, 0, 0); });
        Host.Step();
        // The locked billboard uses the main camera at (5,10,0): the camera-to-object vector
        // (-5,-10,0) flattened on y gives -x.
        Near(Vector3.left, locked.transform.forward);
        Near(new Vector3(-5, -10, 0).normalized, free.transform.forward);
        // Directly under the camera the flattened vector is zero, and the expected result is plain
        // +z.
        Near(Vector3.forward, overhead.transform.forward);
    }

    [Fact]
    public void CanvasLookAtCamera_faces_away_from_camera_plus_offset()
    {
        Host.Reset();
        Cam(new Vector3(0, 0, -5));
        var c = Scene.Add<CanvasLookAtCamera>(x => x.rotationOffset = new Vector3(0, 90, 0));
        Host.Step();
        // Facing away from the camera at (0,0,-5) gives +z, and the 90° yaw offset turns it to +x.
        Near(Vector3.right, c.transform.forward);
    }

    [Fact]
    public void CameraManager_keeps_one_camera_active_and_one_instance()
    {
        Host.Reset();
        Camera a = Cam(Vector3.zero, "Untagged", "A"), c = Cam(Vector3.zero, "Untagged", "C");
        // The null entry is dropped, leaving three cameras, and start index 5 ends on the last
        // camera, C.
        var m = Scene.Add<CameraManager>(x => { Scene.Set(x, "cameras", new List<Camera> { a, null, Cam(Vector3.zero, "Untagged", "B"), c }); Scene.Set(x, "initialCameraIndex", 5); });
        Assert.Equal(3, m.CameraCount);
        Assert.Equal("C", m.ActiveCamera.name);
        Assert.False(a.gameObject.activeSelf);
        Assert.Contains("[CameraManager] カメラリストを初期化しました。カメラ数: 3", Host.Log);

        m.SwitchCamera(0);
        Assert.True(a.gameObject.activeSelf);
        Assert.False(c.gameObject.activeSelf);
        // Index 3 is out of range for three cameras; it is logged and the active camera stays A.
        m.SwitchCamera(3);
        Assert.Equal("A", m.ActiveCamera.name);
        Assert.Contains("[CameraManager] 無効なカメラインデックス: 3", Host.Log);
        Assert.Null(m.GetCamera(-1));

        var dup = Scene.Add<CameraManager>();
        // Destroy is deferred to the end of the frame, so a step is needed before the duplicate
        // reads as null.
        Host.Step();
        Assert.True(dup == null);
        Assert.Same(m, CameraManager.Instance);
        Assert.Equal("DontDestroyOnLoad", m.gameObject.scene.name);
    }

    [Fact]
    public void CameraToRenderTextureAlpha_points_camera_at_texture_once()
    {
        Host.Reset();
        var cam = Cam(Vector3.zero);
        cam.targetTexture = new RenderTexture(8, 8, 0);
        var rt = new RenderTexture(4, 4, 0, RenderTextureFormat.R8) { name = "RT" };
        int fired = 0;
        var c = Scene.Add<CameraToRenderTextureAlpha>(x =>
        {
            x.targetCamera = cam; x.targetRenderTexture = rt; x.debugLog = true;
            x.onRenderTextureSet.AddListener(() => fired++);
        });
        // The texture is assigned as soon as the component is added; the explicit call accounts
        // for the single onRenderTextureSet.
        Assert.Same(rt, cam.targetTexture);
        c.SetupRenderTexture();
        Assert.Equal(1, fired);
        // R8 has no alpha channel, and the test expects a warning for it.
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("α未対応"));
        Assert.Contains("[CameraToRenderTextureAlpha] RenderTextureをセットしました: RT", Host.Log);
        Assert.Same(rt, c.GetRenderTexture());
    }

    [Fact]
    public void VRPhotoCaptureManager_takes_photos_up_to_its_limit()
    {
        Host.Reset();
        var cam = Cam(Vector3.zero, "Untagged");
        var old = new RenderTexture(2, 2, 0);
        cam.targetTexture = old;
        var taken = new List<Texture2D>();
        var m = Scene.Add<VRPhotoCaptureManager>(x =>
        {
            x.photoCamera = cam; x.photoWidth = 4; x.photoHeight = 2; x.photoLimit = 2; x.enableDebugLog = true;
            x.onPhotoTaken.AddListener(taken.Add);
        });
        m.TakePhoto();
        m.TakePhoto();
        m.TakePhoto();
        // With photoLimit 2, the third TakePhoto is rejected and logged, and each photo has the
        // configured 4×2 size.
        Assert.Equal(2, taken.Count);
        Assert.Equal(taken, m.photoList);
        Assert.Equal((4, 2), (taken[0].width, taken[0].height));
        // Capturing restores the camera's previous target texture and clears RenderTexture.active.
        Assert.Same(old, cam.targetTexture);
        Assert.Null(RenderTexture.active);
        Assert.Contains("[VRPhotoCaptureManager] 撮影上限に達しています", Host.Log);
        Assert.False(m.CanTakePhoto());

        var mat = new Material((Shader)null);
        m.ApplyPhotoToMaterial(1, mat);
        Assert.Same(taken[1], mat.mainTexture);
        m.ClearAllPhotos();
        // The cleared textures are destroyed, which only shows after a frame.
        Host.Step();
        Assert.True(taken[0] == null);
        Assert.True(m.CanTakePhoto());
    }

    [Fact]
    public void VRFocusFrameRateLimiter_lowers_fps_without_focus_or_headset()
    {
        Host.Reset();
        var hmd = InputDevices.HostConnect("HMD", InputDeviceCharacteristics.HeadMounted);
        Scene.Add<VRFocusFrameRateLimiter>();
        Host.Step();
        // -1 is Unity's platform-default frame rate, used while the app has focus and the headset
        // is worn.
        Assert.Equal(-1, Application.targetFrameRate);
        Application.HostSetFocus(false);
        Assert.Equal(15, Application.targetFrameRate);
        Application.HostSetFocus(true);
        Assert.Equal(-1, Application.targetFrameRate);

        hmd.HostSetFeatureValue(CommonUsages.userPresence, false);
        // When the headset reports no user presence, the limit drops to 15 within 0.55 s.
        Host.Run(0.55f);
        Assert.Equal(15, Application.targetFrameRate);
        hmd.HostSetFeatureValue(CommonUsages.userPresence, true);
        Host.Run(0.2f);
        // Restoring waits: still 15 after 0.2 s of presence, back to -1 by 0.6 s.
        Assert.Equal(15, Application.targetFrameRate);
        Host.Run(0.4f);
        Assert.Equal(-1, Application.targetFrameRate);
    }

    [Fact]
    public void BrightnessManager_restores_clamps_and_saves_the_exposure_offset()
    {
        Host.Reset();
        var profile = ScriptableObject.CreateInstance<VolumeProfile>();
        profile.Add<ColorAdjustments>();
        var volume = new GameObject("Volume").AddComponent<Volume>();
        volume.sharedProfile = profile;
        PlayerPrefs.SetFloat("BG2_BrightnessOffset", 5f);
        var m = Scene.Add<BrightnessManager>(x => { Scene.Set(x, "brightnessOverrideVolume", volume); Scene.Set(x, "baseExposure", -2f); });
        volume.profile.TryGet(out ColorAdjustments ca);
        // The saved offset 5 is clamped to 3, and exposure is base -2 + 3 = 1, with the override
        // enabled.
        Assert.Equal(3f, m.ExposureOffset);
        Assert.Equal(1f, ca.postExposure.value);
        Assert.True(ca.postExposure.overrideState);
        Assert.Equal("DontDestroyOnLoad", volume.gameObject.scene.name);

        // -10 clamps to -3, giving -2 - 3 = -5 on the volume, and the clamped -3 is what gets
        // saved.
        m.SetExposureOffset(-10f);
        Assert.Equal(-5f, ca.postExposure.value);
        Assert.Equal(-3f, PlayerPrefs.GetFloat("BG2_BrightnessOffset"));
        // Reset means offset 0, so exposure returns to the base -2.
        m.ResetToDefault();
        Assert.Equal(-2f, ca.postExposure.value);

        var dup = Scene.Add<BrightnessManager>();
        Host.Step();
        Assert.True(dup == null);
        Assert.Same(m, BrightnessManager.Instance);
    }

    [Fact]
    public void FrontOfTargetRenderer_clones_target_material_in_front()
    {
        Host.Reset();
        var shader = Shader.HostRegister("Test/Transparent", "_ZTest", "_ZWrite", "_SrcBlend", "_DstBlend");
        var src = new Material(shader) { renderQueue = 3000 };
        var target = new GameObject("Target").AddComponent<MeshRenderer>();
        target.sharedMaterial = src;
        target.sortingOrder = 4;
        var f = Scene.Add<FrontOfTargetRenderer>(x =>
        {
            x.gameObject.AddComponent<MeshRenderer>();
            Scene.Set(x, "targetRenderer", target);
            Scene.Set(x, "tryForceAlwaysOnTop", true);
        });
        var self = f.GetComponent<MeshRenderer>();
        var mat = self.sharedMaterial;
        Assert.NotSame(src, mat);
        // The clone draws 10 queue slots and one sorting order above the target, with ZTest
        // Always; the source material and the target renderer are left unchanged.
        Assert.Equal(3010, mat.renderQueue);
        Assert.Equal(5, self.sortingOrder);
        Assert.Equal((int)CompareFunction.Always, mat.GetInt("_ZTest"));
        Assert.Equal((int)BlendMode.OneMinusSrcAlpha, mat.GetInt("_DstBlend"));
        Assert.Equal(3000, src.renderQueue);
        Assert.Same(src, target.sharedMaterial);

        // Disabling destroys the clone, which reads as null after a frame.
        f.enabled = false;
        Host.Step();
        Assert.True(mat == null);
    }
    [Fact]
    public void LightIntensityController_applies_on_start_then_smooths_to_new_intensity()
    {
        Host.Reset();
        var c = Scene.Add<LightIntensityController>(x =>
        {
            Scene.Set(x, "_applyOnStart", true);
            Scene.Set(x, "_defaultSettings", new LightIntensityController.IntensitySettings { intensity = 3f });
        });
        var light = c.GetComponent<Light>();
        // The component's Light starts at intensity 1 and takes the configured 3 on its first
        // frame.
        Assert.Equal(1f, light.intensity);
        Host.Step();
        Assert.Equal(3f, light.intensity);
        c.ApplyIntensity(new LightIntensityController.IntensitySettings { intensity = 8f, duration = 0.2f });
        Host.Step();
        // Intensity blends toward 8 over the 0.2 s duration, so one step lands between the two
        // values.
        Assert.InRange(light.intensity, 3.01f, 7.9f);
        Host.Run(2f);
        Assert.True(System.Math.Abs(8f - light.intensity) < 0.01f, $"{light.intensity}");
        c.ApplyIntensity(new LightIntensityController.IntensitySettings { intensity = 0f, duration = 0.5f });
        Host.Step();
        // An immediate set overrides the blend toward 0 that is still running, and the value stays
        // at 2.
        c.SetIntensityImmediate(2f);
        Host.Run(0.5f);
        Assert.Equal(2f, light.intensity);
    }
}
