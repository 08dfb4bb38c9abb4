/*
 * Watches a source controller's value events. Once the value reaches stopAtValue it sets the
 * source's rise speed to 0, raises OnLimitReached and starts moving targetSlider toward random
 * targets between minLimit and maxLimit. Each later value event advances this fluctuation by one
 * Time.deltaTime, so it only runs while the source keeps raising events. ResumeRise undoes the
 * stop and restores a rise speed, which re-arms the limit check.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// UISliderRisingPulseControllerMultiStage の OnValueChanged を受け取り、
/// 「指定値で上限を停止」→「停止後はランダム変動開始」を行うコンポーネント。
/// イベント通知付き。
/// </summary>
[AddComponentMenu("Custom/UI/UISliderLimitRangeController")]
public class UISliderLimitRangeController : MonoBehaviour
{
    [Header("▼ 連携元（UISliderRisingPulseControllerMultiStage）")]
    [SerializeField] private UISliderRisingPulseControllerMultiStage sourceController;

    [Header("▼ 対象スライダー（UI必須）")]
    [SerializeField] private Slider targetSlider;

    [Header("▼ 範囲制限設定")]
    [Tooltip("この値に到達したら上昇停止")]
    [SerializeField] private float stopAtValue = 80f;

    [Tooltip("停止後、この範囲内でランダムに上下（minLimit～maxLimit）")]
    [SerializeField] private float minLimit = 70f;
    /// <summary>
    /// Random targets are drawn between minLimit and maxLimit. Example: with 70 and 80, the slider
    /// drifts within that band after stopping.
    /// </summary>
    [SerializeField] private float maxLimit = 80f;

    [Tooltip("ランダム変動速度（1秒あたりの変化スピード）")]
    [SerializeField] private float fluctuationSpeed = 0.5f;

    [Tooltip("ランダム変動間隔（秒）")]
    [SerializeField] private float fluctuationInterval = 1.5f;

    [Header("▼ イベント（上限到達／再開など）")]
    [Tooltip("初めて上限に到達した瞬間に1回だけ発火")]
    public UnityEvent OnLimitReached;

    [Tooltip("再び上昇を再開した時に発火")]
    public UnityEvent OnResumeRise;

    [Header("▼ デバッグ設定")]
    [SerializeField] private bool enableDebugLog = false;

    /// <summary>
    /// True from reaching stopAtValue until ResumeRise. While true, every value event drives the
    /// fluctuation instead of the limit check.
    /// </summary>
    private bool _hasStopped = false;
    private float _lastFluctuateTarget;
    private float _fluctuateTimer;
    private bool _isFluctuating = false;

    //======================================================================
    // ■ Unity 標準関数
    //======================================================================

    private void Awake()
    {
        if (sourceController == null)
        {
            Debug.LogError("[UISliderLimitRangeController] Source Controller が未設定です。", this);
            enabled = false;
            return;
        }
        if (targetSlider == null)
        {
            Debug.LogError("[UISliderLimitRangeController] Target Slider が未設定です。", this);
            enabled = false;
            return;
        }

        // The listener is added here and removed in OnDestroy. When Awake disables the component
        // early, no listener is added.
        sourceController.OnValueChanged.AddListener(OnSliderValueChanged);
    }

    private void OnDestroy()
    {
        if (sourceController != null)
            sourceController.OnValueChanged.RemoveListener(OnSliderValueChanged);
    }

    //======================================================================
    // ■ 値変更コールバック（OnValueChanged接続）
    //======================================================================

    public void OnSliderValueChanged(float value)
    {
        // すでに停止済みならランダム変動モードに移行
        if (_hasStopped)
        {
            // Each event counts as one frame's deltaTime, whatever time has really passed since
            // the previous event.
            UpdateFluctuation(Time.deltaTime);
            return;
        }

        // 指定値に到達したら一度だけ停止
        if (value >= stopAtValue)
        {
            _hasStopped = true;
            sourceController.SetRiseSpeed(0f);
            StartFluctuation();

            if (enableDebugLog)
                Debug.Log($"[{nameof(UISliderLimitRangeController)}] 上限 {stopAtValue} に到達 → 上昇停止＆ランダム変動モード移行", this);

            // イベント発火（初回のみ）
            OnLimitReached?.Invoke();
        }
    }

    //======================================================================
    // ■ ランダム変動処理
    //======================================================================

    private void StartFluctuation()
    {
        _fluctuateTimer = 0f;
        // A first target is drawn immediately, so the slider starts moving on the next event
        // rather than after one interval.
        _lastFluctuateTarget = UnityEngine.Random.Range(minLimit, maxLimit);
        _isFluctuating = true;
    }

    /// <summary>
    /// Example with speed 0.5 and interval 1.5: the slider moves at most 0.75 units toward a target
    /// before a new one is drawn, so a distant target may never be reached.
    /// </summary>
    private void UpdateFluctuation(float delta)
    {
        if (!_isFluctuating || targetSlider == null)
            return;

        _fluctuateTimer += delta;

        // 一定間隔ごとに目標値を変更
        if (_fluctuateTimer >= fluctuationInterval)
        {
            _fluctuateTimer = 0f;
            _lastFluctuateTarget = UnityEngine.Random.Range(minLimit, maxLimit);

            if (enableDebugLog)
                Debug.Log($"[{nameof(UISliderLimitRangeController)}] 新しい目標値 {_lastFluctuateTarget}", this);
        }

        // 滑らかに目標値へ補間
        float newValue = Mathf.MoveTowards(targetSlider.value, _lastFluctuateTarget, fluctuationSpeed * delta);
        targetSlider.value = newValue;
    }

    //======================================================================
    // ■ 再び上昇を再開する場合（任意）
    //======================================================================

    public void ResumeRise(float newRiseSpeed = 5f)
    {
        // Only acts after a stop. Clearing _hasStopped lets OnLimitReached fire again the next
        // time the value reaches stopAtValue. The default rise speed is 5.
        if (!_hasStopped) return;

        _hasStopped = false;
        _isFluctuating = false;
        sourceController.SetRiseSpeed(newRiseSpeed);

        if (enableDebugLog)
            Debug.Log($"[{nameof(UISliderLimitRangeController)}] 上昇を再開（速度={newRiseSpeed}）", this);

        OnResumeRise?.Invoke();
    }
}
