/*
 * Links one input action to a Fungus block. OnEnable and OnDisable subscribe the action's
 * performed event and also enable or disable the action. A press calls CallFungusBlock only while
 * isInputEnabled is true. Other code or inspector events toggle that flag through SetInputEnabled,
 * EnableInput and DisableInput, and each change raises the matching UnityEvent. CallFungusBlock
 * checks the flowchart and block before running, and fires OnCallFungus only after a block has
 * started.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Fungus;

[AddComponentMenu("Fungus/Bridge/InputAction Caller")]
public class FungusInputActionCaller : MonoBehaviour
{
    [Header("Input System参照 (InputActionReference)")]
    public InputActionReference inputAction;

    [Header("Fungus呼び出し先")]
    public Flowchart targetFlowchart;
    [Tooltip("呼び出すBlock名（正確に）")]
    public string blockName;

    [Header("デバッグ出力")]
    public bool enableDebugLog = false;

    [Header("外部からも呼べるUnityEvent（発火時）")]
    public UnityEngine.Events.UnityEvent OnCallFungus;

    [Header("入力許可ON/OFF用UnityEvent（Inspector用）")]
    public UnityEngine.Events.UnityEvent onInputEnable;
    public UnityEngine.Events.UnityEvent onInputDisable;

    /// <summary>
    /// Starts false, so presses are ignored until something calls SetInputEnabled(true) or
    /// EnableInput.
    /// </summary>
    [Header("入力受付フラグ（Inspector/外部制御用）")]
    public bool isInputEnabled = false;

    void OnEnable()
    {
        if (inputAction != null && inputAction.action != null)
        {
            inputAction.action.performed += OnInputPerformed;
            inputAction.action.Enable();
        }
    }

    /// <summary>
    /// Disables the action as well as unsubscribing, so the action stops producing events.
    /// </summary>
    void OnDisable()
    {
        if (inputAction != null && inputAction.action != null)
        {
            inputAction.action.performed -= OnInputPerformed;
            inputAction.action.Disable();
        }
    }

    /// <summary>
    /// Presses are only logged while input is disabled; they are not queued for later.
    /// </summary>
    void OnInputPerformed(InputAction.CallbackContext ctx)
    {
        if (isInputEnabled)
        {
            CallFungusBlock();
        }
        else
        {
            if (enableDebugLog)
            {
                Debug.Log("[FungusInputActionCaller] 入力は無効化中です");
            }
        }
    }

    /// <summary>
    /// 指定Blockを呼び出す（外部から直接呼んでも可）
    /// </summary>
    public void CallFungusBlock()
    {
        // Callable directly, for example from a UnityEvent, and then skips the isInputEnabled
        // check.
        if (enableDebugLog)
        {
            Debug.Log("[FungusInputActionCaller] CallFungusBlock(): blockName=" + blockName);
        }

        if (targetFlowchart == null)
        {
            if (enableDebugLog)
            {
                Debug.LogWarning("[FungusInputActionCaller] targetFlowchartが設定されていません");
            }
            return;
        }

        if (string.IsNullOrEmpty(blockName))
        {
            if (enableDebugLog)
            {
                Debug.LogWarning("[FungusInputActionCaller] blockNameが未設定です");
            }
            return;
        }

        // The lookup happens on every call, so a block name changed through SetBlockName takes
        // effect on the next press.
        Block targetBlock = targetFlowchart.FindBlock(blockName);

        if (targetBlock == null)
        {
            if (enableDebugLog)
            {
                Debug.LogWarning("[FungusInputActionCaller] 指定Blockが見つかりません: " + blockName);
            }
            return;
        }

        targetFlowchart.ExecuteBlock(targetBlock);

        // Reached only when a block was found and executed; every early return skips this event.
        OnCallFungus?.Invoke();
    }

    /// <summary>
    /// 入力許可ON/OFF（外部・Inspectorから切替）
    /// UnityEvent(onInputEnable/onInputDisable)も発火
    /// </summary>
    public void SetInputEnabled(bool enabled)
    {
        // The events below fire even when the value does not change, so repeated calls raise them
        // again.
        isInputEnabled = enabled;

        if (enableDebugLog)
        {
            Debug.Log("[FungusInputActionCaller] 入力受付: " + (enabled ? "有効" : "無効"));
        }

        if (enabled)
        {
            onInputEnable?.Invoke();
        }
        else
        {
            onInputDisable?.Invoke();
        }
    }

    public void EnableInput()
    {
        SetInputEnabled(true);
    }

    public void DisableInput()
    {
        SetInputEnabled(false);
    }

    /// <summary>
    /// ブロック名の動的変更用
    /// </summary>
    public void SetBlockName(string newBlockName)
    {
        // The name is not validated here; an unknown name only shows up as a warning when the
        // block is next called.
        blockName = newBlockName;

        if (enableDebugLog)
        {
            Debug.Log("[FungusInputActionCaller] 呼び出し先Block名を変更: " + blockName);
        }
    }
}
