/*
 * Polls the field of view of one or more cameras every frame and logs a warning with camera state
 * and a stack trace whenever the value has moved by more than a threshold since the last recorded
 * value. Awake resolves the camera list, falling back to a Camera on the same object, and seeds
 * the per-camera baseline and last-log arrays that Update then reads and advances. A per-camera
 * cooldown limits how often warnings are written, and LogFovSnapshot prints every camera's state
 * on demand.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// カメラのFOV値を毎フレーム監視し、変化を検出したときにログ出力する。
/// FOVが誰によって変更されたかを特定することが目的。
/// 原因特定後は削除してよいデバッグ用コンポーネント。
/// </summary>
public class CameraFovWatcher : MonoBehaviour
{
    [Header("監視対象カメラ（空なら自身のCameraを使用）")]
    public Camera[] watchedCameras;

    [Header("FOV変化の検出閾値（この値より大きい変化を検出）")]
    [Range(0.01f, 5f)]
    public float changeThreshold = 0.1f;

    [Header("ログ出力間隔（秒）：同じカメラの連続ログを抑制")]
    [Range(0f, 2f)]
    public float logCooldown = 0.5f;

    [Header("毎フレームの現在FOVをログに出す（重いので確認後はOFFに）")]
    public bool verboseEveryFrame = false;

    private float[] lastFovValues;
    private float[] lastLogTime;

    private void Awake()
    {
        if (watchedCameras == null || watchedCameras.Length == 0)
        {
            Camera cam = GetComponent<Camera>();
            if (cam != null)
                watchedCameras = new Camera[] { cam };
            else
            {
                Debug.LogWarning("[CameraFovWatcher] 監視対象カメラが見つかりません。Inspectorで設定してください。", this);
                enabled = false;
                return;
            }
        }

        // Both arrays run in parallel with watchedCameras, so the list must not be resized after
        // Awake; null slots keep zero and are skipped in Update.
        lastFovValues = new float[watchedCameras.Length];
        lastLogTime = new float[watchedCameras.Length];
        for (int i = 0; i < watchedCameras.Length; i++)
        {
            if (watchedCameras[i] != null)
            {
                lastFovValues[i] = watchedCameras[i].fieldOfView;
                // A time far in the past makes the first detected change on each camera log at
                // once, since any cooldown in the 0–2 range is already exceeded.
                lastLogTime[i] = -999f;
            }
        }

        Debug.Log($"[CameraFovWatcher] 初期化完了。監視カメラ数={watchedCameras.Length}", this);
    }

    private void Update()
    {
        for (int i = 0; i < watchedCameras.Length; i++)
        {
            Camera cam = watchedCameras[i];
            if (cam == null) continue;

            float currentFov = cam.fieldOfView;

            if (verboseEveryFrame)
            {
                Debug.Log(
                    $"[CameraFovWatcher][Frame {Time.frameCount}] {cam.name} FOV={currentFov:F2}",
                    cam
                );
            }

            // The baseline only moves when the threshold is crossed, so slow drift adds up: with
            // threshold 0.1 and 0.05 per frame, deltas are 0.05, 0.10 and 0.15, and only the third
            // frame is reported.
            float delta = Mathf.Abs(currentFov - lastFovValues[i]);

            if (delta > changeThreshold)
            {
                // Real time is used so the cooldown keeps running while Time.timeScale is zero.
                float now = Time.realtimeSinceStartup;

                if (now - lastLogTime[i] >= logCooldown)
                {
                    // The trace is captured inside this Update, so it shows the frames leading
                    // here rather than the code that changed the FOV.
                    string stackTrace = new System.Diagnostics.StackTrace(true).ToString();

                    Debug.LogWarning(
                        $"[CameraFovWatcher] ⚠ FOV変化検出！\n" +
                        $"  Camera  : {cam.name}\n" +
                        $"  Frame   : {Time.frameCount}\n" +
                        $"  Time    : {Time.time:F3}s\n" +
                        $"  Before  : {lastFovValues[i]:F4}\n" +
                        $"  After   : {currentFov:F4}\n" +
                        $"  Delta   : {delta:F4}\n" +
                        $"  isVR?   : {UnityEngine.XR.XRSettings.isDeviceActive}\n" +
                        $"  StereoMode: {cam.stereoTargetEye}\n" +
                        $"  orthographic: {cam.orthographic}\n" +
                        $"--- C# StackTrace（参考）---\n" +
                        stackTrace,
                        cam
                    );

                    lastLogTime[i] = now;
                }

                // The baseline advances even when the cooldown suppresses the warning, so that
                // change is not reported again later.
                lastFovValues[i] = currentFov;
            }
        }
    }

    public void LogFovSnapshot()
    {
        if (watchedCameras == null) return;
        foreach (var cam in watchedCameras)
        {
            if (cam == null) continue;
            Debug.Log(
                $"[CameraFovWatcher] 📷 スナップショット\n" +
                $"  Camera       : {cam.name}\n" +
                $"  FOV          : {cam.fieldOfView:F4}\n" +
                $"  isVR Active  : {UnityEngine.XR.XRSettings.isDeviceActive}\n" +
                $"  StereoTarget : {cam.stereoTargetEye}\n" +
                $"  Orthographic : {cam.orthographic}\n" +
                $"  Frame        : {Time.frameCount}",
                cam
            );
        }
    }
}
