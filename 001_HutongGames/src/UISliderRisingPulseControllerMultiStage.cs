/*
 * Drives a rising gauge in which a base value climbs by riseSpeed per second and a random offset
 * is added to it, with the sum clamped to minValue..maxValue and shown on the slider and label
 * each frame. MainLoop picks a new offset target every frameInterval frames and optionally eases
 * toward it. It then raises the base, fires each stage threshold once per cycle against the
 * displayed value, and either holds the base at the maximum (Disabled mode) or ends the cycle and
 * jumps back to the reset-to point. ForceResetCycle starts a new cycle and clears the stage flags.
 * The public setters change parameters at runtime, and the loop starts on enable and stops on
 * disable.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using UnityEngine.Events;

public class UISliderRisingPulseControllerMultiStage : MonoBehaviour
{
    [Header("対象 UI")]
    [SerializeField] private Slider targetSlider;
    [SerializeField] private TMP_Text valueLabel;

    [Header("スライダー範囲同期（任意）")]
    [Tooltip("ON: Awakeでスライダーのmin/maxをこのクラスの値に合わせる / OFF: スライダー側の設定値をそのまま採用")]
    [SerializeField] private bool syncSliderRangeOnAwake = false;
    /// <summary>
    /// Range used for every clamp in this class; when a slider is assigned, Awake either pushes it
    /// onto the slider or replaces it with the slider's own range.
    /// </summary>
    [SerializeField] private float minValue = 0f;
    [SerializeField] private float maxValue = 100f;

    // ================= リセット仕様 =================
    public enum ResetMode
    {
        Disabled,       // リセット無し（常に上がり続け、最大値でクランプ停止）
        ByNormalized,   // 割合（0～1）でリセット地点／戻し地点を指定
        ByAbsolute      // それぞれを絶対値で指定
    }

    [Header("リセット(サイクル)設定")]
    [Tooltip("Disabled: リセット無し / ByNormalized: 割合(0～1)でリセット / ByAbsolute: 絶対値でリセット")]
    [SerializeField] private ResetMode resetMode = ResetMode.Disabled;

    [Tooltip("ByNormalized時: リセット後に戻す割合（0～1）")]
    [SerializeField] private float resetToNormalized = 0f;

    [Tooltip("ByAbsolute時: リセット後に戻す値（スライダー実値）")]
    [SerializeField] private float resetToValue = 0f;

    // ================= 上昇＆パルス =================
    [Header("上昇＆パルス設定")]
    [Tooltip("基準値の上昇速度（1秒あたり）")]
    [SerializeField] private float riseSpeed = 5f;

    [Tooltip("何フレームごとに新しいランダム揺れ目標値を生成するか（1～3推奨）")]
    [SerializeField] private int frameInterval = 2;

    [Tooltip("ランダム揺れの最大振幅（±幅）")]
    [SerializeField] private float maxPulseAmplitude = 3f;

    [Tooltip("最大値付近で振幅を自動縮小する（安定感）")]
    [SerializeField] private bool scaleAmplitudeNearMax = true;

    [Tooltip("揺れをLerpで補間するか（ON推奨）")]
    [SerializeField] private bool smoothTransition = true;

    [Tooltip("補間スピード（smoothTransition有効時）")]
    [SerializeField] private float smoothSpeed = 12f;

    [Tooltip("整数表示にする（0～100ゲージ等）")]
    [SerializeField] private bool roundToInt = true;

    [Tooltip("どのステージを超えたかを通知（インデックスを引数で送る）")]
    public UnityEvent<int> OnStageTriggeredIndex;

    // ================= リセットトリガー値 =================
    [Tooltip("ByNormalized時: この割合に到達したらリセット（0～1）")]
    [SerializeField] private float resetAtNormalized = 1f;

    [Tooltip("ByAbsolute時: この値に到達したらリセット（スライダー実値）")]
    [SerializeField] private float resetAtValue = 100f;

    // ================= 多段しきい値イベント =================
    [Header("多段しきい値（サイクル内は一度だけ発火）")]
    [Tooltip("スライダー実値で指定（例：25, 50, 75, 100）。昇順推奨。")]
    [SerializeField] private float[] stageThresholds = new float[] { 25f, 50f, 75f, 100f };

    [Tooltip("各ステージ到達時に一度だけ発火するイベント（配列長は stageThresholds と同じに）")]
    [SerializeField] private UnityEvent[] onStageTriggered = new UnityEvent[4]; // 個別に配線可能

    // ================= ライフサイクル=================
    [Header("サイクルイベント")]
    [Tooltip("サイクル開始時（リセット直後）")]
    public UnityEvent OnCycleStarted;

    [Tooltip("サイクル終了時（到達判定直前）")]
    public UnityEvent OnCycleCompleted;

    [Header("汎用イベント")]
    [Tooltip("値が更新されるたび（現在値を渡す）")]
    public UnityEvent<float> OnValueChanged;

    [Tooltip("resetMode=Disabled時、最大値に到達した通知（停止はしない）")]
    public UnityEvent OnReachedMaxWithoutReset;

    // ================= デバッグ =================
    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    // 実行状態
    private Coroutine _routine;
    private bool _running = false;

    private float _baseValue;            // 自然に上がる基準値
    private float _targetPulseOffset;    // 目標ランダム揺れ
    private float _currentPulseOffset;   // 現在のランダム揺れ

    private int _frameCounter = 0;
    private bool _reachedMax;            // Reaching the maximum was notified; cleared when below it

    // ステージの発火管理（サイクル中は一度だけ）
    private bool[] _stageFired;

    void Awake()
    {
        // 範囲の同期（任意）
        if (targetSlider != null)
        {
            // When a slider is assigned, one of these two directions makes it and this class agree
            // on the range; without a slider the serialized min and max are used as they are.
            if (syncSliderRangeOnAwake)
            {
                targetSlider.minValue = minValue;
                targetSlider.maxValue = maxValue;
            }
            else
            {
                // スライダー側の物理範囲をそのまま採用
                minValue = targetSlider.minValue;
                maxValue = targetSlider.maxValue;
            }
        }

        if (frameInterval < 1) frameInterval = 1;
        if (smoothSpeed < 0f) smoothSpeed = 0f;
        if (riseSpeed < 0f) riseSpeed = 0f;
        if (maxPulseAmplitude < 0f) maxPulseAmplitude = 0f;

        // The cycle starts from the slider's current value, clamped into range, rather than always
        // from the minimum.
        _baseValue = targetSlider != null ? targetSlider.value : minValue;
        if (_baseValue < minValue) _baseValue = minValue;
        else if (_baseValue > maxValue) _baseValue = maxValue;

        _targetPulseOffset = 0f;
        _currentPulseOffset = 0f;
        _frameCounter = 0;

        // ステージ配列の初期化
        if (stageThresholds == null)
        {
            stageThresholds = new float[0];
        }
        // Parallel to stageThresholds; every flag false means every stage can fire again.
        _stageFired = new bool[stageThresholds.Length];

        // The offsets are still 0 here, so the first frame shows the clamped base value.
        ApplyToUI(GetDisplayValue());
    }

    void OnEnable()
    {
        // Unlike the fixed-pattern gauge, there is no autoStart flag: enabling the component
        // always starts the loop.
        StartPulse();
    }

    void OnDisable()
    {
        StopPulse();
    }

    // ================= Public API =================
    public void StartPulse()
    {
        if (_running) return;
        _running = true;
        _routine = StartCoroutine(MainLoop());

        if (enableDebugLog)
            Debug.Log($"{nameof(UISliderRisingPulseControllerMultiStage)}: Start", this);
    }

    public void StopPulse()
    {
        if (!_running) return;
        _running = false;
        if (_routine != null)
        {
            StopCoroutine(_routine);
            _routine = null;
        }

        if (enableDebugLog)
            Debug.Log($"{nameof(UISliderRisingPulseControllerMultiStage)}: Stop", this);
    }

    /// <summary>
    /// Only the base is replaced; the current offset remains, so the displayed value can differ
    /// from v by that offset. Stages and resets are checked on the loop's next frame, not here.
    /// </summary>
    public void SetValue(float v)
    {
        if (v < minValue) v = minValue;
        else if (v > maxValue) v = maxValue;
        _baseValue = v;
        ApplyToUI(GetDisplayValue());
        OnValueChanged?.Invoke(GetDisplayValue());
    }

    public void AddValue(float delta)
    {
        // Clamped like SetValue: base 95 plus 10 on a 0..100 range gives 100.
        float v = _baseValue + delta;
        if (v < minValue) v = minValue;
        else if (v > maxValue) v = maxValue;
        _baseValue = v;
        ApplyToUI(GetDisplayValue());
        OnValueChanged?.Invoke(GetDisplayValue());
    }

    // ---------- リセット設定の切替（Raise to Eventから呼びやすいように、int版も用意） ----------
    public void SetResetModeByInt(int mode)
    {
        // Out-of-range integers map to the nearest mode, so -1 becomes Disabled and 5 becomes
        // ByAbsolute.
        if (mode < 0) mode = 0; else if (mode > 2) mode = 2;
        resetMode = (ResetMode)mode;
        if (enableDebugLog) Debug.Log($"{nameof(UISliderRisingPulseControllerMultiStage)}: ResetMode={resetMode}", this);
    }

    /// <summary>ByNormalizedの閾値と戻し地点を同時に設定（0～1）。resetMode は別途 SetResetModeByInt で切替えても可。</summary>
    public void SetResetByNormalized(float at, float to)
    {
        // Only stored; these values matter only while resetMode is ByNormalized.
        at = Mathf.Clamp01(at);
        to = Mathf.Clamp01(to);
        resetAtNormalized = at;
        resetToNormalized = to;
    }

    /// <summary>ByAbsoluteの閾値と戻し地点を同時に設定（スライダー実値）。</summary>
    public void SetResetByAbsolute(float atValue, float toValue)
    {
        // Clamped against the range in force now; GetResetAtValue and GetResetToValue clamp again
        // at use.
        if (atValue < minValue) atValue = minValue; else if (atValue > maxValue) atValue = maxValue;
        if (toValue < minValue) toValue = minValue; else if (toValue > maxValue) toValue = maxValue;
        resetAtValue = atValue;
        resetToValue = toValue;
    }

    public void SetRiseSpeed(float speed)
    {
        if (speed < 0f) speed = 0f;
        riseSpeed = speed;
    }

    public void SetPulseAmplitude(float amp)
    {
        if (amp < 0f) amp = 0f;
        maxPulseAmplitude = amp;
    }

    public void SetFrameInterval(int frames)
    {
        if (frames < 1) frames = 1;
        frameInterval = frames;
    }

    public void SetSmoothTransition(bool on)
    {
        smoothTransition = on;
    }

    public void SetRoundToInt(bool on)
    {
        roundToInt = on;
        // Redraws at once so the label format changes even while the loop is stopped.
        ApplyToUI(GetDisplayValue());
    }

    /// <summary>ステージしきい値をランタイムで更新（UnityEvent配列は必要に応じてサイズ調整）。</summary>
    public void SetStageThresholds(float[] newThresholds)
    {
        stageThresholds = newThresholds;
        if (stageThresholds == null) stageThresholds = new float[0];

        // onStageTriggered のサイズを合わせる（不足分は新規インスタンス）
        if (onStageTriggered == null || onStageTriggered.Length != stageThresholds.Length)
        {
            // Existing events are kept by index, surplus ones are dropped, and new slots get an
            // empty UnityEvent, so the arrays always end up the same length.
            var old = onStageTriggered;
            onStageTriggered = new UnityEvent[stageThresholds.Length];
            for (int i = 0; i < stageThresholds.Length; i++)
            {
                if (old != null && i < old.Length) onStageTriggered[i] = old[i];
                else onStageTriggered[i] = new UnityEvent();
            }
        }

        // Clears all fired flags, so any stage already below the displayed value fires again on
        // the next loop frame.
        _stageFired = new bool[stageThresholds.Length];
    }

    /// <summary>外部から強制的にリセットを実行（リセット地点に差し戻し＆ステージ発火状態をリセット）。</summary>
    public void ForceResetCycle()
    {
        // In Disabled mode this falls into the absolute branch and returns the clamped
        // resetToValue.
        float to = GetResetToValue();
        _baseValue = to;
        // Zeroing both offsets makes the new cycle start exactly at the reset point with no
        // leftover pulse.
        _currentPulseOffset = 0f;
        _targetPulseOffset = 0f;
        _frameCounter = 0;

        // ステージ発火状態をクリア
        if (stageThresholds == null) stageThresholds = new float[0];
        _stageFired = new bool[stageThresholds.Length];

        ApplyToUI(GetDisplayValue());
        // Also reached from CheckAndMaybeReset, so during automatic resets this event follows
        // OnCycleCompleted in the same frame.
        OnCycleStarted?.Invoke();

        if (enableDebugLog)
            Debug.Log($"{nameof(UISliderRisingPulseControllerMultiStage)}: ForceResetCycle (to={to:0.##})", this);
    }

    // ================= Core Loop =================
    IEnumerator MainLoop()
    {
        while (_running)
        {
            // ランダム揺れ目標の更新
            _frameCounter++;
            // The counter increments before the test, so with frameInterval 1 a new target is
            // drawn every frame.
            if (_frameCounter >= frameInterval)
            {
                _frameCounter = 0;
                _targetPulseOffset = NextPulseTarget();
            }

            // 揺れ補間
            if (smoothTransition)
            {
                // The factor is deltaTime × smoothSpeed, for example 12 at 60 fps gives 0.2,
                // closing 20% of the remaining gap per frame; Lerp clamps the factor at 1, so
                // large speeds snap to the target.
                _currentPulseOffset = Mathf.Lerp(
                    _currentPulseOffset,
                    _targetPulseOffset,
                    Time.deltaTime * smoothSpeed
                );
            }
            else
            {
                _currentPulseOffset = _targetPulseOffset;
            }

            // 基準値を上昇
            _baseValue += riseSpeed * Time.deltaTime;

            // 表示値は「常にランダム揺れを適用」する（＝揺らめきは常に有効）
            float display = GetDisplayValue();

            // しきい値到達（ステージ発火）チェック：サイクル中、各ステージ一度だけ
            CheckStages(display);

            // リセット判定（割合 or 絶対値）
            bool reset = CheckAndMaybeReset();

            // After a reset the base sits at the reset-to point with zero offset, so the value
            // computed before the reset would be stale.
            if (reset)
            {
                // リセット直後は display から再計算しておく
                display = GetDisplayValue();
            }

            // UI反映
            ApplyToUI(display);
            OnValueChanged?.Invoke(display);

            yield return null; // 毎フレーム（Time.deltaTime使用）
        }
    }

    /// <summary>
    /// Returns true only when a cycle was completed and restarted this frame; Disabled mode never
    /// returns true.
    /// </summary>
    bool CheckAndMaybeReset()
    {
        if (resetMode == ResetMode.Disabled)
        {
            // The comparison uses the base value, not the displayed one. The event fires once on
            // arrival, and again only after the value has dropped below maxValue.
            if (_baseValue >= maxValue)
            {
                // 最大値で停止（リセット無効）と同時に「到達」を通知（ステージとは別通知）
                _baseValue = maxValue;
                if (!_reachedMax) OnReachedMaxWithoutReset?.Invoke();
                _reachedMax = true;
            }
            else _reachedMax = false;
            return false; // リセットは発生していない
        }

        // For example, ByNormalized with resetAtNormalized 1 on 0..100 gives 100.
        float resetAt = GetResetAtValue();

        // The reset test uses the base, while stages are tested against the display, so a positive
        // pulse can fire a stage before the base gets there.
        if (_baseValue >= resetAt)
        {
            // Stages at or below the reset point fire before the cycle ends
            CheckStages(resetAt);

            // サイクル終了
            OnCycleCompleted?.Invoke();

            if (enableDebugLog)
                Debug.Log($"{nameof(UISliderRisingPulseControllerMultiStage)}: CycleCompleted at {resetAt:0.##}", this);

            // The new cycle starts in the same frame, so the gauge never shows a value at or past
            // the reset point.
            ForceResetCycle();
            return true;
        }

        return false;
    }

    void CheckStages(float currentValue)
    {
        // _stageFired is sized from stageThresholds by Awake and the setters, so the two are
        // indexed in step.
        if (stageThresholds == null || _stageFired == null) return;

        // サイクル中、各ステージを一度だけ発火
        for (int i = 0; i < stageThresholds.Length; i++)
        {
            // Already-fired stages are skipped until a reset or SetStageThresholds clears the
            // flags.
            if (_stageFired[i]) continue;
            float th = stageThresholds[i];

            // しきい値到達（昇順前提：current >= th）
            if (currentValue >= th)
            {
                _stageFired[i] = true;

                if (enableDebugLog)
                    Debug.Log($"{nameof(UISliderRisingPulseControllerMultiStage)}: Stage {i} (>= {th}) fired", this);

                // UnityEvent（配列で個別に配線できる）
                if (onStageTriggered != null && i < onStageTriggered.Length && onStageTriggered[i] != null)
                    onStageTriggered[i]?.Invoke();

                // インデックス通知（共通ハンドラで動きを切り替えたいとき）
                OnStageTriggeredIndex?.Invoke(i);

                // ※ 同一フレームで複数ステージが到達した場合も、配列順に全て発火します
            }
        }
    }

    /// <summary>
    /// Worked case: amplitude 3 with base 75 on 0..100 gives t = 0.75, an amplitude of 0.75 and a
    /// target within ±0.75; at base ≥ max the amplitude is 0 and the pulse stops.
    /// </summary>
    float NextPulseTarget()
    {
        float amp = maxPulseAmplitude;
        if (scaleAmplitudeNearMax)
        {
            // 上限に近いほど揺れを抑える（0..1）
            float t = Mathf.InverseLerp(minValue, maxValue, _baseValue);
            amp *= (1f - t);
        }
        return Random.Range(-amp, amp);
    }

    float GetDisplayValue()
    {
        // The base is clamped only in Disabled mode or by the setters; this clamp keeps the shown
        // value in range even when base plus offset overshoots.
        float v = _baseValue + _currentPulseOffset;
        if (v < minValue) v = minValue;
        else if (v > maxValue) v = maxValue;
        return v;
    }

    /// <summary>
    /// Only called when resetMode is not Disabled, so the else branch serves ByAbsolute.
    /// </summary>
    float GetResetAtValue()
    {
        if (resetMode == ResetMode.ByNormalized)
        {
            float t = Mathf.Clamp01(resetAtNormalized);
            return Mathf.Lerp(minValue, maxValue, t);
        }
        else // ByAbsolute
        {
            float v = resetAtValue;
            if (v < minValue) v = minValue; else if (v > maxValue) v = maxValue;
            return v;
        }
    }

    float GetResetToValue()
    {
        if (resetMode == ResetMode.ByNormalized)
        {
            float t = Mathf.Clamp01(resetToNormalized);
            return Mathf.Lerp(minValue, maxValue, t);
        }
        else // ByAbsolute
        {
            float v = resetToValue;
            if (v < minValue) v = minValue; else if (v > maxValue) v = maxValue;
            return v;
        }
    }

    /// <summary>
    /// Rounding affects only the label text; the slider always gets the unrounded value.
    /// </summary>
    void ApplyToUI(float value)
    {
        if (targetSlider != null)
            targetSlider.value = value;

        if (valueLabel != null)
        {
            if (roundToInt)
                valueLabel.text = Mathf.RoundToInt(value).ToString();
            else
                valueLabel.text = value.ToString("0.##");
        }
    }
}
