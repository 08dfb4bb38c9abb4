/*
 * Writes each loaded Texture2D's name, size, format and runtime memory in KB to a CSV inside
 * Application.dataPath, run from the context menu. The gathering and writing run inside a try, so
 * any exception, including a failed write, is logged as an error instead of propagating, and the
 * target path is logged first so it shows even when saving fails.
 */
using UnityEngine;
using System.IO;
using System.Text;
using UnityEngine.Profiling;

public class TextureLeakReporterV2 : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private string _fileName = "TextureLeakReport_V2.csv";

    [ContextMenu("Export Texture List to CSV")]
    public void ExportToCSV()
    {
        // 1. プロジェクト内の Assets フォルダ直下を指定（確実に書き込み権限がある場所）
        string path = Path.Combine(Application.dataPath, _fileName);
        Debug.Log($"Attempting to save CSV to: {path}");

        try
        {
            Texture2D[] allTextures = Resources.FindObjectsOfTypeAll<Texture2D>();
            StringBuilder csvContent = new StringBuilder();
            csvContent.AppendLine("Name,Width,Height,Format,GraphicsMemorySize(KB)");

            foreach (var tex in allTextures)
            {
                // Null entries are skipped, but the count in the success log is still the full
                // array length.
                if (tex == null) continue;

                string texName = string.IsNullOrEmpty(tex.name) ? "<No Name>" : tex.name;
                texName = texName.Replace(",", "_");

                // メモリサイズをKB単位で取得
                long memoryBytes = Profiler.GetRuntimeMemorySizeLong(tex);
                int memoryKB = (int)(memoryBytes / 1024);

                csvContent.AppendLine($"{texName},{tex.width},{tex.height},{tex.format},{memoryKB}");
            }

            // 2. 書き込み実行
            File.WriteAllText(path, csvContent.ToString(), Encoding.UTF8);

            Debug.Log($"<color=cyan>Success!</color> CSV exported with {allTextures.Length} entries.");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Failed to save CSV: {e.Message}");
        }
    }
}
