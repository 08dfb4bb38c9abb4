/*
 * Holds two particle GameObjects and toggles their active state so that either only one of them is
 * shown or neither is. SetHighDensity and SetLowDensity each switch one on and the other off, and
 * DisableAll turns both off. Null references are skipped, so either object may be left unassigned
 * without errors.
 */
using UnityEngine;

/// <summary>
/// パーティクル切り替えクラス
/// 高密度 / 低密度パーティクルを切り替える
/// </summary>
public class ParticleDensitySwitcher : MonoBehaviour
{
    [Header("パーティクル設定（多い・少ない）")]
    [SerializeField] private GameObject highDensityParticle;
    [SerializeField] private GameObject lowDensityParticle;

    /// <summary>
    /// Defaults to on, so every switch is logged unless this is turned off in the Inspector.
    /// </summary>
    [Header("デバッグログ出力（動作確認用）")]
    [SerializeField] private bool enableDebugLog = true;

    /// <summary>
    /// 高密度パーティクルに切り替え
    /// </summary>
    public void SetHighDensity()
    {
        if (enableDebugLog)
        {
            Debug.Log("[ParticleDensitySwitcher] 高密度パーティクルに切り替え");
        }

        // Only active state is changed, so the particle objects' own settings decide whether they
        // play once activated.
        if (highDensityParticle != null)
        {
            highDensityParticle.SetActive(true);
        }

        if (lowDensityParticle != null)
        {
            lowDensityParticle.SetActive(false);
        }
    }

    /// <summary>
    /// 低密度パーティクルに切り替え
    /// </summary>
    public void SetLowDensity()
    {
        if (enableDebugLog)
        {
            Debug.Log("[ParticleDensitySwitcher] 低密度パーティクルに切り替え");
        }

        // The mirror of SetHighDensity; the two calls are independent, so their order does not
        // matter.
        if (highDensityParticle != null)
        {
            highDensityParticle.SetActive(false);
        }

        if (lowDensityParticle != null)
        {
            lowDensityParticle.SetActive(true);
        }
    }

    /// <summary>
    /// すべてのパーティクルを無効化（どちらのゾーン外でも）
    /// </summary>
    public void DisableAll()
    {
        if (enableDebugLog)
        {
            Debug.Log("[ParticleDensitySwitcher] 全パーティクル無効化");
        }

        // Also used by the zone trigger at Start and on every zone exit.
        if (highDensityParticle != null)
        {
            highDensityParticle.SetActive(false);
        }

        if (lowDensityParticle != null)
        {
            lowDensityParticle.SetActive(false);
        }
    }
}
