/*
 * Every frame, reads a PlayMaker global float by name and writes it into an Animator float
 * parameter, divided by 100 and clamped to 0–1. A missing Animator, an empty name or an unknown
 * global makes that frame a no-op.
 */
using UnityEngine;
using UnityEngine.Events;
using HutongGames.PlayMaker;
public class FsmFloatToAnimatorSync : MonoBehaviour
{
    [Header("同期するAnimator")]
    public Animator targetAnimator;
    [Header("監視するPlayMakerグローバル変数名")]
    public string fsmFloatVariableName = "SomeGlobalFloat";
    [Header("同期するパラメータ名（float）")]
    public string floatParameterName = "Blend";

    void Update()
    {
        if (targetAnimator == null || string.IsNullOrEmpty(fsmFloatVariableName) || string.IsNullOrEmpty(floatParameterName))
            return;

        FsmFloat overrideFsmFloat = FsmVariables.GlobalVariables.GetFsmFloat(fsmFloatVariableName);

        if (overrideFsmFloat == null)
            return;

        float value = overrideFsmFloat.Value;

        // 必要に応じて 0 ～ 1 にクランプ（正規化）も加える
        float normalized = Mathf.Clamp01(value / 100f);

        // Example: a global of 45 writes 0.45, while 150 and -10 clamp to 1 and 0.
        targetAnimator.SetFloat(floatParameterName, normalized);
    }
}
