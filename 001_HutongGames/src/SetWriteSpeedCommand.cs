/*
 * Fungus command that stores writeSpeed in the owning Flowchart's float variable named WriteSpeed
 * and continues immediately without waiting. GetSummary shows the value in the block editor as
 * seconds per character.
 */
using UnityEngine;
using Fungus;

/// <summary>
/// 現在のブロックのテキスト表示速度を設定するコマンド
/// </summary>
[CommandInfo("Narrative", "Set Write Speed",
             "現在のブロックのテキスト表示速度を設定")]
public class SetWriteSpeedCommand : Command
{
    [Tooltip("文字表示速度（秒/文字）")]
    public float writeSpeed = 0.05f;

    [Header("デバッグ")]
    [SerializeField] private bool logSetting = false;

    public override void OnEnter()
    {
        var flowchart = GetFlowchart();
        
        flowchart.SetFloatVariable("WriteSpeed", writeSpeed);
        
        if (logSetting)
            Debug.Log($"[WriteSpeed] Set to {writeSpeed} for block: {ParentBlock.BlockName}", this);
        
        Continue();
    }

    public override string GetSummary()
    {
        return $"Speed: {writeSpeed} sec/char";
    }
}
