/*
 * Shakes a target Transform, this one by default, for a short time using named presets of
 * amplitude, angle, duration and pass count. VibrateWithPreset starts VibrateRoutine, which
 * records the rest pose, moves position and rotation along a sine curve on each pass and snaps
 * back afterwards. New requests are ignored while a shake runs. When looping is on, Update fires
 * one preset at a fixed interval. StopVibration, SetLoop(false) and deactivation of the object end
 * a running shake and restore the rest pose.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 指定されたTransformに対して、プリセットを用いた振動演出を与えます。
/// </summary>
[HelpURL("https://docs.unity3d.com/2022.3/Documentation/ScriptReference/index.html")]
public class AnimatorVibrationManager : MonoBehaviour
{
    [System.Serializable]
    public class VibrationPreset
    {
        public string name = "NewPreset";
        /// <summary>
        /// Largest local position offset, used as the radius of the random sphere in
        /// VibrateRoutine.
        /// </summary>
        [Range(0f, 0.5f)] public float amplitude = 0.05f;
        /// <summary>
        /// Largest rotation in degrees on each axis.
        /// </summary>
        [Range(0f, 90f)] public float angle = 10f;
        /// <summary>
        /// Seconds per pass.
        /// </summary>
        [Range(0.01f, 2f)] public float duration = 0.15f;
        /// <summary>
        /// Passes per shake, each with a new random direction.
        /// </summary>
        [Range(1, 10)] public int vibrationCount = 1;
    }

    [Header("Target Settings")]
    [Tooltip("振動対象のTransform（ボーン等）")]
    [SerializeField] private Transform target;

    [Header("Preset Settings")]
    [SerializeField] private List<VibrationPreset> vibrationPresets = new List<VibrationPreset>
    {
        new VibrationPreset { name = "Soft", amplitude = 0.01f, angle = 3f, duration = 0.10f, vibrationCount = 1 },
        new VibrationPreset { name = "Normal", amplitude = 0.03f, angle = 8f, duration = 0.14f, vibrationCount = 2 },
        new VibrationPreset { name = "Strong", amplitude = 0.07f, angle = 16f, duration = 0.20f, vibrationCount = 3 }
    };

    [Header("Loop Settings")]
    [Tooltip("ループ再生を有効にするか")]
    [SerializeField] private bool loopEnabled = false;
    [Tooltip("ループ再生時に使用するプリセット名")]
    [SerializeField] private string loopPresetName = "Normal";

    [Tooltip("ループ実行の間隔（秒）")]
    [SerializeField, Range(0.05f, 5.0f)] private float loopInterval = 0.5f;

    [Header("Events")]
    public UnityEvent onVibrate;

    [Header("Debug Info")]
    [SerializeField] private string currentPresetName = "";

    private Coroutine _routine;
    /// <summary>
    /// Set from the routine's first step until it finishes or StopVibration runs; VibrateWithPreset
    /// refuses to start while it is set.
    /// </summary>
    private bool _isVibrating;
    /// <summary>
    /// Rest pose, captured in Awake and again at the start of each shake, so moves made between
    /// shakes become the new rest pose.
    /// </summary>
    private Vector3 _originalPos;
    private Quaternion _originalRot;
    private float _loopTimer;

    private void Awake()
    {
        if (target == null) target = transform;
        _originalPos = target.localPosition;
        _originalRot = target.localRotation;
    }

    private void OnDisable()
    {
        // Deactivation halts coroutines, so the running shake is ended and the rest pose restored.
        if (_isVibrating && !gameObject.activeInHierarchy) StopVibration();
    }

    private void Update()
    {
        if (!loopEnabled) return;

        _loopTimer += Time.deltaTime;
        // The timer resets to 0 instead of subtracting the interval, so frame overshoot adds to
        // each gap. Ticks that land during a shake are dropped: Strong (3 × 0.20 s) with a 0.5 s
        // interval is still running at the next tick.
        if (_loopTimer >= loopInterval)
        {
            VibrateByName(loopPresetName);
            _loopTimer = 0;
        }
    }

    /// <summary>
    /// 名前指定呼び出し
    /// </summary>
    public void VibrateByName(string presetName)
    {
        VibrationPreset foundPreset = null;
        for (int i = 0; i < vibrationPresets.Count; i++)
        {
            // The first preset with a matching name wins; an unknown name does nothing.
            if (vibrationPresets[i] != null && vibrationPresets[i].name == presetName)
            {
                foundPreset = vibrationPresets[i];
                break;
            }
        }

        if (foundPreset != null) VibrateWithPreset(foundPreset);
    }

    /// <summary>
    /// インデックス指定呼び出し
    /// </summary>
    public void VibrateByIndex(int index)
    {
        if (index >= 0 && index < vibrationPresets.Count && vibrationPresets[index] != null)
        {
            VibrateWithPreset(vibrationPresets[index]);
        }
    }

    /// <summary>
    /// ループ有効/無効を切り替え
    /// </summary>
    public void SetLoop(bool active)
    {
        loopEnabled = active;

        // 無効化時はタイマーリセットを徹底（即時発火防止）
        if (!active)
        {
            _loopTimer = 0f;
            // Also ends a shake already in progress, not only future loop ticks.
            StopVibration();
        }
    }

    /// <summary>
    /// Toggle処理をネイティブなC#メソッドとして提供
    /// </summary>
    public void ToggleLoop()
    {
        SetLoop(!loopEnabled);
    }

    [ContextMenu("Vibrate (First Preset)")]
    public void Vibrate()
    {
        if (vibrationPresets.Count > 0) VibrateWithPreset(vibrationPresets[0]);
    }

    public void VibrateWithPreset(VibrationPreset preset)
    {
        // Manual calls made during a looped shake are dropped too.
        if (_isVibrating || target == null || preset == null) return;

        if (_routine != null) StopCoroutine(_routine);
        _routine = StartCoroutine(VibrateRoutine(preset));

        currentPresetName = preset.name;
        onVibrate?.Invoke();
    }

    /// <summary>
    /// 振動を強制停止し、位置を物理的に回復させる
    /// </summary>
    public void StopVibration()
    {
        if (_routine != null)
        {
            StopCoroutine(_routine);
            _routine = null;
        }
        ResetTransform();
        _isVibrating = false;
    }

    private void ResetTransform()
    {
        if (target == null) return;
        target.localPosition = _originalPos;
        target.localRotation = _originalRot;
    }

    private IEnumerator VibrateRoutine(VibrationPreset preset)
    {
        _isVibrating = true;
        _originalPos = target.localPosition;
        _originalRot = target.localRotation;

        for (var count = 0; count < preset.vibrationCount; count++)
        {
            var t = 0f;
            // Direction and angles are drawn once per pass, then scaled by the curve below.
            Vector3 randomOffset = Random.insideUnitSphere * preset.amplitude;
            Vector3 randomAngles = new Vector3(Random.Range(-preset.angle, preset.angle), Random.Range(-preset.angle, preset.angle), Random.Range(-preset.angle, preset.angle));

            while (t < preset.duration)
            {
                // 振幅を滑らかに変化させ、0に戻ることを保証
                float factor = Mathf.Sin((t / preset.duration) * Mathf.PI);
                // The sine rises from 0 to full strength mid-pass and falls back: with a duration
                // of 0.14 s, t = 0.07 gives sin(π/2) = 1, the full offset.
                target.localPosition = _originalPos + (randomOffset * factor);
                target.localRotation = _originalRot * Quaternion.Euler(randomAngles * factor);

                t += Time.deltaTime;
                yield return null;
            }

            // t stays below the duration, so the last frame is slightly off the rest pose; this
            // snaps it back, and the next yield holds the rest pose for one frame between passes.
            ResetTransform();
            yield return null;
        }

        ResetTransform();
        _isVibrating = false;
        // Cleared so that a later StopVibration or VibrateWithPreset does not try to stop a
        // routine that has already finished.
        _routine = null;
    }
}
