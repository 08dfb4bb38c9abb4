/*
 * Repeatedly calls VibrateByIndex on an assigned AnimatorVibrationManager after random waits. It
 * uses one of several loop settings, each holding a name, a preset index and a wait range. A loop
 * is started by index or by name, from UnityEvents or from OnEnable when playOnEnable is set.
 * Every start goes through StartLoopWithSetting, which stops any running loop first so at most one
 * coroutine runs, and OnDisable stops the loop.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
public class RandomVibrationLoop : MonoBehaviour
{
    [Header("Target Controller")]
    [Tooltip("操作対象の AnimatorVibrationPreset コンポーネント")]
    [SerializeField] private AnimatorVibrationManager targetVibrator = null;

    [Header("Vibration Loop Settings")]
    [Tooltip("複数のループパターンのリスト")]
    [SerializeField] private LoopSetting[] loopSettings = null;

    [Header("Behavior Options")]
    [Tooltip("シーン開始時（または有効化時）に自動でループを開始するかどうか")]
    [SerializeField] private bool playOnEnable = false;
    
    [Tooltip("自動開始時に使用するループ設定のインデックス")]
    [SerializeField, Range(0, 10)] private int startIndex = 0;

    [Header("Debug")]
    [SerializeField] private bool enableDebugLog = false;

    private Coroutine loopCoroutine = null;
    private bool isPlaying = false;

    [System.Serializable]
    public class LoopSetting
    {
        [Tooltip("発火させるプリセットのインデックス番号")]
        [Range(0, 10)]
        public int presetIndex = 0;

        [Tooltip("設定の呼び出し名（UnityEvent等からの検索用）")]
        public string settingName = "Default Setting";

        [Tooltip("ランダム間隔の最小値（秒）")]
        [Range(0.1f, 60.0f)]
        public float minInterval = 1.0f;

        [Tooltip("ランダム間隔の最大値（秒）")]
        [Range(0.1f, 60.0f)]
        public float maxInterval = 3.0f;
    }

    private void Awake()
    {
        // Without a target the component disables itself, and both Start methods also refuse to
        // run while it is disabled.
        if (targetVibrator == null)
        {
            Debug.LogError("[RandomVibrationLoop] Target Vibrator が未設定のため無効化します。", this);
            enabled = false;
            return;
        }
    }

    private void OnEnable()
    {
        if (playOnEnable)
        {
            StartVibrationLoopByIndex(startIndex);
        }
    }

    private void OnDisable()
    {
        StopVibrationLoop();
    }

    #region Public Methods (UnityEvent 連携用)

    /// <summary>
    /// 指定したインデックス（0〜10）のループ設定を開始します。
    /// </summary>
    public void StartVibrationLoopByIndex(int index)
    {
        if (!enabled || targetVibrator == null)
        {
            return;
        }

        // Out-of-range indices and missing settings are ignored, and the error is only logged when
        // debug logging is on.
        if (loopSettings == null || index < 0 || index >= loopSettings.Length)
        {
            if (enableDebugLog)
            {
                Debug.LogError($"[RandomVibrationLoop] インデックス {index} は範囲外か、設定がありません。", this);
            }
            return;
        }

        StartLoopWithSetting(loopSettings[index]);
    }

    /// <summary>
    /// 指定した呼び出し名（settingName）をもとにループ設定を開始します。
    /// 【メリット】インデックス番号を直接指定しなくても、名前だけで設定パターンを呼び出せるため、保守性が大幅に向上します。
    /// </summary>
    public void StartVibrationLoopByName(string settingName)
    {
        if (!enabled || targetVibrator == null || loopSettings == null)
        {
            return;
        }

        for (int i = 0; i < loopSettings.Length; i++)
        {
            // This is an exact, case-sensitive string match, and with duplicate names the first
            // entry in the list wins.
            if (loopSettings[i].settingName == settingName)
            {
                StartLoopWithSetting(loopSettings[i]);
                return;
            }
        }

        if (enableDebugLog)
        {
            Debug.LogWarning($"[RandomVibrationLoop] 名前 '{settingName}' の設定が見つかりません。", this);
        }
    }

    #endregion

    private void StartLoopWithSetting(LoopSetting setting)
    {
        // Stopping first means a new setting replaces a running loop rather than adding a second
        // one.
        StopVibrationLoop();

        float min = setting.minInterval;
        float max = setting.maxInterval;

        if (min > max)
        {
            if (enableDebugLog)
            {
                Debug.LogWarning($"[RandomVibrationLoop] {setting.settingName}: minInterval が maxInterval より大きいため修正します。", this);
            }
            // A reversed range collapses to max; for example, min 5 and max 2 give a fixed
            // 2-second wait every time.
            min = max;
        }

        loopCoroutine = StartCoroutine(VibrationLoopRoutine(setting.presetIndex, min, max));
        isPlaying = true;
        
        if (enableDebugLog)
        {
            Debug.Log($"[RandomVibrationLoop] ループ開始: {setting.settingName} (PresetIndex = {setting.presetIndex})", this);
        }
    }

    public void StopVibrationLoop()
    {
        if (loopCoroutine != null)
        {
            StopCoroutine(loopCoroutine);
            loopCoroutine = null;
        }

        isPlaying = false;

        if (enableDebugLog)
        {
            Debug.Log("[RandomVibrationLoop] ループ停止", this);
        }
    }

    private IEnumerator VibrationLoopRoutine(int presetIndex, float minInterval, float maxInterval)
    {
        while (true)
        {
            // Float Random.Range includes both ends, so the wait lies in [min, max].
            float waitTime = Random.Range(minInterval, maxInterval);
            
            float elapsed = 0.0f;
            // Summing Time.deltaTime per frame makes the wait follow scaled game time and end on
            // the first frame at or past it, so a vibration can come slightly after waitTime.
            while (elapsed < waitTime)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }

            // The preset index is passed on unchecked; its range is up to AnimatorVibrationManager.
            targetVibrator.VibrateByIndex(presetIndex);
        }
    }
}
