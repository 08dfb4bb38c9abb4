/*
 * Fungus command that pauses its block until a chosen InputAction fires performed, then continues.
 * The handler removes itself before calling Continue, and OnExit removes it too, so a later press
 * cannot continue the block again. A missing reference logs an error and continues at once instead
 * of blocking.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Fungus;

/// <summary>
/// 指定したInputActionReferenceが発火するまで待ち、発火したら次に進むFungusコマンド。
/// </summary>
[CommandInfo("Custom", "Wait For Action Input", "Waits until the given InputActionReference is triggered and then continues the block.")]
[AddComponentMenu("")]
public class WaitForActionInput : Command
{
    [Header("Input Settings")]
    [Tooltip("InputActionReference to wait for (e.g. XRI LeftHand/PrimaryButton).")]
    [SerializeField] private InputActionReference actionInput;

    public override void OnEnter()
    {
        if (actionInput == null || actionInput.action == null)
        {
            Debug.LogError("WaitForActionInput: InputActionReference is missing on " + ParentBlock.BlockName);
            Continue();
            return;
        }

        // いったん解除してから購読（重複購読防止）
        actionInput.action.performed -= OnActionPerformed;
        // Removing first makes re-entry harmless. A delegate made from the same method on the same
        // instance compares equal each time, so the handler stays registered once no matter how
        // often OnEnter runs.
        actionInput.action.performed += OnActionPerformed;
    }

    private void OnActionPerformed(InputAction.CallbackContext context)
    {
        // 念のためunsubscribe（多重呼び出し対策）
        if (actionInput != null && actionInput.action != null)
        {
            actionInput.action.performed -= OnActionPerformed;
        }
        Continue();
    }

    // コマンドがリセットや終了した場合も導線解除
    public override void OnExit()
    {
        if (actionInput != null && actionInput.action != null)
        {
            actionInput.action.performed -= OnActionPerformed;
        }
    }

    public override string GetSummary()
    {
        if (actionInput == null || actionInput.action == null)
        {
            return "Error: No Action Assigned";
        }
        return actionInput.action.name;
    }

    public override Color GetButtonColor()
    {
        // 任意で色分け可
        return new Color32(235, 191, 217, 255);
    }
}
