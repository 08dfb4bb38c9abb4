/*
 * Applies a list of blend shape weights to skinned mesh renderers whenever ApplyBlendShapes is
 * called from code or the context menu. Each entry is looked up by name on its renderer's shared
 * mesh and set on that renderer. Entries with no renderer, no name or an unknown name are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 任意数のSkinnedMeshRendererに対して、指定のBlendShapeを個別に適用できるスクリプト。
/// Inspectorから好きなだけ設定でき、ApplyBlendShapes()呼び出しで適用される。
/// 対象が存在しない場合やBlendShape名が誤っている場合はDebug.LogWarningで通知。
/// Unity 2020.3以降対応
/// </summary>
public class BlendShapeOverrider : MonoBehaviour
{
    [System.Serializable]
    public class BlendShapeSetting
    {
        [Tooltip("対象のSkinnedMeshRenderer（例：顔）")]
        public SkinnedMeshRenderer skinnedMeshRenderer;
        [Tooltip("適用するBlendShape名（1つ）")]
        public string blendShapeName;
        [Tooltip("適用する重み（0～100）")]
        [Range(0f, 100f)]
        public float weight = 100f;
    }

    [Header("適用するBlendShape設定（任意数）")]
    public List<BlendShapeSetting> blendShapes = new List<BlendShapeSetting>();

    [Header("Debug")]
    public bool enableDebugLog = false;

    // メニューからいつでも呼び可（重要）
    [ContextMenu("▶ Apply BlendShapes（Inspectorから発火）")]
    public void ApplyBlendShapes()
    {
        // Entries run in list order, so two entries for the same renderer and shape leave the
        // later weight in place.
        foreach (var setting in blendShapes)
        {
            if (setting.skinnedMeshRenderer == null || string.IsNullOrEmpty(setting.blendShapeName))
            {
                Log("無効な設定が含まれています（RendererまたはName未設定）", true);
                continue;
            }
            // GetBlendShapeIndex returns -1 for an unknown name, which the next check turns into a
            // skip.
            int index = setting.skinnedMeshRenderer.sharedMesh.GetBlendShapeIndex(setting.blendShapeName);
            if (index < 0)
            {
                Log($"BlendShape '{setting.blendShapeName}' が見つかりません：" + setting.skinnedMeshRenderer.name, true);
                continue;
            }
            setting.skinnedMeshRenderer.SetBlendShapeWeight(index, setting.weight);
            Log($"Set: {setting.skinnedMeshRenderer.name}.{setting.blendShapeName} = {setting.weight}");
        }
    }

    void Log(string msg, bool warning = false)
    {
        // Warnings are gated by this flag too, so skipped entries stay silent unless logging is
        // on.
        if (!enableDebugLog) return;
        if (warning) Debug.LogWarning("[BlendShapeOverrider] " + msg, this);
        else Debug.Log("[BlendShapeOverrider] " + msg, this);
    }
}
