/*
 * Turns movement along one local axis into fixed-size steps. Each LateUpdate adds the absolute
 * per-frame change to an accumulator and invokes onStepReached once for every whole distanceStep
 * collected, passing distanceStep. Direction is ignored, so moving back and forth still advances
 * the count. ResetAccumulator, which also runs on enable, clears any leftover distance and makes
 * the next frame only set a baseline.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 指定軸の移動量を計測し、設定した距離ごとにイベントを発火するスクリプト。
/// Animator介さずに、直接2D/3Dのループ動画・アニメーションを制御する場合に使用。
/// </summary>
[DisallowMultipleComponent]
public sealed class LocalScrubAccumulator : MonoBehaviour
{
    [Header("🎯 監視対象")]
    [Tooltip("未指定ならこの Transform")]
    [SerializeField] private Transform targetTransform;

    [Header("📐 判定設定")]
    [SerializeField] private Axis watchAxis = Axis.Z;
    [Tooltip("何メートル移動するごとにイベントを呼ぶか（単位:m） 10.0 = 1000cm")]
    [Range(0.001f, 10f)]
    [SerializeField] private float distanceStep = 0.01f;
    [Tooltip("微小な震えを無視するための最小閾値（単位:m） 0.1 = 10cm")]
    [Range(0f, 0.1f)]
    [SerializeField] private float deadzone = 0.001f;

    [Header("🔥 UnityEvent")]
    [Tooltip("ステップ到達ごとに加算量を通知")]
    public UnityEvent<float> onStepReached;

    private float _lastAxisValue;
    private float _accumulatedStepDistance;
    private bool _isFirstFrame = true;

    private void Awake()
    {
        if (targetTransform == null)
            targetTransform = transform;
    }

    private void OnEnable()
    {
        ResetAccumulator();
    }

    private void LateUpdate()
    {
        if (targetTransform == null) return;

        float currentAxis = GetAxisValue(targetTransform.localPosition);

        if (_isFirstFrame)
        {
            _lastAxisValue = currentAxis;
            _isFirstFrame = false;
            return;
        }

        // フレーム間の移動量 Δ（絶対値）
        // ※微小すぎる場合は加算対象外とし、基準値のみ更新
        float delta = Mathf.Abs(currentAxis - _lastAxisValue);
        // The baseline is updated before the deadzone check, so a change below the deadzone is
        // dropped entirely rather than carried into the next frame's Δ.
        _lastAxisValue = currentAxis;

        // デッドゾーンを超えた場合のみ累積を実行
        if (delta < deadzone) return;

        _accumulatedStepDistance += delta;

        // 蓄積が設定した閾値を超えるか、または超えている間ループ
        if (_accumulatedStepDistance >= distanceStep)
        {
            // Several steps can fire in one frame: an accumulated 0.035 with a step of 0.01 fires
            // three times and keeps 0.005 for later.
            while (_accumulatedStepDistance >= distanceStep)
            {
                onStepReached?.Invoke(distanceStep);
                _accumulatedStepDistance -= distanceStep;
            }
        }
    }

    private float GetAxisValue(Vector3 localPos)
    {
        return watchAxis switch
        {
            Axis.X => localPos.x,
            Axis.Y => localPos.y,
            Axis.Z => localPos.z,
            _ => 0f
        };
    }

    /// <summary>
    /// トリップメーターなどをリセットする場合に呼ぶ
    /// </summary>
    public void ResetAccumulator()
    {
        // Leftover partial distance is discarded, so the count restarts from zero.
        _accumulatedStepDistance = 0f;
        _isFirstFrame = true;
    }

    public enum Axis
    {
        X,
        Y,
        Z
    }
}
