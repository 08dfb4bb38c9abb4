/*
 * Runs a named block on a Fungus Flowchart when StartDialog is invoked, for example from a
 * UnityEvent. A missing Flowchart only logs when debugging is on, and an empty block name does
 * nothing.
 */
using UnityEngine;

/// <summary>
/// Unityイベントなどから呼び出して、Flowchart上のブロックを実行します。
/// </summary>
public class FungusTriggerStarter : MonoBehaviour
{
    [Header("実行するFlowchart")]
    public Fungus.Flowchart targetFlowchart;

    [Header("開始するブロック名")]
    public string blockName = "StartDialog";

    [Header("デバッグログ出力")]
    public bool enableDebugLog = false;

    public void StartDialog()
    {
        if (targetFlowchart == null)
        {
            if (enableDebugLog) Debug.LogWarning("[FungusTriggerStarter] Flowchartが未設定です");
            return;
        }

        if (!string.IsNullOrEmpty(blockName))
        {
            targetFlowchart.ExecuteBlock(blockName);
            if (enableDebugLog) Debug.Log($"[FungusTriggerStarter] ブロック '{blockName}' を実行しました");
        }
    }
}
