/*
 * Holds an on/off flag and invokes the on or off event whenever the flag actually changes, plus
 * once in Start for the initial value when _invokeOnStart is set. Toggle, TurnOn and TurnOff all
 * route through SetState, where the change check lives.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 状態（ON/OFF）が切り替わった時にイベントを飛ばしたいターゲットです。
/// </summary>
public class ToggleEventTrigger : MonoBehaviour
{
    [Header("Configuration")]
    [SerializeField, Tooltip("初期状態。Trueなら開始時にOnEventを、FalseならOffEventを発火します")]
    private bool _isOn;

    [Header("Events")]
    [SerializeField] private UnityEvent _onEvent = new UnityEvent();
    [SerializeField] private UnityEvent _offEvent = new UnityEvent();
    [SerializeField, Tooltip("シーン開始時に現在の状態に応じたイベントを実行するか")] 
    private bool _invokeOnStart = true;

    public bool IsOn => _isOn;

    private void Start()
    {
        if (_invokeOnStart)
        {
            InvokeCurrentState();
        }
    }


    /// <summary>
    /// 現在の状態を反転させます。
    /// </summary>
    public void Toggle()
    {
        SetState(!_isOn);
    }

    /// <summary>
    /// 強制的にオン状態にします。
    /// </summary>
    public void TurnOn()
    {
        SetState(true);
    }

    /// <summary>
    /// 強制的にオフ状態にします。
    /// </summary>
    public void TurnOff()
    {
        SetState(false);
    }

    private void SetState(bool value)
    {
        // Setting the current value again fires nothing, so TurnOn while already on does nothing;
        // Toggle always changes the value and so always fires.
        if (_isOn == value) return;

        _isOn = value;
        InvokeCurrentState();
    }

    private void InvokeCurrentState()
    {
        if (_isOn)
        {
            _onEvent?.Invoke();
        }
        else
        {
            _offEvent?.Invoke();
        }
    }
}
