/*
 * Reads a button-like InputAction every frame, treats values above 0.5 as pressed, and compares
 * each frame with the previous one. The selected mode decides which UnityEvent runs: on press, on
 * release, every held frame, or alternating on and off events on each press. The action is enabled
 * and disabled along with the component, and Lock suspends all detection.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

/// <summary>
/// Button に反応して任意のUnityEventを呼ぶ
/// 状態はプレハブ参照ごとに独立保持（スタック安全）
/// </summary>
[DisallowMultipleComponent]
public class InputActionButtonEventTrigger : MonoBehaviour
{
    [Header("🎮 対象InputAction（Button型）")]
    [SerializeField] private InputActionReference inputActionRef;

    [Header("🎯 発火するイベント")]
    public UnityEvent onPressed;      // 1回だけ（押した瞬間）
    public UnityEvent onReleased;     // 1回だけ（離した瞬間）
    public UnityEvent onHoldLoop;     // 押してる間 毎フレーム
    public UnityEvent onToggleOn;     // Toggle: ONになった瞬間
    public UnityEvent onToggleOff;    // Toggle: OFFになった瞬間

    [Header("⚙️ 発火モード")]
    [SerializeField] private TriggerMode triggerMode;

    [Header("🔒 発火を一時停止（Lock）")]
    [SerializeField] private bool lockEnabled = false;

    [Header("🧪 デバッグログ")]
    [SerializeField] private bool enableDebugLog = false;

    /// <summary>
    /// This is not updated while locked. After Unlock, a button held during the lock fires
    /// PressOnce or Toggle only if it was up before the lock.
    /// </summary>
    private bool previousPressed = false;
    /// <summary>
    /// Kept across disable and enable, so the toggle resumes where it left off.
    /// </summary>
    private bool toggleState = false;

    private enum TriggerMode
    {
        PressOnce,
        ReleaseOnce,
        HoldLoop,
        Toggle
    }

    private void OnEnable()
    {
        inputActionRef?.action?.Enable();
    }

    private void OnDisable()
    {
        // This disables the referenced action itself, so other components reading the same action
        // also stop receiving input.
        inputActionRef?.action?.Disable();
    }

    private void Update()
    {
        if (inputActionRef == null || inputActionRef.action == null || lockEnabled) return;

        // The comparison is strict: a value of exactly 0.5 counts as released.
        bool isPressed = inputActionRef.action.ReadValue<float>() > 0.5f;

        switch (triggerMode)
        {
            case TriggerMode.PressOnce:
                if (isPressed && !previousPressed)
                {
                    onPressed?.Invoke();
                    if (enableDebugLog) Debug.Log("[ButtonTrigger] 押されました（PressOnce）");
                }
                break;

            case TriggerMode.ReleaseOnce:
                if (!isPressed && previousPressed)
                {
                    onReleased?.Invoke();
                    if (enableDebugLog) Debug.Log("[ButtonTrigger] 離されました（ReleaseOnce）");
                }
                break;

            case TriggerMode.HoldLoop:
                if (isPressed)
                {
                    // Runs on every pressed frame, including the first one, so it is tied to frame
                    // rate.
                    onHoldLoop?.Invoke();
                }
                break;

            case TriggerMode.Toggle:
                if (isPressed && !previousPressed)
                {
                    toggleState = !toggleState;
                    if (toggleState)
                    {
                        onToggleOn?.Invoke();
                        if (enableDebugLog) Debug.Log("[ButtonTrigger] トグルON");
                    }
                    else
                    {
                        onToggleOff?.Invoke();
                        if (enableDebugLog) Debug.Log("[ButtonTrigger] トグルOFF");
                    }
                }
                break;
        }

        // Stored in every mode, so the next frame compares against this frame's state.
        previousPressed = isPressed;
    }

    /// <summary>🔒 発火をロック（無効化）</summary>
    public void Lock()
    {
        lockEnabled = true;
        if (enableDebugLog) Debug.Log("[ButtonTrigger] 🔒 ロックされました");
    }

    /// <summary>🔓 発火ロック解除</summary>
    public void Unlock()
    {
        lockEnabled = false;
        if (enableDebugLog) Debug.Log("[ButtonTrigger] 🔓 ロック解除されました");
    }

    /// <summary>🔄 ロック状態をトグル</summary>
    public void ToggleLock()
    {
        lockEnabled = !lockEnabled;
        if (enableDebugLog) Debug.Log($"[ButtonTrigger] ロック切替: {(lockEnabled ? "🔒" : "🔓")}");
    }
}
