using UnityEngine;

/// <summary>
/// 実行すると Console にメッセージ出力するだけのクラス
/// HierarchyIcons が付くのを回避するため Debug.cs 系ではない名前
/// </summary>
public class TriggerLoggerSafe : MonoBehaviour
{
    [Header("デバッグ出力を有効にするか")]
    public bool enableLogging = true;

    /// <summary>
    /// UnityEvent から呼び出されるメソッド
    /// </summary>
    public void OutputLog(string message)
    {
        // With logging off, this call does nothing.
        if (enableLogging)
            Debug.Log("[TriggerLoggerSafe] " + message, this);
    }
}
