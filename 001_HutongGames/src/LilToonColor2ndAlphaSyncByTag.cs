/*
 * Each frame, converts a tag's point total from MultiTagOverlapPointAccumulator into the alpha of
 * a configurable colour property (default _Color2nd) on one material. Points are divided by a
 * fixed 100, clamped to 0..1 and lerped between minAlpha and maxAlpha. In oneWayMode only rises
 * are written; otherwise every frame writes.
 */
using UnityEngine;

/// <summary>
/// 点滴ポイントToTagでlilToonの『メインカラー2nd』のアルファ値だけ制御
/// </summary>
[DisallowMultipleComponent]
public class LilToonColor2ndAlphaSyncByTag : MonoBehaviour
{
    [Header("参照するポイント集計スクリプト")]
    [SerializeField]
    private MultiTagOverlapPointAccumulator accumulator;

    [Header("監視するタグ名（空欄不可）")]
    [SerializeField]
    private string targetTag = "Target";

    [Header("同期するlilToonマテリアル")]
    [SerializeField]
    private Material lilToonMaterial;

    [Header("lilToon『メインカラー2nd』のプロパティ名（標準は\"_Color2nd\"）")]
    [SerializeField]
    private string lilToonColor2ndProperty = "_Color2nd";

    [Header("透明度（Alpha）の最小値～最大値")]
    [Range(0f, 1f)]
    public float minAlpha = 0f;

    [Range(0f, 1f)]
    public float maxAlpha = 1f;

    [Header("一度上がった値は下がらない（最大値ヒストリー式）")]
    [SerializeField]
    private bool oneWayMode = true;

    [Header("デバッグログ出力")]
    [SerializeField]
    private bool enableDebugLog = false;
    private void Reset()
    {
        // Runs in the editor when the component is added or reset, and takes the first accumulator
        // in the scene.
        accumulator = FindObjectOfType<MultiTagOverlapPointAccumulator>();
    }

    /// <summary>
    /// Starts at 0, so in oneWayMode the material keeps its own alpha until the computed value
    /// exceeds 0.
    /// </summary>
    private float lastAlpha = 0f;

    private void Update()
    {
        if (accumulator == null || lilToonMaterial == null || string.IsNullOrEmpty(targetTag) ||
            string.IsNullOrEmpty(lilToonColor2ndProperty))
            return;

        float currentPoint = accumulator.GetCurrentPoint(targetTag);
        float maxPt = 100f;
        // Example: 150 points clamps to t = 1 and gives maxAlpha, and 25 points with min 0 and max
        // 1 gives 0.25.
        float t = Mathf.Clamp01(currentPoint / maxPt);
        float newAlpha = Mathf.Lerp(minAlpha, maxAlpha, t);

        if (oneWayMode)
        {
            if (newAlpha > lastAlpha)
            {
                lastAlpha = newAlpha;
                ApplyAlphaToMaterial(lastAlpha);
            }
        }
        else
        {
            // Without oneWayMode the material is written every frame, even when the value did not
            // change.
            lastAlpha = newAlpha;
            ApplyAlphaToMaterial(lastAlpha);
        }
    }

    private void ApplyAlphaToMaterial(float alpha)
    {
        // A missing property leaves the material untouched and only warns when logging is on.
        if (lilToonMaterial.HasProperty(lilToonColor2ndProperty))
        {
            var color = lilToonMaterial.GetColor(lilToonColor2ndProperty);
            color.a = alpha;
            lilToonMaterial.SetColor(lilToonColor2ndProperty, color);
            if (enableDebugLog)
                Debug.Log($"[LTSync] {lilToonMaterial.name} の {lilToonColor2ndProperty}.a = {alpha}");
        }
        else if (enableDebugLog)
        {
            Debug.LogWarning($"[LTSync] 指定プロパティ {lilToonColor2ndProperty} がマテリアルに存在しません");
        }
    }

    // ◆デバッグ用メソッド（右クリックメニューから即時適用）◆
    [ContextMenu("マテリアルに現状アルファ値を即時適用")]
    private void DebugApplyNow()
    {
        // Re-applies the last computed value without reading the accumulator.
        ApplyAlphaToMaterial(lastAlpha);
    }

    [ContextMenu("マテリアル全プロパティ名ログ出力")]
    private void DebugPrintAllProperties()
    {
        if (lilToonMaterial == null) { Debug.LogWarning("lilToonMaterial未設定"); return; }
        var shader = lilToonMaterial.shader;
        int count = shader.GetPropertyCount();
        Debug.Log($"マテリアル {lilToonMaterial.name} の全プロパティ一覧↓");
        for (int i = 0; i < count; i++)
        {
            Debug.Log(shader.GetPropertyName(i));
        }
    }
}
