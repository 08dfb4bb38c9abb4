/*
 * Watches one local axis of a Transform and fires a UnityEvent on any LateUpdate where that
 * coordinate has changed by at least deltaThreshold since the previous LateUpdate. The first
 * LateUpdate after each enable only records a baseline, so a jump made while disabled does not
 * fire. Only per-frame change counts, so a steady drift below the threshold never fires, however
 * far it goes.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 指定ローカル軸の 1フレーム移動量が閾値を超えたら UnityEvent 発火
/// ・XYZ 個別対応
/// ・左右対称スケール負でも Δ足し設計は壊れない
/// </summary>
[DisallowMultipleComponent]
public sealed class LocalAxisDeltaThresholdWatcher : MonoBehaviour
{
    [Header("🎯 監視対象")]
    [Tooltip("未指定ならこの Transform")]
    [SerializeField] private Transform targetTransform;

    [Header("📐 判定設定")]
    [SerializeField] private Axis watchAxis;
    [Tooltip("1フレームでの移動量がこの値を超えたら発火")]
    [SerializeField] private float deltaThreshold = 0.01f;

    [Header("🔥 UnityEvent")]
    public UnityEvent onDeltaThresholdExceeded;

    [Header("🐞 デバッグ")]
    [SerializeField] private LogLevel logLevel;

    private float _lastAxisValue;
    private bool _initialized;

    /*───────────────────────────────*/
    private void Awake()
    {
        if (targetTransform == null)
            targetTransform = transform;
    }

    private void OnEnable()
    {
        // Forces a new baseline on the next LateUpdate.
        _initialized = false;
    }

    private void LateUpdate()
    {
        if (targetTransform == null)
            return;

        float current = GetAxisValue(targetTransform.localPosition);

        if (!_initialized)
        {
            _lastAxisValue = current;
            _initialized = true;
            return;
        }

        // Example: 0.50 followed by 0.52 with a threshold of 0.01 gives Δ 0.02, so the event
        // fires; direction is ignored.
        float delta = Mathf.Abs(current - _lastAxisValue);

        if (delta >= deltaThreshold)
        {
            onDeltaThresholdExceeded?.Invoke();

            if (logLevel == LogLevel.Verbose)
            {
                Debug.Log(
                    $"[LocalAxisDeltaThresholdWatcher] Δ超過 Axis={watchAxis}, Δ={delta}",
                    this);
            }
        }

        // The baseline updates every frame whether or not the event fired, so each check compares
        // only consecutive frames.
        _lastAxisValue = current;
    }

    /*───────────────────────────────*/
    private float GetAxisValue(Vector3 localPos)
    {
        switch (watchAxis)
        {
            case Axis.X: return localPos.x;
            case Axis.Y: return localPos.y;
            case Axis.Z: return localPos.z;
            default: return 0f;
        }
    }

    /*───────────────────────────────*/

    public enum Axis
    {
        X,
        Y,
        Z
    }

    public enum LogLevel
    {
        Off,
        Error,
        Verbose
    }
}
