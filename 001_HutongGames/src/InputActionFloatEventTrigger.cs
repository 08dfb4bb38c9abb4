/*
 * Reads a float InputAction every frame and invokes onThresholdPassed according to the chosen
 * mode. Once fires when the exceeded condition becomes true and can fire again after it goes
 * false. Loop fires on every frame above the threshold, and EdgeOnly fires on each upward
 * crossing. onlyIncreasing affects only Once. The action is enabled and disabled along with the
 * component.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

/// <summary>
/// Float型InputActionの値が条件を満たしたらUnityEventを発火するコンポーネント
/// プレハブ状態がステート保持しないようにスタック安全に設計
/// </summary>
[DisallowMultipleComponent]
public class InputActionFloatEventTrigger : MonoBehaviour
{
    [Header("🎮 対象InputAction（Float型）")]
    [SerializeField] private InputActionReference inputActionRef;

    [Header("🎯 発火するイベント")]
    public UnityEvent onThresholdPassed;

    [Header("🧪 デバッグ表示")]
    [SerializeField] private bool enableDebugLog = false;

    [Header("📐 しきい値設定")]
    [SerializeField] private float threshold = 0.5f;
    [SerializeField] private bool onlyIncreasing = true;

    [SerializeField] private TriggerMode triggerMode = TriggerMode.Once;

    private bool hasTriggered = false;
    /// <summary>
    /// Starts at 0 and is not reset on enable. A value above the threshold on the first frame
    /// counts as a crossing, and after re-enabling the comparison uses the last value read before
    /// disabling.
    /// </summary>
    private float previousValue = 0f;

    private enum TriggerMode
    {
        Once,       // 一度だけ発火（しきい値を超えたら）
        Loop,       // しきい値を超えてる間ずっと発火
        EdgeOnly    // 超えた瞬間だけ発火（previousを比較）
    }

    private void OnEnable()
    {
        if (inputActionRef != null && inputActionRef.action != null)
            inputActionRef.action.Enable();
    }

    private void OnDisable()
    {
        if (inputActionRef != null && inputActionRef.action != null)
            inputActionRef.action.Disable();
    }

    private void Update()
    {
        if (inputActionRef == null || inputActionRef.action == null) return;

        float currentValue = inputActionRef.action.ReadValue<float>();

        // With onlyIncreasing, exceeded is true for one frame only. Example: threshold 0.5,
        // previous 0.4, current 0.7 gives true; the next frame at 0.8 gives false and clears
        // hasTriggered, so Once then acts like EdgeOnly.
        bool exceeded = onlyIncreasing
            ? currentValue > threshold && previousValue <= threshold
            : currentValue > threshold;

        switch (triggerMode)
        {
            case TriggerMode.Once:
                if (exceeded && !hasTriggered)
                {
                    Fire();
                    hasTriggered = true;
                }
                else if (!exceeded)
                {
                    hasTriggered = false; // リセットしたらもう一回発火できるように
                }
                break;

            case TriggerMode.Loop:
                // onlyIncreasing is ignored here, and the call repeats on every frame above the
                // threshold.
                if (currentValue > threshold)
                    Fire();
                break;

            case TriggerMode.EdgeOnly:
                if (currentValue > threshold && previousValue <= threshold)
                    Fire();
                break;
        }

        // ✅ 最後に値を記録
        previousValue = currentValue;
    }

    private void Fire()
    {
        onThresholdPassed?.Invoke();
        // The log shows the threshold, not the value that was read.
        if (enableDebugLog) Debug.Log($"[FloatEventTrigger] 発火 (値が {threshold} を超えました)");
    }
}
