/*
 * At Start, removes from each listed camera every component whose type name exactly matches an
 * entry in removeComponentNames; null cameras are skipped.
 */
using UnityEngine;

/// <summary>
/// 特定のカメラから指名したコンポーネントだけ削除。
/// コンポーネント名は1つずつ手動入力。大小区別あり。
/// </summary>
public class AutoHandCameraSelectiveCleaner : MonoBehaviour
{
    [Header("クリーン対象カメラ（複数指定可）")]
    public Camera[] targetCameras;

    [Header("削除するコンポーネント名（1つずつ指定・大小区別あり）")]
    public string[] removeComponentNames = { "HandStabilizer" };

    [Header("デバッグログ出力")]
    public bool enableDebugLog = true;

    void Start()
    {
        foreach (var cam in targetCameras)
        {
            if (cam == null) continue;
            foreach (var comp in cam.GetComponents<Component>())
            {
                // Compares the short type name without namespace, case-sensitively; Destroy takes
                // effect at the end of the frame.
                if (System.Array.IndexOf(removeComponentNames, comp.GetType().Name) < 0) continue;
                Log($"[AutoHandCameraSelectiveCleaner] {cam.name} から {comp.GetType().Name} を削除");
                Destroy(comp);
            }
        }
    }

    void Log(string msg)
    {
        if (enableDebugLog)
            Debug.Log(msg);
    }
}
