/*
 * Fades the SpriteRenderer's alpha from startAlpha to endAlpha while keeping the RGB captured in
 * Awake. The fade starts after an optional delay on scaled time, restarts on every OnEnable or
 * StartFadeIn call, and raises onFadeInComplete when it finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// スプライトアンカー用フェードインスクリプト
/// - Awake時に透明
/// - OnEnableで遅延付きでゆっくりフェードイン
/// - フェードイン完了時にUnityEventを発火
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class SpriteFadeIn : MonoBehaviour
{
    [Header("開始前の遅延時間（秒）")]
    [SerializeField] private float startDelay = 0f;

    [Header("フェードインにかける時間（秒）")]
    [SerializeField] private float fadeDuration = 1.5f;

    [Header("初期透明度（0～1）")]
    [Range(0f, 1f)]
    [SerializeField] private float startAlpha = 0f;

    [Header("完了時の透明度（0～1, 通常1）")]
    [Range(0f, 1f)]
    [SerializeField] private float endAlpha = 1f;

    [Header("フェードイン完了時イベント")]
    public UnityEvent onFadeInComplete;

    [Header("デバッグログ出力")]
    public bool debugLog = false;

    private SpriteRenderer spriteRenderer;
    private Color originColor;
    /// <summary>
    /// If the GameObject is deactivated mid-fade, this flag stays true until the next OnEnable
    /// starts a new fade.
    /// </summary>
    private bool isFading = false;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            Debug.LogError("[SpriteFadeIn] SpriteRendererが見つかりません。");
            enabled = false;
            return;
        }

        // The color is captured once, so later RGB changes made to the renderer by other code are
        // overwritten by SetAlpha.
        originColor = spriteRenderer.color;
        SetAlpha(startAlpha);
    }

    private void OnEnable()
    {
        StartFadeIn();
    }

    public void StartFadeIn()
    {
        if (!isActiveAndEnabled) return;
        // Stops every coroutine on this component, so a restart discards the earlier fade and its
        // completion event.
        StopAllCoroutines();
        StartCoroutine(FadeInRoutine());
    }

    private IEnumerator FadeInRoutine()
    {
        isFading = true;

        // ①待機
        if (startDelay > 0f)
            yield return new WaitForSeconds(startDelay);

        // ②透明度を線形補間でFadeIn
        float elapsed = 0f;
        // Start alpha is reapplied only after the delay. On a re-enable the sprite keeps its
        // previous alpha during the delay, then jumps to startAlpha.
        SetAlpha(startAlpha);

        if (debugLog)
            Debug.Log("[SpriteFadeIn] フェードイン開始");

        // A zero or negative fadeDuration skips the loop and applies endAlpha at once without
        // dividing. Time.deltaTime is scaled, so a timeScale of 0 stalls the fade.
        while (elapsed < fadeDuration)
        {
            float t = Mathf.Clamp01(elapsed / fadeDuration);
            // Example: fadeDuration 1.5, elapsed 0.75, start 0 and end 1 give t 0.5 and alpha 0.5.
            float newAlpha = Mathf.Lerp(startAlpha, endAlpha, t);
            SetAlpha(newAlpha);
            elapsed += Time.deltaTime;
            yield return null;
        }
        // The last loop frame is set below full progress, so this line makes the final alpha
        // exactly endAlpha.
        SetAlpha(endAlpha);
        isFading = false;

        if (debugLog)
            Debug.Log("[SpriteFadeIn] フェードイン完了");

        onFadeInComplete?.Invoke();
    }

    private void SetAlpha(float alpha)
    {
        if (spriteRenderer == null) return;
        Color col = originColor;
        col.a = Mathf.Clamp01(alpha);
        spriteRenderer.color = col;
    }

    /// <summary>現在フェード中か</summary>
    public bool IsFading() { return isFading; }
}
