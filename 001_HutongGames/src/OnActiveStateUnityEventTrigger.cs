/*
 * Fires onEnabledOnce when this behaviour is enabled and onDisabledOnce when it is disabled,
 * filtered by triggerTiming. Each handler clears the other handler's flag, so an event fires once
 * per transition rather than once for the component's life.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// このスクリプトがアタッチされたGameObjectが有効（Active ON）になった／無効（Active OFF）になった瞬間に
/// イベントを発火するトリガー。ON時・OFF時でそれぞれのUnityEventを設定可能。
/// InspectorでON/OFFするたび「初回のみ」発火させることもでき、デバッグログ出力も切替可能。
/// </summary>
public class OnActiveStateUnityEventTrigger : MonoBehaviour
{
    [Header("いつイベントを発火するか（ON時／OFF時／両方）")]
    public TriggerTiming triggerTiming = TriggerTiming.OnEnableOnly;

    [Header("有効化時に発火するイベント（OnEnable）")]
    public UnityEvent onEnabledOnce;

    [Header("無効化時に発火するイベント（OnDisable）")]
    public UnityEvent onDisabledOnce;

    [Header("デバッグログ出力（Inspectorで切替）")]
    public bool enableDebugLog = false;

    // 実際に発火済みかどうか
    private bool enabledTriggered = false;
    /// <summary>
    /// Both flags start false; the flag for one direction only blocks a repeat of that direction
    /// until the opposite transition clears it.
    /// </summary>
    private bool disabledTriggered = false;

    private void OnEnable()
    {
        // With OnDisableOnly, OnEnable skips this block but still clears the disable flag below.
        if (triggerTiming == TriggerTiming.OnEnableOnly || triggerTiming == TriggerTiming.Both)
        {
            if (!enabledTriggered)
            {
                enabledTriggered = true;
                if (enableDebugLog)
                    Debug.Log($"[OnActiveStateUnityEventTrigger] {gameObject.name} が有効化されたのでイベント発火");
                onEnabledOnce?.Invoke();
            }
        }
        // OnDisableで再度有効になった時を考慮し、フラグをリセット
        disabledTriggered = false;
    }

    private void OnDisable()
    {
        // Example with Both: on, off, on fires enable, disable, enable; with OnEnableOnly, the off
        // step only clears the enable flag.
        if (triggerTiming == TriggerTiming.OnDisableOnly || triggerTiming == TriggerTiming.Both)
        {
            if (!disabledTriggered)
            {
                disabledTriggered = true;
                if (enableDebugLog)
                    Debug.Log($"[OnActiveStateUnityEventTrigger] {gameObject.name} が無効化されたのでイベント発火");
                onDisabledOnce?.Invoke();
            }
        }
        // OnEnableで再度無効になった時を考慮し、フラグをリセット
        enabledTriggered = false;
    }

    /// <summary>発火タイミングを選択できるENUM</summary>
    public enum TriggerTiming { OnEnableOnly, OnDisableOnly, Both }
}
