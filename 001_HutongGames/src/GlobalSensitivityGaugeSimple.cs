/*
 * Polls a MultiTagOverlapPointAccumulatorSimple every frame and republishes its sensitivity level
 * and its 0..100 in-level progress as UnityEvents. Unless forced, EmitNow sends the level only
 * when it changes, and the progress only when it moves by more than 0.01. When emitOnAwake is set,
 * Awake forces one emission of both values. ForceResetToZeroAndNotify clears the last-sent
 * progress so the next Update cannot suppress it, and SetAccumulator forces an immediate
 * re-emission after a swap. Execution order 50 makes its Update run before components with a
 * higher order, such as the slider binder at 200.
 */
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
[DefaultExecutionOrder(50)] // ★GlobalGaugesSliderBinder(=Order 200) より前に実行
[AddComponentMenu("Game/UI/Global Sensitivity Gauge Simple")]
public class GlobalSensitivityGaugeSimple : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField, Tooltip("進捗元となる Accumulator（必須）")]
    public MultiTagOverlapPointAccumulatorSimple accumulator;

    [Header("動作設定")]
    [SerializeField, Tooltip("Awake時に現在値を即時通知（UI初期ズレ防止）")]
    private bool emitOnAwake = true;

    [Header("Events (Binder連携)")]
    [Tooltip("レベルが変化したときに通知（最小1）")]
    public UnityEvent<int> onSensitivityLevelChanged;

    [Tooltip("レベル内進捗(0..100)。GlobalGaugesSliderBinder が購読する想定のイベント名")]
    public UnityEvent<float> onSensitivityValue100Changed;

    [Header("デバッグ")]
    [SerializeField, Tooltip("デバッグログ（初期OFF）")]
    private bool enableDebugLog = false;

    /// <summary>
    /// These are the last values sent, used to suppress repeated events. A forced emission ignores
    /// them and then overwrites them.
    /// </summary>
    private int _lastLevel = -1;
    private float _lastP100 = -999f;

    /// <summary>
    /// Reset is an editor callback that runs when the component is added or reset, and it fills an
    /// empty accumulator with the first one found, inactive objects included.
    /// </summary>
    void Reset()
    {
        if (!accumulator) accumulator = FindObjectOfType<MultiTagOverlapPointAccumulatorSimple>(true);
    }

    void Awake()
    {
        // A forced emission sends both the level and the progress even when they have not changed.
        if (emitOnAwake) EmitNow(true);
    }

    void Update()
    {
        // accumulator の値に毎フレーム同期（Order=50 は Binder(=200) より必ず前）
        EmitNow(false);
    }

    void EmitNow(bool force)
    {
        if (!accumulator) return;

        int level = accumulator.GetCurrentSensitivityLevel();
        if (force || level != _lastLevel)
        {
            _lastLevel = level;
            onSensitivityLevelChanged?.Invoke(level);
            if (enableDebugLog)
                Debug.Log("[GlobalSensitivityGaugeSimple] Level=" + level, this);
        }

        float p100 = accumulator.GetCurrentSensitivityProgress100(); // 0..100
        // For example, after 40.00 has been sent, a new value of 40.005 is not sent, but 40.02 is.
        if (force || Mathf.Abs(p100 - _lastP100) > 0.01f)
        {
            _lastP100 = p100;
            onSensitivityValue100Changed?.Invoke(p100);
            if (enableDebugLog)
                Debug.Log("[GlobalSensitivityGaugeSimple] Progress100=" + p100, this);
        }
    }

    // ---- 互換API（既存の呼び出しをそのまま生かす） ----
    public void ForceResetFromAccumulator()
    {
        if (!accumulator) return;
        // 前回値を無効化してから即反映し、UI に確実に伝える
        _lastLevel = -1;
        _lastP100 = -999f;
        EmitNow(true);

        if (enableDebugLog)
            Debug.Log("[GlobalSensitivityGaugeSimple] ForceResetFromAccumulator -> EmitNow(true)", this);
    }

    public void ForceResetToZeroAndNotify()
    {
        // Only a 0% progress is sent. The accumulator and the level event are left unchanged.
        onSensitivityValue100Changed?.Invoke(0f); // 0%通知
        if (enableDebugLog)
            Debug.Log("[GlobalSensitivityGaugeSimple] ForceResetToZeroAndNotify -> 0%", this);
        // The sentinel is at least 999 away from any 0..100 value, so the next Update sends the
        // accumulator's real progress again, even if that value is 0.
        _lastP100 = -999f; // 次回Updateで必ず送る
    }

    // accumulator を差し替えたときに、直後の値で同期したい場合に
    public void SetAccumulator(MultiTagOverlapPointAccumulatorSimple acc)
    {
        accumulator = acc;
        if (enableDebugLog)
            Debug.Log("[GlobalSensitivityGaugeSimple] SetAccumulator", this);
        // If acc is null, ForceResetFromAccumulator returns at once and no event is sent.
        ForceResetFromAccumulator();
    }

    // UI初期化やBinderの初期反映で使う互換API
    public float GetCurrentSensitivityProgress100()
    {
        // Returns 0 when no accumulator is assigned, so callers can read it before setup.
        if (!accumulator) return 0f;
        return accumulator.GetCurrentSensitivityProgress100();
    }
}
