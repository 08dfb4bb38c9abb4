/*
 * Debug helper that zeroes the awakening gauge on the coordinator, the sensitivity gauge on the
 * accumulator and its UI, or both. A missing reference skips its part. The sensitivity reset
 * clears each tag's point state directly, returns the level to 1, zeroes the level progress and
 * then resyncs the UI. Each reset raises onAfterReset, so ResetBothGauges raises it twice.
 */
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class DebugGaugeResetter : MonoBehaviour
{
    [Header("Refs")]
    [Tooltip("覚醒ゲージの管理コンポーネント")]
    public BrushLevelCoordinator3Way coordinator;

    [Tooltip("感度（筆Lv）加算側のコンポーネント")]
    public MultiTagOverlapPointAccumulatorSimple accumulator;

    [Tooltip("感度UI（GlobalSensitivityGaugeSimple）。ここも一緒にリセットする")]
    public GlobalSensitivityGaugeSimple sensitivityUI;

    [Header("Options")]
    [Tooltip("Awakenリセット時に全タグの凍結を解除")]
    public bool unfreezeAllTagsOnReset = true;

    [Tooltip("感度は startLevel=1 を適用して整合（Lvの最小値は1）")]
    public bool resetSensitivityToStartLevel = true;

    [Header("Events")]
    public UnityEvent onAfterReset;

    // ① 覚醒ゲージのみ0回復
    public void ResetAwakenGauge()
    {
        // Returns before onAfterReset, unlike the sensitivity reset, which raises it even when
        // nothing is assigned.
        if (!coordinator) return;

        // Awaken を 0 に
        coordinator.ResetAwakenTo(0f);

        // 任意：凍結解除
        if (unfreezeAllTagsOnReset)
            coordinator.UnfreezeAllTags();

        onAfterReset?.Invoke();
    }

    // ② 感度（筆Lv）ゲージのみ0回復
    public void ResetSensitivityGauge()
    {
        if (accumulator)
        {
            // アキュムレータ内部の各タグのポイント状態をリセット
            if (accumulator.tagConfigs != null)
            {
                // Clears the accumulated points, the max-event latch, the adding flag and the
                // delay timer on each non-null tag.
                foreach (var cfg in accumulator.tagConfigs)
                {
                    if (cfg == null) continue;
                    cfg.currentPoint = 0f;
                    cfg.hasTriggeredMaxEvent = false;
                    cfg.isAddingPoints = false;
                    cfg.delayTimer = 0f;
                }
            }

            // 感度は開始Lvに戻す or 1に戻す（Lvの最小値は1）
            if (resetSensitivityToStartLevel)
            {
                // The start level is set to 1 before it is applied.
                accumulator.SetStartLevel(1);
                accumulator.ApplyStartLevelNow();
            }
            else
            {
                // 直接1へ
                accumulator.ForceSetCurrentSensitivityLevel(1);
            }
            // Runs after the level change in both branches.
            accumulator.ForceResetLevelProgressToZero();
        }

        // UI も追従させたいなら
        if (sensitivityUI)
            sensitivityUI.ForceResetFromAccumulator();

        onAfterReset?.Invoke();
    }

    // ③ 両方0回復（任意）
    public void ResetBothGauges()
    {
        ResetAwakenGauge();
        // The awakening gauge is reset before the sensitivity gauge, and each call raises
        // onAfterReset.
        ResetSensitivityGauge();
    }
}
