/*
 * Dumps every loaded Texture2D, including assets not placed in the scene, to a CSV with size,
 * format, mip count and runtime memory in KB, run from the component's context menu. The file goes
 * to the parent of Application.dataPath, which in the editor is the project folder; nothing
 * catches file errors, so a failed write throws out of ExportToCSV and the log lines don't run.
 */
using UnityEngine;
using System.IO;
using System.Text;
using UnityEngine.Profiling;

public class TextureLeakReporter : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private string _fileName = "TextureLeakReport.csv";

    /// <summary>
    /// シーン内に存在するすべてのTexture2Dをリストアップし、メモリサイズと共にCSV出力する
    /// </summary>
    [ContextMenu("Export Texture List to CSV")]
    public void ExportToCSV()
    {
        // シーン内に存在する（非アクティブ含む）すべてのTexture2Dを取得
        Texture2D[] allTextures = Resources.FindObjectsOfTypeAll<Texture2D>();
        
        StringBuilder csvContent = new StringBuilder();
        
        // ヘッダー行の作成
        csvContent.AppendLine("Name,Width,Height,Format,MipMaps,GraphicsMemorySize(KB)");

        foreach (var tex in allTextures)
        {
            // 名前が空の場合の処理
            string texName = string.IsNullOrEmpty(tex.name) ? "<No Name>" : tex.name;
            
            // CSVのカンマ区切りを崩さないよう、名前内のカンマをアンダースコアに置換
            texName = texName.Replace(",", "_");

            // メモリサイズをKB単位で取得
            long memoryBytes = Profiler.GetRuntimeMemorySizeLong(tex);
            // Integer division truncates: 1,536 bytes gives 1 KB and anything under 1,024 bytes
            // gives 0.
            int memoryKB = (int)(memoryBytes / 1024);

            // 1行分の文字列をビルド
            csvContent.AppendLine($"{texName},{tex.width},{tex.height},{tex.format},{tex.mipmapCount},{memoryKB}");
        }

        // 保存パスの設定
        string path = Path.Combine(Application.dataPath, "../", _fileName);

        // UTF-8でファイル書き出し
        File.WriteAllText(path, csvContent.ToString(), Encoding.UTF8);

        Debug.Log($"<color=green>CSV Exported successfully to: {Path.GetFullPath(path)}</color>");
        Debug.Log($"Total Textures recorded: {allTextures.Length}");
    }
}
