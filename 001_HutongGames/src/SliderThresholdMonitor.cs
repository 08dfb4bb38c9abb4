/*
 * Polls a 0-100 slider at a fixed interval and fires each configured event the first time the
 * value reaches its threshold. A coroutine started in OnEnable and stopped in OnDisable does the
 * polling. A per-threshold flag array keeps each event to one firing until ResetThresholds clears
 * the flags.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SliderThresholdMonitor : MonoBehaviour
{
    [System.Serializable]
    public struct ThresholdConfig
    {
        [Range(0f, 100f)] [Tooltip("Threshold value (0-100)")]
        public float Threshold;

        [Tooltip("Event fired once when value exceeds threshold")]
        public UnityEngine.Events.UnityEvent OnThresholdExceeded;
    }

    [Header("Optimization Settings")]
    [SerializeField, Tooltip("Check interval in seconds")] 
    [Range(0.01f, 1f)] private float _checkInterval = 0.2f;

    [Header("Threshold Events")]
    [SerializeField] private ThresholdConfig[] _configs;

    private Slider _slider;
    private bool[] _triggeredStates;
    private WaitForSeconds _wait;
    private Coroutine _monitorRoutine;

    private void Awake()
    {
        if (!TryGetComponent(out _slider))
        {
            Debug.LogError($"[{name}] Slider component missing.");
            enabled = false;
            return;
        }

        if (_configs == null || _configs.Length == 0)
        {
            // With no thresholds the component disables itself in Awake, so OnEnable does not
            // start the monitoring coroutine.
            enabled = false;
            return;
        }

        _triggeredStates = new bool[_configs.Length];
        // The wait object is built once, so changing _checkInterval at runtime has no effect.
        _wait = new WaitForSeconds(_checkInterval);
        
        // プロパティベースの初期化
        _slider.minValue = 0f;
        // Forces the slider range to 0-100 to match the threshold range.
        _slider.maxValue = 100f;
    }

    private void OnEnable()
    {
        _monitorRoutine = StartCoroutine(MonitorRoutine());
    }

    private void OnDisable()
    {
        if (_monitorRoutine != null)
        {
            StopCoroutine(_monitorRoutine);
            _monitorRoutine = null;
        }
    }

    private IEnumerator MonitorRoutine()
    {
        while (true)
        {
            var currentValue = _slider.value;

            for (int i = 0; i < _configs.Length; i++)
            {
                // Compared with >=, so a threshold of 0 fires on the first poll. A value that
                // passes a threshold and drops back between two polls is not seen.
                if (!_triggeredStates[i] && currentValue >= _configs[i].Threshold)
                {
                    _triggeredStates[i] = true;
                    _configs[i].OnThresholdExceeded?.Invoke();
                }
            }

            // For example, an interval of 0.2 s means a crossing can be noticed up to 0.2 s after
            // it happens.
            yield return _wait;
        }
    }

    public void ResetThresholds()
    {
        // Flags persist across disable and enable; only this method re-arms the events.
        if (_triggeredStates == null) return;
        for (int i = 0; i < _triggeredStates.Length; i++)
        {
            _triggeredStates[i] = false;
        }
    }
}
