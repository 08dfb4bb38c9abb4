/*
 * Turns a button press into a mode step only while two conditions hold: an outside caller has
 * reported contact, and handGate accepts the control that made the press. OnContactEnter and
 * OnContactExit only set the shared _isContacted flag. OnPerformed runs while the component is
 * enabled. It checks that flag, then the gate, and only then calls NextMode. Disabling clears the
 * flag, so contact must be reported again after the component is re-enabled.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

[DisallowMultipleComponent]
public sealed class AH_ColliderContactModeGate : MonoBehaviour
{
    [Header("References")]
    [Tooltip("接触検出用。ColliderContactModeControllerを割り当て")]
    [SerializeField] private ColliderContactModeController contactController;

    [Tooltip("掴み手限定ゲート")]
    [SerializeField] private AH_HandExclusiveInputGate handGate;

    [Tooltip("モード制御（OFF→ON→HIGH...）")]
    [SerializeField] private AH_ModeCycler modeCycler;

    [Header("Input (Optional Override)")]
    [Tooltip("掴み手で押すボタンInputAction（左右共通でもOK）")]
    [SerializeField] private InputActionReference inputAction;

    [Header("Debug")]
    [SerializeField] private bool debugLog = false;

    private bool _isContacted;

    /// <summary>
    /// Created once in Awake so that OnEnable and OnDisable add and remove the same delegate
    /// instance.
    /// </summary>
    private Action<InputAction.CallbackContext> _onPerformed;

    /// <summary>
    /// Any reference left empty in the Inspector is looked up on this same GameObject. If none is
    /// found it stays null, and the checks in OnPerformed deal with that.
    /// </summary>
    private void Awake()
    {
        _onPerformed = OnPerformed;

        if (contactController == null)
        {
            contactController = GetComponent<ColliderContactModeController>();
        }

        if (handGate == null)
        {
            handGate = GetComponent<AH_HandExclusiveInputGate>();
        }

        if (modeCycler == null)
        {
            modeCycler = GetComponent<AH_ModeCycler>();
        }
    }

    private void OnEnable()
    {
        // With no action assigned, nothing subscribes, so this component never changes the mode.
        if (inputAction != null && inputAction.action != null)
        {
            inputAction.action.performed += _onPerformed;
            // The action is enabled here if needed, but OnDisable only unsubscribes and leaves the
            // action's enabled state as it is.
            if (!inputAction.action.enabled)
            {
                inputAction.action.Enable();
            }
        }
    }

    private void OnDisable()
    {
        if (inputAction != null && inputAction.action != null)
        {
            inputAction.action.performed -= _onPerformed;
        }

        // Resets contact so a stale flag cannot let a press through once the component is enabled
        // again.
        _isContacted = false;
    }

    // =========================================================
    // 接触イベント（外部から呼ぶ）
    // =========================================================

    public void OnContactEnter()
    {
        _isContacted = true;

        if (debugLog)
        {
            Debug.Log("[AH_ColliderContactModeGate] 接触開始", this);
        }
    }

    public void OnContactExit()
    {
        _isContacted = false;

        if (debugLog)
        {
            Debug.Log("[AH_ColliderContactModeGate] 接触終了", this);
        }
    }

    // =========================================================
    // 入力処理
    // =========================================================

    private void OnPerformed(InputAction.CallbackContext context)
    {
        if (!_isContacted)
        {
            if (debugLog)
            {
                Debug.Log("[AH_ColliderContactModeGate] 無効：接触していない", this);
            }
            return;
        }

        if (handGate == null)
        {
            if (debugLog)
            {
                Debug.LogWarning("[AH_ColliderContactModeGate] handGate未設定", this);
            }
            return;
        }

        // Only a press made by the hand that handGate records as owner passes.
        if (!handGate.IsOwnerControl(context.control))
        {
            if (debugLog)
            {
                Debug.Log("[AH_ColliderContactModeGate] 無効：掴み手の入力ではない", this);
            }
            return;
        }

        // If modeCycler is missing, a press that passed every check does nothing and logs no
        // warning.
        modeCycler?.NextMode();

        if (debugLog)
        {
            Debug.Log("[AH_ColliderContactModeGate] 掴み手＋接触中 → モード切替", this);
        }
    }
}
