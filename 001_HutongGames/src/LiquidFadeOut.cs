/*
 * Fades the renderer's _BaseColor alpha from the material's starting value to zero over
 * fadeDuration, after an optional delay. It writes a MaterialPropertyBlock, so the shared material
 * itself is not modified. At the end it disables the renderer and raises onFadeOutComplete.
 * Disabling the component stops any fade and restores the starting alpha and the renderer.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;

[RequireComponent(typeof(Renderer))]
public class LiquidFadeOut : MonoBehaviour {
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");

    [Header("Settings")]
    [Range(0.1f, 10f)]
    [Tooltip("フェードアウトにかかる時間（秒）")]
    [SerializeField] private float fadeDuration = 1f;

    [Range(0f, 10f)]
    [Tooltip("開始までの遅延時間（秒）")]
    [SerializeField] private float delayBeforeFade = 0f;

    [Header("Events")]
    [Tooltip("フェード完了時に実行されるイベント")]
    [SerializeField] private UnityEvent onFadeOutComplete = new UnityEvent();

    // Internal references
    private Renderer targetRenderer;
    private MaterialPropertyBlock propertyBlock;
    private Color initialColor;
    private Coroutine fadeCoroutine;
    /// <summary>
    /// Built once in Awake from delayBeforeFade and left null when the delay is zero, so changing
    /// the delay afterwards has no effect.
    /// </summary>
    private WaitForSeconds delayInstruction;
    private bool isInitialized;

    private void Awake() {
        if (!TryGetComponent(out targetRenderer)) {
            Debug.LogError("Renderer missing on " + gameObject.name);
            enabled = false;
            return;
        }

        propertyBlock = new MaterialPropertyBlock();

        if (targetRenderer.sharedMaterial != null && targetRenderer.sharedMaterial.HasProperty(BaseColorId)) {
            initialColor = targetRenderer.sharedMaterial.GetColor(BaseColorId);
        } else {
            Debug.LogError("Material or _BaseColor property missing on " + gameObject.name);
            enabled = false;
            return;
        }

        if (delayBeforeFade > 0f) {
            delayInstruction = new WaitForSeconds(delayBeforeFade);
        }

        isInitialized = true;
    }

    private void OnDisable() {
        StopFade();
        ResetAlpha();
    }

    public void StartFadeOut() {
        // A coroutine cannot start on an inactive object, so the call is ignored there, as it is
        // when Awake did not finish setup.
        if (!isInitialized || !gameObject.activeInHierarchy) return;

        // A repeated call restarts from the starting alpha rather than continuing the current
        // fade.
        StopFade();
        fadeCoroutine = StartCoroutine(FadeRoutine());
    }

    private IEnumerator FadeRoutine() {
        if (delayInstruction != null) {
            yield return delayInstruction;
        }

        float elapsedTime = 0f;
        Color currentColor = initialColor;

        while (elapsedTime < fadeDuration) {
            elapsedTime += Time.deltaTime;
            // Lerp clamps its fraction, so an overshooting last step still gives 0; for example,
            // with starting alpha 1 and fadeDuration 2, after 0.5 s the alpha is 0.75.
            float alpha = Mathf.Lerp(initialColor.a, 0f, elapsedTime / fadeDuration);
            
            UpdateAlpha(currentColor, alpha);
            yield return null;
        }

        UpdateAlpha(currentColor, 0f);
        targetRenderer.enabled = false;
        
        // Cleared before the event, so a fade that a listener starts keeps its handle.
        fadeCoroutine = null;
        onFadeOutComplete?.Invoke();
    }

    private void UpdateAlpha(Color color, float alpha) {
        color.a = alpha;
        // Reading the existing block first keeps any other overrides already set on this renderer.
        targetRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetColor(BaseColorId, color);
        targetRenderer.SetPropertyBlock(propertyBlock);
    }

    private void StopFade() {
        if (fadeCoroutine != null) {
            StopCoroutine(fadeCoroutine);
            fadeCoroutine = null;
        }
    }

    private void ResetAlpha() {
        if (targetRenderer != null && isInitialized) {
            UpdateAlpha(initialColor, initialColor.a);
            targetRenderer.enabled = true;
        }
    }
}
