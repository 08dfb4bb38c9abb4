/*
 * Switches Application.targetFrameRate between a focused and an unfocused value. The app counts as
 * focused only while the window has focus and, when presence is watched, the headset reports user
 * presence. OnApplicationFocus and a polling coroutine each update one of these flags and call
 * ApplyFrameRate, which combines the two.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

public class VRFocusFrameRateLimiter : MonoBehaviour
{
    [Header("フォーカスが当たっている時のFPS目標")]
    [Tooltip("VRヘッドセット装着中・ウィンドウフォーカスあり の時のターゲットFPS。\n-1 にするとUnityがHMDのリフレッシュレートに自動同期します（推奨）。")]
    [SerializeField]
    private int focusedTargetFPS = -1;

    [Header("フォーカスが外れた時のFPS目標")]
    [Tooltip("ウィンドウフォーカスを失った時、またはヘッドセットを外した時に適用するFPS上限。\n低いほどGPU使用率が下がります。15〜20程度が推奨。")]
    [SerializeField]
    private int unfocusedTargetFPS = 15;

    [Header("ヘッドセット近接センサーの監視")]
    [Tooltip("OFFにすると、ウィンドウフォーカスのみ監視し、ヘッドセットの着脱は無視します。")]
    [SerializeField]
    private bool watchHeadsetPresence = true;

    [SerializeField]
    [Tooltip("近接センサーの確認間隔（秒）。短いほど反応が早いが負荷も少し増えます。")]
    private float presenceCheckInterval = 0.5f;

    [Header("デバッグ")]
    [Tooltip("ONにすると状態変化をConsoleに出力します。")]
    [SerializeField]
    private bool enableDebugLog = true;

    // ---- 内部状態 ----
    private bool _windowHasFocus = true;
    /// <summary>
    /// Both flags start true, so the first ApplyFrameRate in Start uses the focused rate; if
    /// presence is not watched, this flag never changes.
    /// </summary>
    private bool _headsetMounted = true;
    private Coroutine _presenceRoutine;

    private void Start()
    {
        ApplyFrameRate();

        if (watchHeadsetPresence)
        {
            _presenceRoutine = StartCoroutine(HeadsetPresenceWatcher());
        }
    }

    private void OnDestroy()
    {
        if (_presenceRoutine != null)
        {
            StopCoroutine(_presenceRoutine);
        }
    }

    /// <summary>Unity標準のウィンドウフォーカスイベント。</summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        // Repeated events with the same state are ignored, so the rate and the log change only on
        // a real transition.
        if (_windowHasFocus == hasFocus) return;

        _windowHasFocus = hasFocus;
        Log($"ウィンドウフォーカス: {(hasFocus ? "取得" : "喪失")}");
        ApplyFrameRate();
    }

    /// <summary>
    /// VR近接センサー(User Presence)をポーリングし、
    /// ヘッドセットの着脱を検知します。
    /// </summary>
    private IEnumerator HeadsetPresenceWatcher()
    {
        // Built once with the interval read at start-up, so later edits to presenceCheckInterval
        // do not apply; real-time waits keep polling even when Time.timeScale is 0.
        var interval = new WaitForSecondsRealtime(presenceCheckInterval);

        while (true)
        {
            yield return interval;

            var mounted = IsHeadsetMounted();
            if (mounted == _headsetMounted) continue;

            _headsetMounted = mounted;
            Log($"ヘッドセット: {(_headsetMounted ? "装着" : "取り外し")} を検知");
            ApplyFrameRate();
        }
    }

    /// <summary>
    /// XR入力デバイスから userPresence フィーチャーを読み取り、ヘッドセット着用状態を返します。
    /// デバイスが見つからない場合・取得できない場合はデフォルトで true（装着中扱い）にします。
    /// </summary>
    private bool IsHeadsetMounted()
    {
        var devices = new List<InputDevice>();
        InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.HeadMounted, devices);

        if (devices.Count == 0)
        {
            // HMD デバイスが見つからない場合は安全側（装着中）に倒す
            return true;
        }

        // Only the first head-mounted device is checked, and a device that does not report
        // userPresence also counts as mounted.
        var device = devices[0];
        return device.TryGetFeatureValue(CommonUsages.userPresence, out var present) ? present : true;
    }

    private void ApplyFrameRate()
    {
        var focused = _windowHasFocus && _headsetMounted;
        // A focused value of -1 is passed through unchanged, which leaves the frame rate to the
        // platform default.
        var targetFPS = focused ? focusedTargetFPS : unfocusedTargetFPS;

        Application.targetFrameRate = targetFPS;
        Log($"FPS設定 → {(targetFPS == -1 ? "HMD自動同期(-1)" : targetFPS.ToString())} " +
            $"[フォーカス:{_windowHasFocus} / ヘッドセット:{_headsetMounted}]");
    }

    private void Log(string message)
    {
        if (enableDebugLog)
        {
            Debug.Log($"[{nameof(VRFocusFrameRateLimiter)}] {message}");
        }
    }
}
