/*
 * A Fungus flowchart command that makes a UI Text fully opaque at once, so any fade in progress is
 * overridden. It sets the color alpha, the CanvasRenderer alpha and a zero-length CrossFadeAlpha,
 * then continues the block.
 */
using UnityEngine;
using UnityEngine.UI;
using Fungus;

[CommandInfo("Custom", 
             "Set Text Alpha 100", 
             "Forces the alpha of a Text component to 100% immediately, overriding any existing fades.")]
[AddComponentMenu("")]
public class SetTextAlphaImmediate : Command
{
    [Tooltip("アルファ値を100にする対象のTextコンポーネント")]
    [SerializeField] protected Text targetText;

    public override void OnEnter()
    {
        // A missing target only logs a warning and still calls Continue, so the block is not left
        // waiting.
        if (targetText == null)
        {
            Debug.LogWarning($"[SetTextAlphaImmediate] Target Text is null in Flowchart: {GetFlowchart().GetName()}");
            Continue();
            return;
        }

        // Only alpha changes; the RGB channels are kept.
        Color color = targetText.color;
        color.a = 1f;
        targetText.color = color;

        // CanvasRendererの情報も同期しておくとレイアウト再構築等で値が戻るのを防げます
        if (targetText.canvasRenderer != null)
        {
            targetText.canvasRenderer.SetAlpha(1f);
        }

        // 進行中のフェードを強制的に上書きするため、ターゲットのアルファを1へジャンプ（0秒フェード）させる
        targetText.CrossFadeAlpha(1f, 0f, true);

        // Continue hands control to the next command in the Fungus block once the alpha is set.
        Continue();
    }

    public override Color GetButtonColor()
    {
        return new Color32(0, 200, 200, 255);
    }

    public override string GetSummary()
    {
        // The summary is shown in the Fungus editor and flags a missing target there.
        if (targetText == null)
        {
            return "Error: No text selected";
        }
        return targetText.name;
    }
}
