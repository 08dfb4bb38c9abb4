/*
 * Subscribes to the left and right input actions while enabled. On each press it calls Toggle on
 * every active HandAreaSimpleToggle that currently holds that hand and accepts it. One busy flag
 * covers both hands and drops presses for 0.1 seconds after each handled press.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// VR_Lookersの左右ボタン押下を検知し、
/// エリア内の手と押されたボタンが一致する場合にのみトグルを実行
/// </summary>
public class VR_SimpleToggleManager : MonoBehaviour
{
    [Tooltip("トグル対象エリア群")]
    public HandAreaSimpleToggle[] simpleToggles;

    [Header("左右コントローラーのボタンアクション")]
    public InputActionReference leftToggleAction;
    public InputActionReference rightToggleAction;

    private bool isToggling = false;

    void OnEnable()
    {
        if (leftToggleAction?.action != null)
        {
            // Handlers are attached to started, so a press acts once when the action begins;
            // OnDisable removes them so re-enabling does not duplicate them.
            leftToggleAction.action.started += OnLeftPressed;
            leftToggleAction.action.Enable();
        }

        if (rightToggleAction?.action != null)
        {
            rightToggleAction.action.started += OnRightPressed;
            rightToggleAction.action.Enable();
        }
    }

    void OnDisable()
    {
        if (leftToggleAction?.action != null)
        {
            leftToggleAction.action.started -= OnLeftPressed;
            leftToggleAction.action.Disable();
        }

        if (rightToggleAction?.action != null)
        {
            rightToggleAction.action.started -= OnRightPressed;
            rightToggleAction.action.Disable();
        }
    }

    private void OnLeftPressed(InputAction.CallbackContext context)
    {
        OnButtonPressed(HandIdentity.HandType.Left);
    }

    private void OnRightPressed(InputAction.CallbackContext context)
    {
        OnButtonPressed(HandIdentity.HandType.Right);
    }

    /// <summary>
    /// 入力された手に対応するトグルを実行
    /// </summary>
    private void OnButtonPressed(HandIdentity.HandType inputHand)
    {
        if (isToggling) return;
        isToggling = true;

        foreach (var toggle in simpleToggles)
        {
            // Disabled areas are skipped here; Toggle itself also returns early when disabled.
            if (toggle == null || !toggle.isActiveAndEnabled) continue;

            bool isInside = toggle.IsHandInside(inputHand);
            bool isMatch = toggle.IsMatchingHand(inputHand);

            // The match is checked again because targetHands may have changed after the hand was
            // recorded.
            if (isInside && isMatch)
            {
                toggle.Toggle();
            }
        }

        // Clears the busy flag after 0.1 seconds; every press in between is dropped, even one from
        // the other hand.
        Invoke(nameof(ResetToggleFlag), 0.1f);
    }

    private void ResetToggleFlag()
    {
        isToggling = false;
    }
}
