/*
 * Polls a sibling Slider every _checkInterval seconds through a coroutine and fires each
 * configured threshold's event the first time the value reaches it. Fired flags live in
 * _hasExceeded, parallel to _thresholds, and persist across disable and re-enable until
 * ResetThresholds clears them; the coroutine starts in OnEnable and stops in OnDisable, so polling
 * follows the enabled state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

/// <summary>
/// Sliderの値を監視し、設定された閾値（Threshold）を超えたタイミングで
/// インスペクターに登録された UnityEvent を一度だけ発火させます。
/// </summary>
[RequireComponent(typeof(Slider))]
public class ThresholdEventTrigger : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField, Range(0.01f, 1f), Tooltip("監視の間隔（秒）。値が大きいほど軽量になります")] 
    private float _checkInterval = 0.2f;

    [Header("Events")]
    [SerializeField] private ThresholdConfig[] _thresholds;

    private Slider _slider;
    private bool[] _hasExceeded;
    private WaitForSeconds _wait;
    private Coroutine _monitorCoroutine;

    private void Awake()
    {
        if (!TryGetComponent(out _slider))
        {
            Debug.LogError($"[{name}] Slider component is missing.");
            enabled = false;
            return;
        }

        if (_thresholds == null || _thresholds.Length == 0)
        {
            Debug.LogWarning($"[{name}] No thresholds defined.");
            enabled = false;
            return;
        }

        _hasExceeded = new bool[_thresholds.Length];
        // Built once and reused for every wait, so a later change to _checkInterval isn't picked
        // up; WaitForSeconds uses scaled time, so polling pauses while Time.timeScale is 0.
        _wait = new WaitForSeconds(_checkInterval);
    }

    private void OnEnable()
    {
        _monitorCoroutine = StartCoroutine(MonitorSliderRoutine());
    }

    private void OnDisable()
    {
        if (_monitorCoroutine != null)
        {
            StopCoroutine(_monitorCoroutine);
            _monitorCoroutine = null;
        }
    }

    /// <summary>
    /// 監視用コルーチン。Updateの常時負荷を回避。
    /// </summary>
    private IEnumerator MonitorSliderRoutine()
    {
        while (true)
        {
            CheckThresholds(_slider.value);
            yield return _wait;
        }
    }

    /// <summary>
    /// 現在の値が閾値を超えたかチェックします。一度発火した閾値は再度発火しません。
    /// </summary>
    private void CheckThresholds(float currentValue)
    {
        for (int i = 0; i < _thresholds.Length; i++)
        {
            if (_hasExceeded[i]) continue;

            // Compared with the slider's value in its own units. Because the value is only
            // sampled, several thresholds crossed between samples fire in one pass in array order,
            // and a value that passes a threshold and falls back within one interval isn't seen.
            if (currentValue >= _thresholds[i].Threshold)
            {
                _hasExceeded[i] = true;
                _thresholds[i].OnThresholdExceeded?.Invoke();
            }
        }
    }

    /// <summary>
    /// 必要に応じて発火フラグをリセットします（例：リトライ時）
    /// </summary>
    public void ResetThresholds()
    {
        for (int i = 0; i < _hasExceeded.Length; i++)
        {
            _hasExceeded[i] = false;
        }
    }

    [Serializable]
    public struct ThresholdConfig
    {
        [Range(0f, 1f), Tooltip("発火させる閾値 (0.0 - 1.0)")]
        public float Threshold;

        [Tooltip("閾値を超えた際に実行されるイベント")]
        public UnityEvent OnThresholdExceeded;
    }
}
