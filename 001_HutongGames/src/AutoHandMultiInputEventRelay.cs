/*
 * Relays Input System actions to UnityEvents. OnEnable subscribes a callback to each configured
 * action's performed event and enables the action, and OnDisable undoes both. Whether a performed
 * event reaches its UnityEvent depends on shared state: acceptInput, and isInputEnabled, which
 * opens at once or after a delay counted down in Update. In one-shot mode, hasTriggered closes
 * that gate after the first event from any entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// 複数の InputActionReference をリスト登録し、
/// 個別に UnityEvent を発火できる中継スクリプト。
/// ワンショット制御・受付ON/OFF切替可能。
/// </summary>
public class AutoHandMultiInputEventRelay : MonoBehaviour
{
    [System.Serializable]
    public class InputEventConfig
    {
        public InputActionReference inputAction;
        public UnityEvent onPerformed;

        /// <summary>
        /// cachedCallback keeps the exact delegate instance added in OnEnable, because OnDisable
        /// needs that same instance to unsubscribe.
        /// </summary>
        [HideInInspector]
        public Action<InputAction.CallbackContext> cachedCallback;
    }

    [Header("入力設定リスト")]
    [SerializeField]
    private List<InputEventConfig> inputEvents = new List<InputEventConfig>();

    [Header("受付制御設定")]
    [SerializeField]
    private bool acceptInput = true;

    [SerializeField]
    private bool oneShot = false;

    [SerializeField]
    private float enableDelay = 0f;

    /// <summary>
    /// isInputEnabled is the gate checked on every performed event. delayTimer holds the remaining
    /// delay in seconds.
    /// </summary>
    private bool isInputEnabled = false;
    private bool hasTriggered = false;
    private float delayTimer = 0f;

    private void OnEnable()
    {
        foreach (var config in inputEvents)
        {
            if (config.inputAction != null && config.inputAction.action != null)
            {
                // The lambda captures this iteration's config, since a foreach variable is fresh
                // on each iteration, so each callback invokes its own entry's event.
                config.cachedCallback = ctx => HandleInputPerformed(config);
                config.inputAction.action.performed += config.cachedCallback;
                config.inputAction.action.Enable();
            }
        }

        // When acceptInput is false at enable time, the gate is left as it was until EnableInput
        // is called.
        if (acceptInput)
        {
            EnableInput(enableDelay);
        }
    }

    private void OnDisable()
    {
        foreach (var config in inputEvents)
        {
            if (config.inputAction != null && config.inputAction.action != null && config.cachedCallback != null)
            {
                config.inputAction.action.performed -= config.cachedCallback;
                config.inputAction.action.Disable();
                config.cachedCallback = null;
            }
        }
    }

    private void Update()
    {
        // Example: EnableInput(1.5f) sets delayTimer to 1.5. Update subtracts the frame time until
        // the timer reaches 0 or below, then opens the gate. DisableInput clears acceptInput,
        // which stops the countdown.
        if (!isInputEnabled && acceptInput && delayTimer > 0f)
        {
            delayTimer -= Time.deltaTime;
            if (delayTimer <= 0f)
            {
                isInputEnabled = true;
                Debug.Log("[DEBUG] 入力受付開始");
            }
        }
    }

    /// <summary>
    /// 入力受付を有効化（delay 秒後に開始）
    /// </summary>
    public void EnableInput(float delay = 0f)
    {
        acceptInput = true;
        // A delay of zero or less opens the gate at once; a positive delay leaves it closed for
        // Update to open. hasTriggered is reset so a one-shot relay can fire again.
        isInputEnabled = (delay <= 0f);
        delayTimer = delay;
        hasTriggered = false;
    }

    /// <summary>
    /// 入力受付を即時停止
    /// </summary>
    public void DisableInput()
    {
        acceptInput = false;
        isInputEnabled = false;
        hasTriggered = false;
    }

    private void HandleInputPerformed(InputEventConfig config)
    {
        if (isInputEnabled == false)
            return;

        if (oneShot && hasTriggered)
            return;

        Debug.Log($"[DEBUG] 入力検出: {config.inputAction.name}");

        config.onPerformed?.Invoke();

        // One-shot mode spans all entries: the first event from any action closes the gate until
        // EnableInput is called again.
        if (oneShot)
        {
            hasTriggered = true;
            isInputEnabled = false;
        }
    }

    /// <summary>
    /// 現在の受付状態を取得
    /// </summary>
    public bool IsInputEnabled()
    {
        return isInputEnabled;
    }
}
