/*
 * Jitters a RectTransform around its starting local position while a slider's value is at or above
 * a threshold, and puts it back when the value falls below. The slider listener and OnEnable both
 * feed OnSliderValueChanged, which starts or stops a coroutine only when the state tracked by
 * isVibrating changes; OnDisable stops it so a disabled component leaves the target at rest.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// スライダー値が閾値以上の間、対象をローカル座標でランダムに振動させる
/// </summary>
[DisallowMultipleComponent]
public class CircularSliderThresholdVibration : MonoBehaviour
{
    [Header("必須参照")]
    [SerializeField] private Slider targetSlider;
    [SerializeField] private RectTransform vibrationTarget;

    [Header("振動設定（軽量）")]
    [SerializeField] private float vibrationAmplitude = 3f;
    [SerializeField] private float vibrationInterval = 0.05f;


    [Header("閾値設定")]
    [Range(0f, 1f)]
    [SerializeField] private float vibrationThreshold = 0.9f;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    private Vector3 defaultLocalPosition;
    private Coroutine vibrationCoroutine;
    private bool isVibrating;

    private void Awake()
    {
        if (targetSlider == null || vibrationTarget == null)
        {
            Debug.LogError("[CircularSliderThresholdVibration] 必須参照が未設定です");
            enabled = false;
            return;
        }

        // ※名前の通り「ローカル座標」を初期値として保存
        defaultLocalPosition = vibrationTarget.localPosition;

        targetSlider.onValueChanged.AddListener(OnSliderValueChanged);

        // 初期状態反映
        OnSliderValueChanged(targetSlider.value);
    }

    private void OnEnable()
    {
        if (targetSlider != null)
        {
            OnSliderValueChanged(targetSlider.value);
        }
    }

    private void OnDisable()
    {
        if (isVibrating)
        {
            StopVibration();
        }
    }

    private void OnDestroy()
    {
        if (targetSlider != null)
        {
            targetSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
        }
    }

    private void OnSliderValueChanged(float value)
    {
        // The raw slider value is compared directly, so the 0–1 threshold lines up with a slider
        // whose range is 0–1.
        bool shouldVibrate = value >= vibrationThreshold;

        if (shouldVibrate && !isVibrating)
        {
            StartVibration();
        }
        else if (!shouldVibrate && isVibrating)
        {
            StopVibration();
        }
    }

    private void StartVibration()
    {
        // isVibrating stays false here, so a later value change or OnEnable can start the
        // vibration once the component is active.
        if (!isActiveAndEnabled)
        {
            return;
        }

        isVibrating = true;
        vibrationCoroutine = StartCoroutine(VibrationRoutine());

        if (enableDebugLog)
        {
            Debug.Log("[CircularSliderThresholdVibration] 振動ON");
        }
    }

    private void StopVibration()
    {
        isVibrating = false;

        if (vibrationCoroutine != null)
        {
            StopCoroutine(vibrationCoroutine);
            vibrationCoroutine = null;
        }

        // Restoring the rest position keeps the target from being left at its last random offset.
        vibrationTarget.localPosition = defaultLocalPosition;

        if (enableDebugLog)
        {
            Debug.Log("[CircularSliderThresholdVibration] 振動OFF");
        }
    }

    private System.Collections.IEnumerator VibrationRoutine()
    {
        // The wait is built once per run, so a new interval only takes effect after the vibration
        // restarts.
        WaitForSeconds wait = new WaitForSeconds(vibrationInterval);

        while (true)
        {
            // Each step picks a point inside a circle of radius amplitude, up to 3 units in x and
            // y with the default, while z stays at rest.
            Vector2 randomOffset = Random.insideUnitCircle * vibrationAmplitude;
            Vector3 newLocalPos = defaultLocalPosition + new Vector3(randomOffset.x, randomOffset.y, 0f);
            vibrationTarget.localPosition = newLocalPos;

            yield return wait;
        }
    }

    public void ForceStopVibration()
    {
        if (isVibrating)
        {
            StopVibration();
        }
    }
}
