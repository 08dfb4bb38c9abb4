/*
 * Forwards a controller button press to onAllowedButton only when the pressing hand is the current
 * owner. The owner is set from outside through SetOwnerLeft, SetOwnerRight and ClearOwner, for
 * example by AH_GateOwnerBinder on grab start and end. OnEnable subscribes the cached performed
 * handlers to both actions and enables them. OnDisable unsubscribes them and resets the owner to
 * None, so after re-enabling no button passes until an owner is set again.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

[DisallowMultipleComponent]
public sealed class AH_HandExclusiveInputGate : MonoBehaviour
{
    public enum Owner { None, Left, Right }

    [Header("Input (Single Button per Hand)")]
    [Tooltip("左手コントローラ側のボタンAction")]
    [SerializeField] private InputActionReference leftButton;
    [Tooltip("右手コントローラ側のボタンAction")]
    [SerializeField] private InputActionReference rightButton;

    [Header("Events (Allowed Only)")]
    [Tooltip("“掴んでいる側の手”の入力時だけ発火（例：モード切替）")]
    public UnityEvent onAllowedButton;

    [Header("Debug")]
    [SerializeField] private bool enableDebugLogs = false;

    /// <summary>
    /// Starts as None, so presses before any grab are blocked on both hands.
    /// </summary>
    private Owner _currentOwner = Owner.None;

    /// <summary>
    /// Created once in Awake, which runs before OnEnable, so the same delegate instances are added
    /// in OnEnable and removed in OnDisable.
    /// </summary>
    private Action<InputAction.CallbackContext> _leftPerformed;
    private Action<InputAction.CallbackContext> _rightPerformed;

    private void Awake()
    {
        _leftPerformed = OnLeftPerformed;
        _rightPerformed = OnRightPerformed;
    }

    private void OnEnable()
    {
        EnableAction(leftButton, _leftPerformed);
        EnableAction(rightButton, _rightPerformed);
    }

    private void OnDisable()
    {
        DisableAction(leftButton, _leftPerformed);
        DisableAction(rightButton, _rightPerformed);
        _currentOwner = Owner.None;
    }

    public void SetOwnerLeft()
    {
        _currentOwner = Owner.Left;
        if (enableDebugLogs) Debug.Log("[AH_HandExclusiveInputGate] Owner=Left", this);
    }

    public void SetOwnerRight()
    {
        _currentOwner = Owner.Right;
        if (enableDebugLogs) Debug.Log("[AH_HandExclusiveInputGate] Owner=Right", this);
    }

    public void ClearOwner()
    {
        _currentOwner = Owner.None;
        if (enableDebugLogs) Debug.Log("[AH_HandExclusiveInputGate] Owner=None", this);
    }

    /// <summary>True when the control belongs to the owner hand's button action.</summary>
    public bool IsOwnerControl(InputControl control)
    {
        // Picks the owner's action reference; with no owner aref is null and the result is false.
        // Example: owner Left and a control bound only to rightButton is not among leftButton's
        // controls, so false.
        var aref = _currentOwner == Owner.Left ? leftButton : _currentOwner == Owner.Right ? rightButton : null;
        return control != null && aref != null && aref.action != null && aref.action.controls.Contains(control);
    }

    /// <summary>
    /// Blocks whenever the owner is not Left, which includes the no-owner case, not only a
    /// right-hand grab.
    /// </summary>
    private void OnLeftPerformed(InputAction.CallbackContext _)
    {
        // 掴んでいるのが右手なら左手入力は無効
        if (_currentOwner == Owner.Left)
        {
            if (enableDebugLogs) Debug.Log("[AH_HandExclusiveInputGate] Allowed: Left", this);
            onAllowedButton?.Invoke();
        }
        else
        {
            if (enableDebugLogs) Debug.Log("[AH_HandExclusiveInputGate] Blocked: Left (owner not left)", this);
        }
    }

    private void OnRightPerformed(InputAction.CallbackContext _)
    {
        // 掴んでいるのが左手なら右手入力は無効
        if (_currentOwner == Owner.Right)
        {
            if (enableDebugLogs) Debug.Log("[AH_HandExclusiveInputGate] Allowed: Right", this);
            onAllowedButton?.Invoke();
        }
        else
        {
            if (enableDebugLogs) Debug.Log("[AH_HandExclusiveInputGate] Blocked: Right (owner not right)", this);
        }
    }

    /// <summary>
    /// A missing reference or action is skipped silently, so one hand can be left unbound. The
    /// action is enabled only if it is not already, which leaves actions enabled elsewhere as they
    /// are.
    /// </summary>
    private void EnableAction(InputActionReference aref, Action<InputAction.CallbackContext> performed)
    {
        if (aref == null || aref.action == null) return;
        var a = aref.action;
        a.performed += performed;
        if (!a.enabled) a.Enable();
    }

    private void DisableAction(InputActionReference aref, Action<InputAction.CallbackContext> performed)
    {
        if (aref == null || aref.action == null) return;
        var a = aref.action;
        a.performed -= performed;

        // Enable状態の管理はアセットref共有で副作用があるため、ここでは自動Disableしない。
        // 他システムが使っている可能性があるので安全側。
    }
}
