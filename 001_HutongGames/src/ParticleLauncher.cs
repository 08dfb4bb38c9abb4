/*
 * Sets up a particle system once in Awake so particles fade from opaque to transparent over
 * fadeDuration seconds and nothing plays by itself. PlayAndFade then moves the object to a given
 * transform's pose and restarts the effect there. The gradient and lifetime match those in
 * ParticleFader but are applied only in Awake, so fadeDuration edits made afterwards do not take
 * effect.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleLauncher : MonoBehaviour
{
    [HeaderAttribute("Fade Settings")]
    [SerializeField][RangeAttribute(0.1f, 10.0f)][TooltipAttribute("消滅までの時間（秒単位）")] private float fadeDuration = 3.0f;

    private ParticleSystem targetParticleSystem;
    private ParticleSystem.ColorOverLifetimeModule colorModule;

    private void Awake()
    {
        // このコンポーネントが付与された時に、ParticleSystemコンポーネントを自動取得
        if (!TryGetComponent(out targetParticleSystem))
        {
            Debug.LogError($"[ParticleLauncher] ParticleSystem component is missing on {gameObject.name}.", this);
            enabled = false;
            return;
        }

        // The module struct is a handle, so the cached copy writes through to the particle system.
        colorModule = targetParticleSystem.colorOverLifetime;
        SetupParticleModule();
    }

    /// <summary>
    /// ParticleSystemのフェードアウト（Alpha変化）と寿命の初期設定を行う
    /// </summary>
    private void SetupParticleModule()
    {
        colorModule.enabled = true;

        // 寿命に合わせてアルファ値（透明度）を1から0へ線形に変化させる
        Gradient gradient = new Gradient();

        GradientColorKey[] colorKeys = new GradientColorKey[2];
        colorKeys[0] = new GradientColorKey(Color.white, 0.0f);
        colorKeys[1] = new GradientColorKey(Color.white, 1.0f);

        GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2];
        // 開始時(0.0)を不透明(1.0)、終了時(1.0)を完全に透明(0.0)に設定
        alphaKeys[0] = new GradientAlphaKey(1.0f, 0.0f);
        alphaKeys[1] = new GradientAlphaKey(0.0f, 1.0f);

        gradient.SetKeys(colorKeys, alphaKeys);
        colorModule.color = new ParticleSystem.MinMaxGradient(gradient);

        // パーティクルの開始寿命を、フェード時間と完全に一致させる
        var main = targetParticleSystem.main;
        main.startLifetime = fadeDuration;

        // 自動再生を防止し、外部からの命令でのみ動作するように設定
        main.playOnAwake = false;
    }

    /// <summary>
    /// 指定した座標にオブジェクトを移動させ、再生を開始して寿命に合わせて消滅させる
    /// </summary>
    public void PlayAndFade(Transform launchTransform)
    {
        // A null transform makes the call do nothing.
        if (launchTransform == null) return;

        // オブジェクトの位置と回転を指定された座標へ更新
        transform.position = launchTransform.position;
        transform.rotation = launchTransform.rotation;

        // 既に再生中の粒子が残っている場合のバグを防ぐため、一度完全に停止させてから再生を開始
        targetParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        // Clearing removes every living particle, so each launch begins from an empty system;
        // Play(true) also starts child systems.
        targetParticleSystem.Play(true);
    }
}
