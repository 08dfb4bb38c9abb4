using UnityEngine;

/// <summary>
/// UnityEvent から Fungus の ExecuteBlock を呼ぶための単純なブリッジ。
/// Fungus ライブラリを直接修正せずに任意の Block を UnityEvent で実行したい時に使用。
/// Inspector で Flowchart と Block Name を指定し、UnityEvent にこの ExecuteBlock メソッドを登録する。
/// </summary>
public class FungusBlockInvoker : MonoBehaviour
{
    [Header("Fungus Flowchart")]
    [SerializeField] private Fungus.Flowchart flowchart;

    [Header("実行するBlock名")]
    [SerializeField] private string blockName;

    [Header("デバッグログ")]
    [SerializeField] private bool enableDebugLog = false;

    /// <summary>
    /// UnityEvent から呼び出して指定された Fungus Block を実行する。
    /// </summary>
    public void ExecuteBlock()
    {
        if (flowchart == null)
        {
            if (enableDebugLog) Debug.LogWarning("[FungusBlockInvoker] Flowchartが未設定です");
            return;
        }

        // Empty names are refused here, so Fungus is never asked for an unnamed block.
        if (string.IsNullOrEmpty(blockName))
        {
            if (enableDebugLog) Debug.LogWarning("[FungusBlockInvoker] Block名が未設定です");
            return;
        }

        if (enableDebugLog) Debug.Log($"[FungusBlockInvoker] ExecuteBlock : {blockName}");
        flowchart.ExecuteBlock(blockName);
    }

    /// <summary>
    /// 動的に Block 名を指定して呼びたい場合のメソッド（Inspector の文字列無しでも呼び出せる）。
    /// </summary>
    /// <param name="targetBlockName">実行するBlock名</param>
    public void ExecuteBlockByName(string targetBlockName)
    {
        // Unlike ExecuteBlock, this returns without any log when the input is missing.
        if (flowchart == null || string.IsNullOrEmpty(targetBlockName)) return;
        if (enableDebugLog) Debug.Log($"[FungusBlockInvoker] ExecuteBlock : {targetBlockName}");
        flowchart.ExecuteBlock(targetBlockName);
    }
}
