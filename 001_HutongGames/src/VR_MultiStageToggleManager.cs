/*
 * Subscribes to the left and right input actions while enabled. On each press it asks every
 * StageAreaEventTrigger whether that hand is inside and allowed, and calls PerformStageAction on
 * each one that agrees. One busy flag covers both hands and drops presses for 0.1 seconds after
 * each handled press.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// VR_Lookersの左右ボタン押下を検知し、該当ステージのトグルを実行
/// </summary>
public class VR_MultiStageToggleManager : MonoBehaviour
{
    [Tooltip("対象のStageAreaEventTrigger群")]
    public StageAreaEventTrigger[] areaTriggers;

    [Header("左右コントローラーのボタンアクション")]
    public InputActionReference leftToggleAction;
    public InputActionReference rightToggleAction;

    [Header("デバッグログ")]
    [Tooltip("チェックを入れると、トグル時のログが出力されます")]
    public bool enableDebugLog = false;

    private bool isToggling = false;

    void OnEnable()
    {
        // A missing reference or action simply leaves that hand without input.
        if (leftToggleAction?.action != null)
        {
            // Subscribing to started makes each press count once when the action begins, not on
            // every frame the button is held.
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
            // Removing the handlers here pairs with OnEnable, so disabling and re-enabling does
            // not stack duplicate handlers.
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
        // A press from either hand within 0.1 seconds of a handled press is ignored.
        if (isToggling) return;
        isToggling = true;

        foreach (var stage in areaTriggers)
        {
            if (stage == null) continue;

            bool isInside = stage.IsHandInside(inputHand);
            bool isMatch = stage.IsMatchingHand(inputHand);

            if (enableDebugLog)
            {
                Debug.Log($"[ToggleCheck] Hand: {inputHand}, IsInside: {isInside}, IsMatch: {isMatch}");
            }

            // Several areas can act on the same press when the hand is inside more than one.
            if (isInside && isMatch)
            {
                stage.PerformStageAction(inputHand);
            }
        }

        // Clears the busy flag after 0.1 seconds, whether or not any area acted.
        Invoke(nameof(ResetToggleFlag), 0.1f);
    }

    private void ResetToggleFlag()
    {
        isToggling = false;
    }
}
