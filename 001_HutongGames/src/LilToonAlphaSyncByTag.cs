/*
 * Each frame, maps a tag's point total from MultiTagOverlapPointAccumulator onto the alpha of
 * either _Color or _Color2nd on one material. Update reads the points, divides them by a fixed 100
 * and clamps, lerps between minAlpha and maxAlpha and writes the result through
 * ApplyAlphaToMaterial; in oneWayMode only increases are written.
 */
using UnityEngine;

/// <summary>
/// 点滴ポイントでlilToonの『メインカラーA値 or メインカラー2ndのA値』のどちらか選んで制御
/// </summary>
[DisallowMultipleComponent]
public class LilToonAlphaSyncByTag : MonoBehaviour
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

    [Header("制御対象を選択")]
    [SerializeField]
    private AlphaTarget alphaTarget = AlphaTarget.MainColor;

    public enum AlphaTarget
    {
        MainColor,      // _Color
        MainColor2nd    // _Color2nd
    }

    [Header("アルファ値の最小値～最大値")]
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

    /// <summary>
    /// Starts at 0, so in oneWayMode nothing is written until the computed alpha rises above 0.
    /// </summary>
    private float lastAlpha = 0f;

    private string GetTargetPropertyName()
    {
        switch (alphaTarget)
        {
            case AlphaTarget.MainColor: return "_Color";
            case AlphaTarget.MainColor2nd: return "_Color2nd";
        }
        // Fallback for an enum value outside the two cases.
        return "_Color";
    }

    private void Reset()
    {
        // Runs when the component is added or reset in the editor and picks the first accumulator
        // found in the scene.
        accumulator = FindObjectOfType<MultiTagOverlapPointAccumulator>();
    }

    private void Update()
    {
        if (accumulator == null || lilToonMaterial == null || string.IsNullOrEmpty(targetTag)) return;

        // プロパティを選択
        string propName = GetTargetPropertyName();

        float currentPoint = accumulator.GetCurrentPoint(targetTag);
        float maxPt = 100f;
        // Example: 40 points gives t = 0.4, and with minAlpha 0.2 and maxAlpha 1 the alpha is
        // 0.52. Points above 100 clamp to maxAlpha.
        float t = Mathf.Clamp01(currentPoint / maxPt);
        float newAlpha = Mathf.Lerp(minAlpha, maxAlpha, t);

        if (oneWayMode)
        {
            // The value latches at its highest, so falling points never lower the alpha.
            if (newAlpha > lastAlpha)
            {
                lastAlpha = newAlpha;
                ApplyAlphaToMaterial(propName, lastAlpha);
            }
        }
        else
        {
            lastAlpha = newAlpha;
            ApplyAlphaToMaterial(propName, lastAlpha);
        }
    }

    private void ApplyAlphaToMaterial(string property, float alpha)
    {
        // A missing property only produces a warning when logging is enabled.
        if (lilToonMaterial.HasProperty(property))
        {
            var color = lilToonMaterial.GetColor(property);
            color.a = alpha;
            lilToonMaterial.SetColor(property, color);
            if (enableDebugLog)
                Debug.Log($"[LTSync] {lilToonMaterial.name} の {property}.a = {alpha}");
        }
        else if (enableDebugLog)
        {
            Debug.LogWarning($"[LTSync] 指定プロパティ {property} がマテリアルに存在しません");
        }
    }

    // ◆デバッグ用メソッド（右クリックメニューから即時適用）◆
    [ContextMenu("マテリアルに現状アルファ値を即時適用")]
    private void DebugApplyNow()
    {
        string propName = GetTargetPropertyName();
        // Re-applies the cached value without reading the accumulator.
        ApplyAlphaToMaterial(propName, lastAlpha);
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
