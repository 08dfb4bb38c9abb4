/*
 * Makes each particle fade from opaque to transparent over exactly fadeDuration seconds. It does
 * this with a white color-over-lifetime gradient whose alpha runs from 1 to 0, plus a start
 * lifetime of the same length. Awake caches the module, and the gradient is rebuilt on every
 * enable.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleFader : MonoBehaviour
{
    [HeaderAttribute("Fade Settings")]
    [SerializeField][RangeAttribute(0.1f, 10.0f)][TooltipAttribute("消滅までの時間（秒単位）")] private float fadeDuration = 3.0f;

    private ParticleSystem targetParticleSystem;
    /// <summary>
    /// Particle module structs are handles to the system, so setting properties on this cached copy
    /// changes the particle system itself.
    /// </summary>
    private ParticleSystem.ColorOverLifetimeModule colorModule;

    private void Awake()
    {
        if (!TryGetComponent(out targetParticleSystem))
        {
            Debug.LogError($"[ParticleFader] ParticleSystem component is missing on {gameObject.name}.", this);
            enabled = false;
            return;
        }

        // ColorOverLifetime（透明度の時間変化）モジュールをキャッシュ
        colorModule = targetParticleSystem.colorOverLifetime;
    }

    private void OnEnable()
    {
        ApplyFadeGradient();
    }

    /// <summary>
    /// 寿命（fadeDuration）に合わせて透明度（Alpha）をリニアに変化させる
    /// </summary>
    public void ApplyFadeGradient()
    {
        colorModule.enabled = true;

        Gradient gradient = new Gradient();

        // カラーキー（常に白）
        GradientColorKey[] colorKeys = new GradientColorKey[2];
        colorKeys[0] = new GradientColorKey(Color.white, 0.0f);
        colorKeys[1] = new GradientColorKey(Color.white, 1.0f);

        // アルファキー：開始時(0.0)を不透明(1.0)、終了時(1.0)を完全に透明(0.0)に設定
        GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2];
        alphaKeys[0] = new GradientAlphaKey(1.0f, 0.0f);
        alphaKeys[1] = new GradientAlphaKey(0.0f, 1.0f);

        gradient.SetKeys(colorKeys, alphaKeys);

        // グラデーションを適用
        colorModule.color = new ParticleSystem.MinMaxGradient(gradient);

        // パーティクルの開始寿命を、フェード時間と完全に一致させる
        var main = targetParticleSystem.main;
        // Gradient keys are placed in normalized lifetime, so with fadeDuration 3 a particle 1.5 s
        // old gets an alpha of 0.5.
        main.startLifetime = fadeDuration;
    }
}
