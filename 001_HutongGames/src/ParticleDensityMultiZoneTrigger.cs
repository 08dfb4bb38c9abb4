/*
 * Watches trigger colliders and reacts only to the two configured zone tags. Entering a high or
 * low zone tells the ParticleDensitySwitcher to show the matching particle object, and leaving
 * either zone turns both off. Start turns everything off first, so nothing shows before the first
 * zone is entered. No count of overlapping zones is kept, so the most recent enter or exit event
 * decides what is visible.
 */
using UnityEngine;

/// <summary>
/// プレイヤーがゾーンに入ったときにパーティクルを切り替える
/// - highDensityTag : 高密度ゾーン
/// - lowDensityTag  : 低密度ゾーン
/// - それ以外のタグには反応しない
/// - どちらのゾーンにも入っていない場合はすべて非表示
/// </summary>
public class ParticleDensityMultiZoneTrigger : MonoBehaviour
{
    [Header("高密度ゾーン判定タグ")]
    [SerializeField] private string highDensityTag = "HighDensityZone";

    [Header("低密度ゾーン判定タグ")]
    [SerializeField] private string lowDensityTag = "LowDensityZone";

    [Header("制御対象のスイッチャー")]
    [SerializeField] private ParticleDensitySwitcher densitySwitcher;

    [Header("デバッグログ出力（動作確認用）")]
    [SerializeField] private bool enableDebugLog = true;

    private void Start()
    {
        if (densitySwitcher != null)
        {
            // ゲーム開始時はすべてのパーティクルを非表示にしておく
            densitySwitcher.DisableAll();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Without a switcher, every trigger event is ignored.
        if (densitySwitcher == null)
        {
            return;
        }

        // The high tag is tested first; a collider carries a single tag, so at most one branch
        // runs.
        if (other.CompareTag(highDensityTag))
        {
            if (enableDebugLog)
            {
                Debug.Log("[ParticleDensityMultiZoneTrigger] 高密度ゾーンに入った");
            }

            densitySwitcher.SetHighDensity();
        }
        else if (other.CompareTag(lowDensityTag))
        {
            if (enableDebugLog)
            {
                Debug.Log("[ParticleDensityMultiZoneTrigger] 低密度ゾーンに入った");
            }

            densitySwitcher.SetLowDensity();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (densitySwitcher == null)
        {
            return;
        }

        // 高密度または低密度ゾーンから出た場合
        if (other.CompareTag(highDensityTag) || other.CompareTag(lowDensityTag))
        {
            if (enableDebugLog)
            {
                Debug.Log("[ParticleDensityMultiZoneTrigger] ゾーンから離れた → 全OFF");
            }

            densitySwitcher.DisableAll();
        }
    }
}
