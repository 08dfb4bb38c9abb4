/*
 * Every frame, copies the float values of two input actions into the Animator parameters "Trigger"
 * and "Grip", so hand poses follow analog input.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.InputSystem;

public class DABlendValue : MonoBehaviour
{
    public InputActionProperty pinchAnimationAction;
    public InputActionProperty gripAnimationAction;
    public Animator handAnimator;

    private void Update() {
        Animate(pinchAnimationAction, gripAnimationAction, handAnimator);
    }

    /// <summary>
    /// The names must match float parameters defined on the animator controller.
    /// </summary>
    private void Animate(InputActionProperty pinchAnimationAction, InputActionProperty gripAnimationAction, Animator animator) {
        float triggerValue = pinchAnimationAction.action.ReadValue<float>();
        animator.SetFloat("Trigger", triggerValue);

        float gripValue = gripAnimationAction.action.ReadValue<float>();
        animator.SetFloat("Grip", gripValue);
    }
}
