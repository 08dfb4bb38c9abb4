/*
 * Emits particles only on demand through ParticleSystem.Emit, using either the inspector burst
 * count or a count from the caller. Awake turns off play-on-awake and the emission module, so
 * these calls are the only source of particles.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public sealed class ParticleBurstController : MonoBehaviour
{
    [HeaderAttribute("Burst Settings")]
    [SerializeField][RangeAttribute(1, 100)][TooltipAttribute("インスペクターから手動で設定するデフォルトの放出数")] private int burstCount = 20;

    private ParticleSystem _particleSystem;

    private void Awake()
    {
        if (!TryGetComponent(out _particleSystem))
        {
            Debug.LogError($"[{name}] ParticleSystem component is missing.");
            enabled = false;
            return;
        }

        // 意図しない自動再生や、エミッションモジュール経由での発生を防止
        var main = _particleSystem.main;
        main.playOnAwake = false;

        var emission = _particleSystem.emission;
        emission.enabled = false;
    }

    /// <summary>
    /// インスペクターで設定された burstCount 分の粒子を発射します。
    /// </summary>
    public void FireBurst()
    {
        if (_particleSystem == null) return;

        // Emit spawns particles directly, so it works with the emission module turned off.
        _particleSystem.Emit(burstCount);
    }

    /// <summary>
    /// 指定した数の粒子を発射します。インスペクターの値は使用しません。
    /// </summary>
    public void FireBurstWithCount(int count)
    {
        if (_particleSystem == null) return;

        // 安全のため、1回の発射上限を設定（例: 200個）
        int safeCount = Mathf.Clamp(count, 0, 200);
        // Counts are clamped to 0 through 200: a request for 500 emits 200, and -3 emits none.
        _particleSystem.Emit(safeCount);
    }

    /// <summary>
    /// 外部スクリプトから発射数（Burst Count）を書き換えるためのセッター
    /// </summary>
    public void SetBurstCount(int count)
    {
        // Stores the value as given; later FireBurst calls use it.
        this.burstCount = count;
    }
}
