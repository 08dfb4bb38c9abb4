using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 有効化された際に指定したUnityEventを発火するトリガー
/// </summary>
[DisallowMultipleComponent]
public class EnableEventTrigger : MonoBehaviour
{
    [Header("Event Settings")]
    [Tooltip("Invoked every time this component's enabled state becomes true.")]
    [SerializeField] private UnityEvent _onEnableEvent;

    /// <summary>
    /// Called when the object becomes enabled and active. (Unity Lifecycle)
    /// </summary>
    private void OnEnable()
    {
        // This fires on every enable, including the first one at scene load when the component
        // starts enabled.
        _onEnableEvent?.Invoke();
    }
}
