/*
 * Clears the points of every tag configured on a MultiTagOverlapPointAccumulatorSimple when
 * OnLevelUp is called, then can make the sensitivity gauge and the tag slider binder resync. The
 * steps run in the order reset, gauge, UI, so both display hooks run only after the points are
 * cleared. Each step has its own inspector flag. The gauge and binder are optional references that
 * are skipped when unassigned. A context-menu entry repeats the same reset by hand, and setter
 * methods let other code set references and logging at runtime.
 */
using UnityEngine;

[DisallowMultipleComponent]
[AddComponentMenu("Game/System/Accumulator Tags Reset On LevelUp")]
public class AccumulatorTagsResetOnLevelUp : MonoBehaviour
{
    [Header("Refs")]
    [Tooltip("対象の Accumulator（必須）")]
    [SerializeField] private MultiTagOverlapPointAccumulatorSimple accumulator;     // 必須
    [Tooltip("（任意）感度ゲージ通知源。Lvアップ直後に最新進捗を再通知させます")]
    [SerializeField] private GlobalSensitivityGaugeSimple sensitivityGauge;          // 任意（表示強制同期）
    [Tooltip("（任意）タグUIバインダ。Lvアップ直後に同フレームで強制リフレッシュします")]
    [SerializeField] private TagPointsSliderBinder tagBinder;                        // 任意（タグUI強制更新）

    [Header("動作設定")]
    [Tooltip("Lvアップ時に全タグ currentPoint を 0 にします（ロック中も含む）")]
    [SerializeField] private bool resetAllTagsOnLevelUp = true;                      // Lvアップ時に全タグ currentPoint を0に
    [Tooltip("Lvアップ時、感度ゲージに最新進捗を即時再通知させる")]
    [SerializeField] private bool forceGaugeResendOnLevelUp = true;                  // Lvアップ直後に感度ゲージへ最新進捗を再通知
    [Tooltip("Lvアップ時、タグUIバインダに同フレーム強制再描画を指示する")]
    [SerializeField] private bool forceTagUiRefreshOnLevelUp = true;                 // Lvアップ直後にタグUIを即時更新

    [Header("デバッグ")]
    [Tooltip("必要時のみON（初期OFF）")]
    [SerializeField] private bool enableDebugLog = false;                            // 初期OFF（必要時ON）

    /// <summary>
    /// Unity calls this when the component is added or reset in the inspector. It fills only empty
    /// references, and only from components on this same GameObject.
    /// </summary>
    void Reset()
    {
        if (!accumulator) accumulator = GetComponent<MultiTagOverlapPointAccumulatorSimple>();
        if (!sensitivityGauge) sensitivityGauge = GetComponent<GlobalSensitivityGaugeSimple>();
        if (!tagBinder) tagBinder = GetComponent<TagPointsSliderBinder>();
    }

    /// <summary>
    /// Lvアップ時に呼ぶエントリポイント
    /// </summary>
    public void OnLevelUp(int newLevel)
    {
        // Without an accumulator nothing happens at all, not even the gauge or UI sync.
        if (!accumulator) return;

        if (resetAllTagsOnLevelUp)
        {
            var cfgs = accumulator.tagConfigs;
            int count = 0;
            if (cfgs != null)
            {
                // Resets each config by its targetTag. Null entries are skipped and not counted,
                // so three entries with one null log count=2. A tag listed twice is reset and
                // counted twice.
                for (int i = 0; i < cfgs.Length; i++)
                {
                    var c = cfgs[i];
                    if (c == null) continue;
                    accumulator.ResetPoints(c.targetTag);
                    count++;
                }
            }
            if (enableDebugLog)
                Debug.Log($"[AccumulatorTagsResetOnLevelUp] TagPoints -> 0 (count={count}, include locked)", this);
        }

        if (forceGaugeResendOnLevelUp && sensitivityGauge)
        {
            sensitivityGauge.ForceResetFromAccumulator();
            if (enableDebugLog)
                Debug.Log("[AccumulatorTagsResetOnLevelUp] SensitivityGauge -> ForceResetFromAccumulator()", this);
        }

        if (forceTagUiRefreshOnLevelUp && tagBinder)
        {
            tagBinder.ForceRefreshNow();
            if (enableDebugLog)
                Debug.Log("[AccumulatorTagsResetOnLevelUp] TagBinder -> ForceRefreshNow()", this);
        }
    }

    // --- 手動確認（インスペクタ右クリック） ---
    [ContextMenu("Debug/Reset ALL Tag Points (Manual)")]
    public void Ctx_ResetAllTagsNow()
    {
        if (!accumulator) return;
        var cfgs = accumulator.tagConfigs;
        int count = 0;
        if (cfgs != null)
        {
            for (int i = 0; i < cfgs.Length; i++)
            {
                var c = cfgs[i];
                if (c == null) continue;
                accumulator.ResetPoints(c.targetTag);
                count++;
            }
        }
        if (enableDebugLog)
            Debug.Log($"[AccumulatorTagsResetOnLevelUp] Manual TagPoints -> 0 (count={count})", this);

        // Unlike OnLevelUp, the manual path syncs the gauge and UI whenever they are assigned and
        // ignores the force flags.
        if (sensitivityGauge) sensitivityGauge.ForceResetFromAccumulator();
        if (tagBinder) tagBinder.ForceRefreshNow();
    }

    // --- 外部連携用（任意で呼ぶ）---
    public void SetAccumulator(MultiTagOverlapPointAccumulatorSimple acc) => accumulator = acc;
    public void SetSensitivityGauge(GlobalSensitivityGaugeSimple gauge) => sensitivityGauge = gauge;
    public void SetTagBinder(TagPointsSliderBinder binder) => tagBinder = binder;
    public void SetEnableDebugLog(bool on) => enableDebugLog = on;
}
