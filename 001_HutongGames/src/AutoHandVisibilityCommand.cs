/*
 * Shows, hides or toggles the hand renderers of an AutoHandVisibilityToggler when a Fungus
 * flowchart reaches this command, for the right hand, the left hand or both. OnEnter picks the
 * toggler's three methods that match handTarget and passes them to ExecuteFor, which calls the one
 * that matches action. Continue then moves the block on. GetSummary builds the label the Fungus
 * editor shows for the command, and GetButtonColor sets its button tint.
 */
using Fungus;
using UnityEngine;

/// <summary>
/// Fungus Flowchart から AutoHandVisibilityToggler の
/// 表示/非表示を呼び出すカスタムコマンド。
/// </summary>
[CommandInfo(
    "AutoHand",
    "Hand Visibility",
    "AutoHand の手モデル（Renderer）の表示を 右手 / 左手 / 両手 で切り替えます。"
)]
[AddComponentMenu("")]
public class AutoHandVisibilityCommand : Command
{
    public enum HandTarget
    {
        [InspectorName("右手 (Right)")]
        RightHand,
        [InspectorName("左手 (Left)")]
        LeftHand,
        [InspectorName("両手 (Both)")]
        BothHands,
    }

    public enum VisibilityAction
    {
        [InspectorName("トグル (Toggle)")]
        Toggle,
        [InspectorName("表示する (Show)")]
        Show,
        [InspectorName("非表示にする (Hide)")]
        Hide,
    }

    [Tooltip("AutoHandVisibilityToggler コンポーネントがついている GameObject")]
    [SerializeField]
    private AutoHandVisibilityToggler toggler;

    [Tooltip("操作する手を選択")]
    [SerializeField]
    private HandTarget handTarget = HandTarget.BothHands;

    [Tooltip("表示・非表示・トグルを選択")]
    [SerializeField]
    private VisibilityAction action = VisibilityAction.Toggle;

    // -------------------------------------------------------
    // 実行
    // -------------------------------------------------------
    public override void OnEnter()
    {
        // With no toggler assigned, the command only warns and still calls Continue, so the
        // flowchart does not stall on this command.
        if (toggler == null)
        {
            Debug.LogWarning("[AutoHandVisibilityCommand] Toggler が未設定です。", this);
            Continue();
            return;
        }

        // The toggler's methods are passed as delegates bound to this toggler instance. None of
        // them runs until ExecuteFor picks one.
        switch (handTarget)
        {
            case HandTarget.RightHand:
                ExecuteFor(toggler.ToggleRightHand, toggler.ShowRightHand, toggler.HideRightHand);
                break;
            case HandTarget.LeftHand:
                ExecuteFor(toggler.ToggleLeftHand, toggler.ShowLeftHand, toggler.HideLeftHand);
                break;
            case HandTarget.BothHands:
                ExecuteFor(toggler.ToggleBothHands, toggler.ShowBothHands, toggler.HideBothHands);
                break;
        }

        // Continue hands control to the next command in the block. Without it, execution would not
        // move past this command.
        Continue();
    }

    /// <summary>
    /// Each call invokes exactly one of the three delegates, chosen by action. An action value
    /// outside the three cases invokes none of them.
    /// </summary>
    private void ExecuteFor(
        System.Action toggleAction,
        System.Action showAction,
        System.Action hideAction)
    {
        switch (action)
        {
            case VisibilityAction.Toggle: toggleAction(); break;
            case VisibilityAction.Show: showAction(); break;
            case VisibilityAction.Hide: hideAction(); break;
        }
    }

    // -------------------------------------------------------
    // エディタ上のコマンド表示
    // -------------------------------------------------------
    public override string GetSummary()
    {
        if (toggler == null)
            return "<color=red>Error: Toggler が未設定</color>";

        // The "?" arm covers a serialized integer that matches no member of the enum.
        string handLabel = handTarget switch
        {
            HandTarget.RightHand => "右手",
            HandTarget.LeftHand => "左手",
            HandTarget.BothHands => "両手",
            _ => "?"
        };

        string actionLabel = action switch
        {
            VisibilityAction.Toggle => "トグル",
            VisibilityAction.Show => "表示",
            VisibilityAction.Hide => "非表示",
            _ => "?"
        };

        // For example, a toggler on an object named Hands with BothHands and Hide gives "Hands ▶
        // 両手 を 非表示".
        return $"{toggler.name} ▶ {handLabel} を {actionLabel}";
    }

    public override Color GetButtonColor()
    {
        // This is an opaque orange tint: red 255, green 180, blue 100, alpha 255.
        return new Color32((byte)255, (byte)180, (byte)100, (byte)255);
    }
}
