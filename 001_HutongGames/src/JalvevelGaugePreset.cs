/*
 * Stores the value range, rise and decay rates, thresholds and max-event mode for two gauges as a
 * ScriptableObject asset, holding data only with no logic of its own.
 */
using UnityEngine;

/// <summary>
/// Jalvevel汎用ゲージのプリセット設定（感度ゲージ・覚醒ゲージ）。
/// Thresholds の超過はシステム側で「下から上へ交差」した時のみ発火しますが、
/// UnityEventの接続やラベルの選択はエディタ側のユーザー操作で行います。
/// </summary>
[CreateAssetMenu(menuName = "Jalvevel/System Preset", fileName = "JalvevelGaugePreset")]
public class JalvevelGaugePreset : ScriptableObject
{
    [Header("感度ゲージ設定")]
    public GaugeConfig sensitivity;

    [Header("覚醒ゲージ設定")]
    public GaugeConfig awakening;

    /// <summary>
    /// GaugeConfig and ThresholdDef are structs, so reading one out of the asset gives a copy, and
    /// editing that copy leaves the asset unchanged.
    /// </summary>
    [System.Serializable]
    public struct GaugeConfig
    {
        [Header("ゲージ範囲（UIスライダーと同期）")]
        public float minValue;
        public float maxValue;

        [Header("上昇・減衰（秒あたり）")]
        [Tooltip("目標値(Target)へ到達する速度（MoveTowardsの速度）")]
        public float riseSpeedPerSecond;
        [Tooltip("入力や上昇がない時に自然減衰する速度")]
        public float decayPerSecond;

        [Header("複数閾値（上抜け時に発火）")]
        public ThresholdDef[] thresholds;

        [Header("最大値到達イベント")]
        [Tooltip("true: 一度だけ発火／false: 何度でも（到達毎）発火")]
        public bool maxEventFireOnce;
    }

    [System.Serializable]
    public struct ThresholdDef
    {
        [Tooltip("この値を『下から上へ』超えた瞬間にイベント発火")]
        public float value;
        [Tooltip("true: 一度だけ発火／false: 何度でも（上抜け毎）発火")]
        public bool fireOnce;
    }
}
