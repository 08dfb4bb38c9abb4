/*
 * Plays a ParticleSystem and fades its renderer's _Color alpha from the material value to zero
 * over fadeDuration, using a MaterialPropertyBlock. PlayWithFade restores the full colour and
 * restarts the timer before playing. Update then lowers the alpha each frame until the ratio
 * reaches 1. After the fade, alpha stays at zero until the next PlayWithFade, and the component
 * itself stays enabled.
 */
using UnityEngine;

/// <summary>
/// lilToon対応 パーティクルフェード制御システム
/// 機能概要：
/// 1. ParticleSystemの制御とlilToon(_Color)のAlpha値操作の統合
/// 2. MaterialPropertyBlockを利用したインスタンス化の防止
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class LilToonParticleSystemFader : MonoBehaviour
{
    [Header("Fade Settings")]
    [Tooltip("フェードアウトにかかる時間（秒単位）")]
    [SerializeField, Range(0.1f, 10f)] private float fadeDuration = 3.0f;

    private ParticleSystem targetParticleSystem;
    private ParticleSystemRenderer targetRenderer;
    private MaterialPropertyBlock propertyBlock;
    private int colorPropertyId;
    private float elapsedTime;
    private bool isFading;
    private Color originalColor = Color.white;

    private void Awake()
    {
        // Both the ParticleSystem and its ParticleSystemRenderer are needed; if either is missing,
        // the component is disabled.
        if (!TryGetComponent(out targetParticleSystem) || !TryGetComponent(out targetRenderer))
        {
            Debug.LogError($"[LilToonParticleSystemFader] Required components are missing on {gameObject.name}.", this);
            enabled = false;
            return;
        }

        propertyBlock = new MaterialPropertyBlock();
        colorPropertyId = Shader.PropertyToID("_Color");

        if (targetRenderer.sharedMaterial != null)
        {
            originalColor = targetRenderer.sharedMaterial.GetColor(colorPropertyId);
        }
    }

    private void OnDisable()
    {
        // Disabling stops the fade where it is, and re-enabling does not resume it without a
        // PlayWithFade call.
        isFading = false;
    }

    /// <summary>
    /// パーティクルの再生とフェードを開始します。
    /// 再度再生した際に前のフェード状態から引き継がないよう、マテリアルをリセットします。
    /// </summary>
    public void PlayWithFade()
    {
        // Resets the colour before playing, so particles do not start invisible at the previous
        // fade's final alpha.
        targetRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetColor(colorPropertyId, originalColor);
        targetRenderer.SetPropertyBlock(propertyBlock);

        elapsedTime = 0f;
        isFading = true;
        
        targetParticleSystem.Play();
    }

    private void Update()
    {
        if (!isFading) return;

        elapsedTime += Time.deltaTime;
        // Example: fadeDuration 2 with 0.5 s elapsed gives ratio 0.25, so an original alpha of 1
        // becomes 0.75.
        float ratio = elapsedTime / fadeDuration;

        if (ratio >= 1f)
        {
            // Clamped so the last frame writes exactly zero alpha. After that frame, Update
            // returns early.
            ratio = 1f;
            isFading = false;
        }

        Color currentColor = originalColor;
        currentColor.a = Mathf.Lerp(originalColor.a, 0f, ratio);

        // プロパティブロックを更新（マテリアルのインスタンス化を伴わない）
        targetRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetColor(colorPropertyId, currentColor);
        targetRenderer.SetPropertyBlock(propertyBlock);
    }
}
