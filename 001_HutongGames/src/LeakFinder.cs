/*
 * A context-menu utility that counts every loaded Texture2D with an empty name, logs size and
 * format for the first ten, and then logs the totals.
 */
using UnityEngine;

public class LeakFinder : MonoBehaviour
{
    [ContextMenu("Analyze Textures")]
    public void AnalyzeTextures()
    {
        // FindObjectsOfTypeAll also returns loaded assets and hidden objects, not only textures
        // used in the scene.
        Texture2D[] allTextures = Resources.FindObjectsOfTypeAll<Texture2D>();
        int count = 0;

        foreach (var tex in allTextures)
        {
            // 名前が空のテクスチャを探す
            if (string.IsNullOrEmpty(tex.name))
            {
                count++;
                // Only the first ten matches get a detail line; count still includes every match
                // for the total.
                if (count <= 10)
                {
                    Debug.Log($"[Leak Candidate] Size: {tex.width}x{tex.height}, Format: {tex.format}");
                }
            }
        }
        Debug.Log($"Total Textures: {allTextures.Length} | No Name Textures: {count}");
    }
}
