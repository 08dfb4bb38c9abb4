/*
 * Drives hand animation from four float input actions, a trigger and a grip for each of the right
 * and left hands. Each frame, Update runs UpdateHand once per hand: it reads both actions, clamps
 * them to 0–1, eases a stored per-hand value toward them, rounds to hundredths and writes the
 * result to the named Float parameter on every usable Animator in the list. Start fills an empty
 * list from this GameObject and logs whether each parameter exists, while OnEnable and OnDisable
 * switch the actions on and off. AnimatorExtensions supplies the parameter lookup done before
 * every write.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

public class AnimateHandOnInput : MonoBehaviour
{
    /// <summary>
    /// Every Animator here receives the same four parameters; null, disabled or controller-less
    /// entries are skipped each frame rather than removed.
    /// </summary>
    [Header("Animators (複数指定可能)")]
    public List<Animator> targetAnimators = new List<Animator>();

    [Header("Parameter Names (match Animator)")]
    public string triggerParam_R = "Trigger_R";
    public string gripParam_R = "Grip_R";
    public string triggerParam_L = "Trigger_L";
    public string gripParam_L = "Grip_L";

    [Header("Input Actions")]
    public InputActionProperty pinchAnimationAction_R;
    public InputActionProperty gripAnimationAction_R;
    public InputActionProperty pinchAnimationAction_L;
    public InputActionProperty gripAnimationAction_L;

    /// <summary>
    /// Fraction of the remaining gap closed per Update call, not scaled by frame time; 0 leaves the
    /// value moving only through the snap below, 1 follows input at once.
    /// </summary>
    [Range(0f, 1f)] public float smoothing = 0.1f;
    /// <summary>
    /// Once the eased value is within this distance of the input it jumps to it, so easing ends
    /// instead of creeping forever.
    /// </summary>
    public float snapThreshold = 0.01f;

    [Header("デバッグログ出力")]
    public bool enableDebugLog = true;

    /// <summary>
    /// Eased values carried between frames, passed by ref into UpdateHand so each hand keeps its
    /// own state.
    /// </summary>
    private float currentTriggerValue_R = 0f;
    private float currentGripValue_R = 0f;
    private float currentTriggerValue_L = 0f;
    private float currentGripValue_L = 0f;

    void Start()
    {
        // 未設定なら自動でAnimatorを取得
        if (targetAnimators == null || targetAnimators.Count == 0)
        {
            // Only this GameObject is tried; if it has no Animator the list stays empty and Update
            // writes nothing.
            Animator autoFoundAnimator = GetComponent<Animator>();
            if (autoFoundAnimator != null)
            {
                targetAnimators.Add(autoFoundAnimator);
            }
        }

        // Actions are enabled here and again in OnEnable, so re-enabling the component after
        // OnDisable re-enables them.
        EnableInputActions();

        foreach (var animator in targetAnimators)
        {
            if (IsAnimatorValid(animator))
            {
                LogParameterCheck(animator, triggerParam_R);
                LogParameterCheck(animator, gripParam_R);
                LogParameterCheck(animator, triggerParam_L);
                LogParameterCheck(animator, gripParam_L);
            }
        }
    }

    void OnEnable()
    {
        EnableInputActions();
    }

    void OnDisable()
    {
        DisableInputActions();
    }

    void Update()
    {
        UpdateHand(pinchAnimationAction_R, gripAnimationAction_R, ref currentTriggerValue_R, ref currentGripValue_R, triggerParam_R, gripParam_R);
        UpdateHand(pinchAnimationAction_L, gripAnimationAction_L, ref currentTriggerValue_L, ref currentGripValue_L, triggerParam_L, gripParam_L);
    }

    void UpdateHand(InputActionProperty pinchAction, InputActionProperty gripAction, ref float currentTrigger, ref float currentGrip, string triggerParam, string gripParam)
    {
        // A hand with either action unassigned is skipped entirely, leaving its eased values
        // frozen.
        if (pinchAction.action == null || gripAction.action == null) return;

        float triggerValue = Mathf.Clamp01(pinchAction.action.ReadValue<float>());
        float gripValue = Mathf.Clamp01(gripAction.action.ReadValue<float>());

        // Example with smoothing 0.1, starting at 0 and holding input 1: 0.1, 0.19, 0.271, each
        // frame closing a tenth of the gap.
        currentTrigger = Mathf.Lerp(currentTrigger, triggerValue, smoothing);
        currentGrip = Mathf.Lerp(currentGrip, gripValue, smoothing);

        // With snapThreshold 0.01, a value of 0.995 against input 1 is set straight to 1.
        if (Mathf.Abs(currentTrigger - triggerValue) < snapThreshold) currentTrigger = triggerValue;
        if (Mathf.Abs(currentGrip - gripValue) < snapThreshold) currentGrip = gripValue;

        // Rounding to hundredths, e.g. 0.456 becomes 0.46, keeps tiny changes from reaching the
        // Animator.
        float roundedTrigger = Mathf.Round(currentTrigger * 100f) / 100f;
        float roundedGrip = Mathf.Round(currentGrip * 100f) / 100f;

        foreach (Animator animator in targetAnimators)
        {
            if (IsAnimatorValid(animator))
            {
                bool setTrigger = SetAnimatorFloat(animator, triggerParam, roundedTrigger);
                bool setGrip = SetAnimatorFloat(animator, gripParam, roundedGrip);

                // A missing parameter is warned about on every frame it stays missing, when
                // logging is on.
                if (!setTrigger) LogWarning($"[AnimateHandOnInput] パラメーター '{triggerParam}' が {animator.gameObject.name} に存在しません");
                if (!setGrip) LogWarning($"[AnimateHandOnInput] パラメーター '{gripParam}' が {animator.gameObject.name} に存在しません");
            }
        }
    }

    bool SetAnimatorFloat(Animator animator, string paramName, float value)
    {
        if (!IsAnimatorValid(animator)) return false;

        // Writes only when a Float parameter has this exact name, so a same-named Int or Bool
        // parameter counts as absent.
        if (animator.HasParameterOfType(paramName, AnimatorControllerParameterType.Float))
        {
            animator.SetFloat(paramName, value);
            return true;
        }
        return false;
    }

    bool IsAnimatorValid(Animator animator)
    {
        return animator != null && animator.isActiveAndEnabled && animator.runtimeAnimatorController != null;
    }

    void EnableInputActions()
    {
        if (pinchAnimationAction_R.action != null) pinchAnimationAction_R.action.Enable();
        if (gripAnimationAction_R.action != null) gripAnimationAction_R.action.Enable();
        if (pinchAnimationAction_L.action != null) pinchAnimationAction_L.action.Enable();
        if (gripAnimationAction_L.action != null) gripAnimationAction_L.action.Enable();
    }

    void DisableInputActions()
    {
        if (pinchAnimationAction_R.action != null) pinchAnimationAction_R.action.Disable();
        if (gripAnimationAction_R.action != null) gripAnimationAction_R.action.Disable();
        if (pinchAnimationAction_L.action != null) pinchAnimationAction_L.action.Disable();
        if (gripAnimationAction_L.action != null) gripAnimationAction_L.action.Disable();
    }

    void LogParameterCheck(Animator animator, string param)
    {
        if (!IsAnimatorValid(animator)) return;

        bool found = animator.HasParameterOfType(param, AnimatorControllerParameterType.Float);
        Log($"[AnimateHandOnInput] {animator.gameObject.name} のパラメーター '{param}' 存在チェック: {(found ? "OK" : "✘ Not Found")}");
    }

    void Log(string message)
    {
        if (enableDebugLog) Debug.Log(message);
    }

    void LogWarning(string message)
    {
        if (enableDebugLog) Debug.LogWarning(message);
    }

    void LogError(string message)
    {
        if (enableDebugLog) Debug.LogError(message);
    }
}

public static class AnimatorExtensions
{
    /// <summary>
    /// Linear scan over the parameter list on each call; both name and type must match, and an
    /// Animator without a controller yields false.
    /// </summary>
    public static bool HasParameterOfType(this Animator animator, string name, AnimatorControllerParameterType type)
    {
        if (animator == null || animator.runtimeAnimatorController == null) return false;

        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == name && param.type == type)
                return true;
        }
        return false;
    }
}
