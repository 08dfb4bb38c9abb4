/*
 * Each frame reads the point total for one tag from the accumulator, maps it from the 0–100 range
 * onto minValue–maxValue, and writes the result to a float property of one material. In one-way
 * mode the written value only ever rises, so the material keeps the highest level reached;
 * otherwise it follows the points both up and down. lastValue holds the last written value, and
 * the context-menu action reapplies it.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class LilToonParamSyncByTag : MonoBehaviour
{
    [Header("参照するポイント集計スクリプト")]
    [SerializeField] private MultiTagOverlapPointAccumulator accumulator;

    [Header("監視するタグ名（空欄不可）")]
    [SerializeField] private string targetTag = "Target";

    [Header("同期するlilToonマテリアル")]
    [SerializeField] private Material lilToonMaterial;

    [Header("lilToon側の制御パラメーター名")]
    [SerializeField] private string lilToonProperty = "_OutlineWidth";

    [Header("最小値0.0f～最大値1.0fの範囲でゲージをマッピング")]
    [SerializeField] private float minValue = 0f;
    [SerializeField] private float maxValue = 1f;

    [Header("一度上がった値は下がらない（最大値ヒストリー式）")]
    [SerializeField] private bool oneWayMode = true;

    [Header("デバッグログ出力")]
    [SerializeField] private bool enableDebugLog = false;

    private float lastValue = 0f;

    /// <summary>
    /// Unity calls this when the component is added or reset in the editor; it fills the reference
    /// with the first accumulator found in the scene.
    /// </summary>
    private void Reset()
    {
        accumulator = FindObjectOfType<MultiTagOverlapPointAccumulator>();
    }

    private void Update()
    {
        // Any missing reference or empty name skips the whole frame, so nothing is written and
        // lastValue stays as it was.
        if (accumulator == null || lilToonMaterial == null ||
            string.IsNullOrEmpty(targetTag) || string.IsNullOrEmpty(lilToonProperty))
        {
            return;
        }

        // ポイント取得（0～100前提）
        float rawPoint = accumulator.GetCurrentPoint(targetTag);
        // For example, 45 points gives 0.45, 130 clamps to 1, and a negative total clamps to 0.
        float normalized01 = Mathf.Clamp01(rawPoint / 100f);

        // 最小値～最大値に再スケール
        float newValue = Mathf.Lerp(minValue, maxValue, normalized01);

        // 最大値ヒストリー式：上がったときのみ更新
        if (oneWayMode)
        {
            // lastValue starts at 0, so the first value written must be above 0, and later it must
            // beat the highest value so far.
            if (newValue > lastValue)
            {
                lastValue = newValue;
                ApplyToMaterial(lastValue);
            }
        }
        else
        {
            lastValue = newValue;
            ApplyToMaterial(lastValue);
        }
    }

    private void ApplyToMaterial(float value)
    {
        // When the property is missing, nothing is written and a warning appears only if logging
        // is on.
        if (lilToonMaterial.HasProperty(lilToonProperty))
        {
            lilToonMaterial.SetFloat(lilToonProperty, value);
            if (enableDebugLog)
                Debug.Log($"[LTSync] {lilToonMaterial.name} の {lilToonProperty} = {value}");
        }
        else if (enableDebugLog)
        {
            Debug.LogWarning($"[LTSync] 指定プロパティ {lilToonProperty} がマテリアルに存在しません");
        }
    }

    [ContextMenu("マテリアルに現状値を即時適用")]
    private void DebugApplyNow()
    {
        ApplyToMaterial(lastValue);
    }
}
