/*
 * Stores tuning values for analog band input in an asset made from the Create menu. These cover
 * band limits and hysteresis, movement and speed thresholds, drop limiting, rise and burst
 * amounts, and how channel results are combined and emitted. The class only holds data and checks
 * nothing. Range attributes bound the band and hysteresis sliders in the Inspector, while the
 * other fields accept any value.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AnalogBandInputPreset", menuName = "Jalvevel/Input/Analog Band Input Preset")]
public class AnalogBandInputPreset : ScriptableObject
{
    /// <summary>
    /// combineMode has no initializer, so a new asset starts at Max, the first and zero-valued
    /// member.
    /// </summary>
    public enum CombineMode { Max, Sum, Average }

    [Header("Combined（合算の方法と発火モード）")]
    public CombineMode combineMode;

    [Header("Band")]
    [Range(0f, 1f)] public float lower = 0.35f;
    [Range(0f, 1f)] public float upper = 0.65f;
    [Range(0f, 0.2f), Tooltip("出入り時のカチカチ防止マージン")]
    public float hysteresis = 0.01f;

    [Header("Movement / Speed")]
    [Tooltip("1フレームでの最小変位。これ未満は「動いていない」扱い")]
    public float moveEpsilon = 0.008f;

    [Tooltip("この秒数だけ動きが無ければ停止扱い")]
    public float stoppedIfNoMoveFor = 0.05f;

    [Tooltip("速度の下限（この速度以下はnormalizedSpeed=0）」")]
    public float speedMin = 0.15f;

    [Tooltip("速度の上限（この速度以上はnormalizedSpeed=1）」")]
    public float speedMax = 1.0f;

    [Tooltip("速度計算に使うdtの上限（重いフレームでの暴騰抑制）")]
    public float maxDeltaTimeForSpeed = 0.05f;

    [Header("Spike Handling（急落処理）")]
    [Tooltip("prev - curr がこの値を超えた時、急落として処理（従来の丸め込みは行わず、最大落下速度で制限）")]
    public float negSpikeThreshold = 0.35f;
    [Tooltip("急落時の1秒あたり最大落下量（これを超える下落はこの速度にクランプ）。0で無効")]
    public float maxFallPerSecond = 4f;


    [Header("SlowRise（速度比例）")]
    [Tooltip("normalizedSpeed=1 のときの感度の加算量/秒")]
    public float slowRisePerSecondSensitivity = 12f;

    [Tooltip("normalizedSpeed=1 のときの覚醒の加算量/秒")]
    public float slowRisePerSecondAwakening = 8f;

    [Header("Burst（上方向の速通過）")]
    [Tooltip("lower→upper をこの秒数以内に通過したらBurst成立")]
    public float burstWindowSec = 0.2f;

    [Tooltip("Burst成立後、この秒数は同チャンネルの再Burst不可")]
    public float burstCooldownSec = 0.3f;

    [Tooltip("Burst時の感度の一括加算量")]
    public float burstAddSensitivity = 25f;

    [Tooltip("Burst時の覚醒の一括加算量")]
    public float burstAddAwakening = 18f;

    public enum EmitMode { IndependentOnly, CombinedOnly, Both }
    /// <summary>
    /// Defaults to Both, the mode for which sameFrameBurstPolicy is described.
    /// </summary>
    public EmitMode emitMode = EmitMode.Both;

    [Header("同フレーム二重Burstの扱い")]
    [Tooltip("EmitMode=Both のとき、個別と合算が同フレームで成立した場合の扱い")]
    public SameFrameBurstPolicy sameFrameBurstPolicy = SameFrameBurstPolicy.PreferIndependent;
    public enum SameFrameBurstPolicy
    {
        Sum,                 // 合算して1回分
        MaxOnly,             // 強い方だけ採用
        PreferIndependent,   // 個別側を採用
        PreferCombined       // 合算側を採用
    }
}
