/*
 * Lists each loaded Texture2D with size, format and runtime memory in KB and writes it as CSV
 * under Application.dataPath, either from the context menu or automatically in Start when
 * _runOnStart is set. Exceptions from gathering or writing are caught and logged, and the output
 * path is logged before the attempt.
 */
using UnityEngine;
using System.IO;
using System.Text;
using UnityEngine.Profiling;

public class TextureLeakReporterV3 : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private string _fileName = "TextureLeakReport_V3.csv";
    [SerializeField] private bool _runOnStart = true;

    private void Start()
    {
        // Runs once per Start, so the report reflects only the textures loaded at the moment this
        // object starts.
        if (_runOnStart)
        {
            ExportToCSV();
        }
    }

    [ContextMenu("Export Texture List to CSV")]
    public void ExportToCSV()
    {
        string path = Path.Combine(Application.dataPath, _fileName);
        Debug.Log($"[LeakReporter] CSV出力先: {path}");

        try
        {
            // 読み込まれているすべてのTexture2Dを取得
            Texture2D[] allTextures = Resources.FindObjectsOfTypeAll<Texture2D>();
            
            StringBuilder csvContent = new StringBuilder();
            csvContent.AppendLine("Name,Width,Height,Format,GraphicsMemorySize(KB)");

            for (int i = 0; i < allTextures.Length; i++)
            {
                var tex = allTextures[i];
                if (tex == null) continue;

                string texName = string.IsNullOrEmpty(tex.name) ? "<No Name>" : tex.name;
                texName = texName.Replace(",", "_");

                // TextureのメモリサイズをKB単位で取得
                long memoryBytes = Profiler.GetRuntimeMemorySizeLong(tex);
                // Truncates toward zero, e.g. 2,047 bytes reports as 1 KB.
                int memoryKB = (int)(memoryBytes / 1024);

                csvContent.AppendLine($"{texName},{tex.width},{tex.height},{tex.format},{memoryKB}");
            }

            File.WriteAllText(path, csvContent.ToString(), Encoding.UTF8);
            
            Debug.Log($"<color=cyan>[LeakReporter] 成功！ {allTextures.Length} 枚のデータを書き出しました。</color>");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[LeakReporter] 保存失敗: {e.Message}");
        }
    }
}
