/*
 * Fungus command that pauses its block until any one of several input actions reports performed.
 * OnEnter attaches one shared handler to each assigned action and enables any that are disabled.
 * The first performed callback detaches the handler from all of them and continues the block.
 * OnExit and OnReset also detach it, so no handler is left attached after the command ends.
 * Without any usable action, the block continues at once with a warning.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Fungus;

// 複数の InputActionReference を監視し、いずれかが入力されると続行する拡張コマンド
[CommandInfo("Custom",
             "Wait For Multi Action Input",
             "複数の InputActionReference のうち、どれか1つが入力されるまで待機し、ブロックを続行します。",
             0)]
[AddComponentMenu("")]
public class WaitForMultiActionInput : Command
{
    [Header("Input Settings")]
    [Tooltip("待機する InputActionReference のリスト。いずれか1つで遷移します。")]
    [SerializeField]
    private InputActionReference[] actionInputs = new InputActionReference[0];

    public override void OnEnter()
    {
        // Also covers arrays that hold only null references or references with no action.
        if (actionInputs == null || actionInputs.Length == 0 || !HasAnyAction())
        {
            Debug.LogWarning($"WaitForMultiActionInput: No actions assigned on {ParentBlock.BlockName}");
            Continue();
            return;
        }

        SubscribeAll();
    }

    private void OnActionPerformed(InputAction.CallbackContext context)
    {
        // Detaching before Continue stops a second action that fires afterwards from continuing
        // the block again.
        UnsubscribeAll();
        Continue();
    }

    public override void OnExit()
    {
        UnsubscribeAll();
    }

    public override void OnReset()
    {
        UnsubscribeAll();
    }

    // --- Private Helpers ---

    private bool HasAnyAction()
    {
        foreach (var reference in actionInputs)
        {
            if (reference != null && reference.action != null) return true;
        }
        return false;
    }

    private void SubscribeAll()
    {
        for (int i = 0; i < actionInputs.Length; i++)
        {
            var reference = actionInputs[i];
            if (reference != null && reference.action != null)
            {
                // 二重登録防止のため一度解除してから再登録
                reference.action.performed -= OnActionPerformed;
                reference.action.performed += OnActionPerformed;
                
                // Actions enabled here stay enabled after the handler is detached.
                if (!reference.action.enabled) reference.action.Enable();
            }
        }
    }

    private void UnsubscribeAll()
    {
        if (actionInputs == null) return;

        for (int i = 0; i < actionInputs.Length; i++)
        {
            var reference = actionInputs[i];
            if (reference != null && reference.action != null)
            {
                reference.action.performed -= OnActionPerformed;
            }
        }
    }

    public override string GetSummary()
    {
        if (actionInputs == null || actionInputs.Length == 0) return "Error: No Actions Assigned";
        
        if (actionInputs.Length == 1)
        {
            return actionInputs[0] != null ? actionInputs[0].action.name : "Null";
        }
        
        // The count includes null entries.
        return $"{actionInputs.Length} Actions (Any)";
    }

    public override Color GetButtonColor()
    {
        return new Color32(200, 180, 240, 255);
    }
}
