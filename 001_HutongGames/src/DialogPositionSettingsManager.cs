/*
 * Keeps one vertical offset for dialog placement that persists between runs. The offset is loaded
 * from PlayerPrefs in Awake and clamped to a configured range. SetVerticalOffset clamps the new
 * value, writes the pref, notifies listeners through VerticalOffsetChanged and schedules a disk
 * flush. Update performs that flush once the delay has passed on unscaled time, and pausing or
 * quitting flushes right away. Only the first instance survives scene loads.
 */
using System;
using UnityEngine;

[AddComponentMenu("VR Helpers/Dialog Position Settings Manager")]
public class DialogPositionSettingsManager : MonoBehaviour
{
    public static DialogPositionSettingsManager Instance { get; private set; }

    [Header("オフセット範囲（m）")]
    [Tooltip("セリフの本来の高さから下げられる最大量")]
    [SerializeField] private float minOffset = -0.10f;
    [Tooltip("セリフの本来の高さから上げられる最大量")]
    [SerializeField] private float maxOffset = 0.55f;
    [Tooltip("初期値。0 は各Canvasに設定済みの本来の高さです。")]
    [SerializeField] private float defaultOffset;

    [Header("PlayerPrefs")]
    [SerializeField] private string playerPrefsKey = "BG2_DialogVerticalOffset";

    [Header("保存")]
    [Tooltip("スライダー操作が止まってからPlayerPrefs.Saveを行うまでの秒数")]
    [SerializeField] private float saveDelaySeconds = 0.50f;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog;

    public event Action<float> VerticalOffsetChanged;

    private float _verticalOffset;
    private bool _savePending;
    private float _saveAtTime;

    public float VerticalOffset => _verticalOffset;
    public float MinOffset => minOffset;
    public float MaxOffset => maxOffset;

    private void Awake()
    {
        // A second copy destroys its whole GameObject, so the first instance and its loaded value
        // are kept.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // A stored value outside the range is clamped on load; for example, 0.8 with a max of 0.55
        // is read back as 0.55.
        _verticalOffset = Mathf.Clamp(
            PlayerPrefs.GetFloat(playerPrefsKey, defaultOffset),
            minOffset,
            maxOffset);
    }

    private void Update()
    {
        if (_savePending && Time.unscaledTime >= _saveAtTime)
        {
            SaveNow();
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            SaveNow();
        }
    }

    private void OnApplicationQuit()
    {
        SaveNow();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void SetVerticalOffset(float value)
    {
        float clamped = Mathf.Clamp(value, minOffset, maxOffset);
        // Skipping near-equal values avoids firing repeated events and re-arming the save timer
        // while a slider holds still.
        if (Mathf.Approximately(_verticalOffset, clamped))
        {
            return;
        }

        _verticalOffset = clamped;
        PlayerPrefs.SetFloat(playerPrefsKey, _verticalOffset);
        _savePending = true;
        // Each change pushes the deadline out, so with a 0.5 s delay the save happens 0.5 s after
        // the last change. Unscaled time keeps this working when timeScale is 0.
        _saveAtTime = Time.unscaledTime + Mathf.Max(0f, saveDelaySeconds);

        VerticalOffsetChanged?.Invoke(_verticalOffset);

        if (enableDebugLog)
        {
            Debug.Log($"[DialogPositionSettingsManager] セリフ位置オフセット = {_verticalOffset:F3}", this);
        }
    }

    public void ResetToDefault()
    {
        SetVerticalOffset(defaultOffset);
        // This flushes at once instead of waiting for the timer. If the offset was already the
        // default, nothing is pending and no save occurs.
        SaveNow();
    }

    public void SaveNow()
    {
        // Saving only when a change is pending stops pause, quit and Update from writing to disk
        // needlessly.
        if (!_savePending)
        {
            return;
        }

        PlayerPrefs.Save();
        _savePending = false;
    }
}
