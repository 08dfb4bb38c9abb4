/*
 * Fills a 0-100 gauge over time and invokes OnActionTriggered when an input action is held while
 * the gauge is at or above a threshold. Each frame, Update feeds the raised value into
 * UpdateGaugeValue, which clamps it, mirrors it to an optional slider, then checks the threshold,
 * the cooldown and the action's value in that order. SetPause stops the automatic rise, and
 * SetGaugeValue sets the value directly through the same path.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class GaugeInputTrigger : MonoBehaviour
{
    [Header("UI Reference")]
    [SerializeField, Tooltip("同期させるUIスライダー（任意）")] 
    private Slider targetSlider;

    [Header("Input Settings")]
    [SerializeField, Tooltip("判定に使用するInput Action")] 
    private InputActionReference actionReference;

    [Header("Gauge Conditions (0-100)")]
    [SerializeField, Range(0f, 100f)] private float thresholdValue = 50f;
    [SerializeField, Range(0f, 100f)] private float currentGaugeValue = 0f;

    [Header("Auto Increment Settings")]
    [SerializeField] private bool autoIncrementEnabled = true;
    [SerializeField] private float incrementAmountPerSecond = 10f;

    [Header("Safety Settings")]
    [SerializeField] private float coolDownTime = 0.1f;

    [Header("Events")]
    public UnityEvent OnActionTriggered;

    private InputAction _action;
    private float _lastTriggerTime;
    private bool _isPaused = false;

    private void Awake()
    {
        if (actionReference == null)
        {
            Debug.LogError($"<color=red>【設定エラー】</color> {gameObject.name} : ActionReference未設定", this);
            enabled = false;
            return;
        }

        _action = actionReference.action;

        // UI初期値を設定
        if (targetSlider != null)
        {
            // The slider range is forced to 0-100 to match the clamp in UpdateGaugeValue.
            targetSlider.minValue = 0f;
            targetSlider.maxValue = 100f;
            targetSlider.value = currentGaugeValue;
        }
    }

    private void OnEnable()
    {
        _action?.Enable();
    }

    private void Update()
    {
        if (autoIncrementEnabled && !_isPaused)
        {
            // At 10 per second and 60 fps, each frame adds about 0.167, so from 0 the gauge
            // reaches the default threshold of 50 after about 5 seconds.
            UpdateGaugeValue(currentGaugeValue + (incrementAmountPerSecond * Time.deltaTime));
        }
    }

    public void SetPause(bool pause)
    {
        _isPaused = pause;
    }

    public void SetGaugeValue(float value)
    {
        UpdateGaugeValue(value);
    }

    private void UpdateGaugeValue(float newValue)
    {
        currentGaugeValue = Mathf.Clamp(newValue, 0f, 100f);

        if (targetSlider != null)
        {
            targetSlider.value = currentGaugeValue;
        }

        // The Epsilon tolerance lets a value equal to the threshold pass.
        if (currentGaugeValue < thresholdValue - Mathf.Epsilon)
        {
            return;
        }

        // _lastTriggerTime starts at 0, so with the default 0.1 s cooldown only the first 0.1 s of
        // play time is blocked before any trigger.
        if (Time.time - _lastTriggerTime < coolDownTime)
        {
            return;
        }

        // The button is polled only inside this update, so a press counts only on frames where
        // auto increment runs unpaused or when SetGaugeValue is called; holding it re-fires once
        // per cooldown.
        if (IsButtonPressed())
        {
            ExecuteTrigger();
        }
    }

    private bool IsButtonPressed()
    {
        if (_action == null) return false;
        float value = _action.ReadValue<float>();
        // The action must yield a float, such as a button or axis, and values above 0.5 count as
        // pressed.
        return value > 0.5f;
    }

    private void ExecuteTrigger()
    {
        _lastTriggerTime = Time.time;
        OnActionTriggered?.Invoke();
    }
}
