/*
 * Drives a shield blend and a sword attack on two named Animator layers through public calls.
 * Start resolves both layer names to indices once, and turns the component off if the Animator or
 * either layer is missing. Each action method raises its layer's weight to 1 before setting its
 * parameter. ResetHandLayers drops both weights to 0.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// NPCの右手盾/左手剣のAnimator Layer・パラメータをまとめて管理
/// Unity 2020.3以降
/// </summary>
public class NPCHandAnimationController : MonoBehaviour
{
    [Header("制御するAnimator")]
    public Animator npcAnimator;

    [Header("右手Layer名（盾ブレンド用）")]
    public string rightHandLayerName = "RightHand";

    [Header("右手BlendTree用パラメータ名")]
    public string rightHandBlendParam = "ShieldBlend";

    [Header("左手Layer名（剣用）")]
    public string leftHandLayerName = "LeftHand";

    [Header("左手アタックTriggerパラメータ名")]
    public string leftHandAttackTrigger = "SwordAttack";

    [Header("デバッグログ出力")]
    public bool debugLog = false;

    // Playmaker/UnityEventでBlend値・アタックトリガーを制御
    public UnityEvent OnShieldBlendChanged;
    public UnityEvent OnSwordAttackTriggered;

    /// <summary>
    /// Stays -1 until Start resolves the layer name; changing the name fields afterwards does not
    /// re-resolve.
    /// </summary>
    private int rightHandLayerIndex = -1;
    private int leftHandLayerIndex = -1;

    void Start()
    {
        if (npcAnimator == null)
        {
            if (debugLog) Debug.LogWarning("Animator未設定です。");
            enabled = false;
            return;
        }
        rightHandLayerIndex = npcAnimator.GetLayerIndex(rightHandLayerName);
        leftHandLayerIndex  = npcAnimator.GetLayerIndex(leftHandLayerName);

        if (rightHandLayerIndex < 0 || leftHandLayerIndex < 0)
        {
            if (debugLog) Debug.LogWarning("レイヤー名が正しくありません。");
            enabled = false;
            return;
        }
    }

    /// <summary>
    /// 右手（盾Blending）制御
    /// </summary>
    public void SetShieldBlend(float value)
    {
        if (npcAnimator == null) return;
        npcAnimator.SetLayerWeight(rightHandLayerIndex, 1f);
        npcAnimator.SetFloat(rightHandBlendParam, value);

        if (debugLog) Debug.Log($"盾Blend:{value}");
        // The event carries no value, so listeners must read the blend elsewhere.
        OnShieldBlendChanged?.Invoke();
    }

    /// <summary>
    /// 左手（剣モーション再生）: Onブール不要・トリガーのみ
    /// </summary>
    public void TriggerSwordAttack()
    {
        if (npcAnimator == null) return;
        npcAnimator.SetLayerWeight(leftHandLayerIndex, 1f);
        // A trigger stays set until a transition consumes it, so repeated calls before then count
        // as one.
        npcAnimator.SetTrigger(leftHandAttackTrigger);

        if (debugLog) Debug.Log("剣アタック再生(Trigger)");
        OnSwordAttackTriggered?.Invoke();
    }

    public void ResetHandLayers()
    {
        if (npcAnimator == null) return;
        // Only the weights change; the blend float and any pending trigger stay as they were.
        npcAnimator.SetLayerWeight(rightHandLayerIndex, 0f);
        npcAnimator.SetLayerWeight(leftHandLayerIndex, 0f);
        if (debugLog) Debug.Log("両手Layer Weightを0にしました。");
    }
}
