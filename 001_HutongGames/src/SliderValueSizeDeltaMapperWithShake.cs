/*
 * Drives two RectTransforms from one Slider. The child's size grows across a value band, and its
 * parent jitters randomly once the value passes a shake level. Every value change runs the size,
 * shake and maximum-value handlers in that order. Awake subscribes and applies the current value
 * once, and the subscription is removed only in OnDestroy. Shaking is a coroutine started on the
 * way up past the shake level and stopped, with the position restored, on the way down.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// 1つのSliderの値から
/// ・サイズ（一定区間で成長）
/// ・発火後に随時振動
/// を行う（振動は shakeRoot が担当）
/// </summary>
[DisallowMultipleComponent]
public class SliderValueSizeDeltaMapperWithShake : MonoBehaviour
{
    [Header("必須参照")]
    [SerializeField] private Slider targetSlider;

    [Tooltip("サイズ変更のみを担当")]
    [SerializeField] private RectTransform sizeTarget;

    [Tooltip("位置振動のみを担当（sizeTargetの親）")]
    [SerializeField] private RectTransform shakeRoot;

    // =========================
    // サイズ関連
    // =========================
    [Header("サイズ変化レンジ（生値）")]
    [SerializeField] private float sizeChangeStartValue = 80f;
    [SerializeField] private float sizeChangeEndValue = 100f;

    [Header("サイズ設定")]
    [SerializeField] private Vector2 minSize = new Vector2(40, 40);
    [SerializeField] private Vector2 maxSize = new Vector2(120, 120);

    // =========================
    // 振動関連
    // =========================
    [Header("振動設定")]
    [SerializeField] private float shakeStartValue = 90f;
    [SerializeField] private float shakeAmplitude = 4f; // 振幅（px）
    [SerializeField] private float shakeInterval = 0.05f; // ランダム変更周期

    // =========================
    // サイズ更新間引き
    // =========================
    [Header("負荷対策")]
    [SerializeField] private float applyThreshold01 = 0.02f;
    /// <summary>
    /// Last applied fraction of the size band. -1 lies outside 0..1, so the next value inside the
    /// band always applies.
    /// </summary>
    private float lastApplied01 = -1f;

    // =========================
    // イベント
    // =========================
    [Header("イベント")]
    public UnityEvent OnShakeStarted;
    public UnityEvent OnSliderMaxReached;

    // =========================
    // デバッグ
    // =========================
    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    // =========================
    // 実行時データ
    // =========================
    private Vector2 defaultAnchoredPos;
    /// <summary>
    /// Read once in Awake, so later changes to the slider's maxValue do not move the max-event
    /// level.
    /// </summary>
    private float sliderMax;

    private bool isShaking = false;
    private bool maxEventFired = false;

    private Coroutine shakeCoroutine;

    // ==================================================
    // 初期化
    // ==================================================
    private void Awake()
    {
        if (targetSlider == null || sizeTarget == null || shakeRoot == null)
        {
            Debug.LogError("[SliderValueSizeDeltaMapperWithShake] 必須参照が未設定です");
            enabled = false;
            return;
        }

        sliderMax = targetSlider.maxValue;
        // The resting position that every shake offset is added to and that StopShake restores.
        defaultAnchoredPos = shakeRoot.anchoredPosition;

        targetSlider.onValueChanged.AddListener(OnSliderValueChanged);
        OnSliderValueChanged(targetSlider.value);
    }

    private void OnDestroy()
    {
        if (targetSlider != null)
            targetSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
    }

    // ==================================================
    // Slider変化
    // ==================================================
    private void OnSliderValueChanged(float rawValue)
    {
        HandleSize(rawValue);
        HandleShake(rawValue);
        HandleMaxEvent(rawValue);
    }

    // ==================================================
    // サイズ処理（変更可）
    // ==================================================
    private void HandleSize(float rawValue)
    {
        // 開始以下 → 初期サイズ固定
        if (rawValue < sizeChangeStartValue)
        {
            sizeTarget.sizeDelta = minSize;
            lastApplied01 = -1f;
            return;
        }

        // InverseLerp clamps to 0..1. With start 80 and end 100, a value of 90 gives 0.5, so sizes
        // 40 and 120 lerp to 80; values above 100 give 1.
        float t = Mathf.InverseLerp(
            sizeChangeStartValue,
            sizeChangeEndValue,
            rawValue
        );

        // 間引き
        if (Mathf.Abs(t - lastApplied01) < applyThreshold01)
            return;

        lastApplied01 = t;
        sizeTarget.sizeDelta = Vector2.Lerp(minSize, maxSize, t);
    }

    // ==================================================
    // 振動処理（常時ON）
    // ==================================================
    private void HandleShake(float rawValue)
    {
        bool shouldShake = rawValue >= shakeStartValue;

        // isShaking makes start and stop edge-triggered, so repeated values above the level
        // neither restart the coroutine nor fire OnShakeStarted again.
        if (shouldShake && !isShaking)
        {
            StartShake();
        }
        else if (!shouldShake && isShaking)
        {
            StopShake();
        }
    }

    // ==================================================
    // MAXイベント（1回）
    // ==================================================
    private void HandleMaxEvent(float rawValue)
    {
        if (rawValue >= sliderMax)
        {
            // Fires once on reaching the cached maximum and re-arms only after the value drops
            // below it.
            if (!maxEventFired)
            {
                maxEventFired = true;
                OnSliderMaxReached?.Invoke();
            }
        }
        else
        {
            maxEventFired = false;
        }
    }

    // ==================================================
    // Shake制御
    // ==================================================
    private void StartShake()
    {
        isShaking = true;
        OnShakeStarted?.Invoke();
        shakeCoroutine = StartCoroutine(ShakeRoutine());
    }

    private void StopShake()
    {
        isShaking = false;

        if (shakeCoroutine != null)
        {
            StopCoroutine(shakeCoroutine);
            shakeCoroutine = null;
        }

        shakeRoot.anchoredPosition = defaultAnchoredPos;
    }

    private IEnumerator ShakeRoutine()
    {
        // A new WaitForSeconds is made per shake session, so edits to shakeInterval take effect
        // the next time shaking starts.
        var wait = new WaitForSeconds(shakeInterval);

        while (true)
        {
            // insideUnitCircle scaled by the amplitude keeps every offset within shakeAmplitude
            // pixels of the resting position.
            Vector2 random = Random.insideUnitCircle * shakeAmplitude;
            shakeRoot.anchoredPosition = defaultAnchoredPos + random;
            yield return wait;
        }
    }

    public void ResetValue()
    {

        if (enableDebugLog)
        {
            Debug.Log("[Reset] UI Reset");
        }

        // 値を最小に戻す
        targetSlider.value = targetSlider.minValue;

        // 振動停止・位置戻し
        StopShake();

        // サイズ初期化
        sizeTarget.sizeDelta = minSize;
        lastApplied01 = -1f;

        // MAXイベント再許可
        maxEventFired = false;
    }

    public void SetSliderValue(float rawValue)
    {
        // Clamps to the slider's range before assigning, and the assignment then flows through the
        // same change handlers.
        targetSlider.value = Mathf.Clamp(
            rawValue,
            targetSlider.minValue,
            targetSlider.maxValue
        );
    }
}
