/*
 * Fades a CanvasGroup up to alpha 1 and back down to 0, firing global events plus the events of a
 * preset chosen by index or name. Here "fade in" raises alpha so the screen is covered, and "fade
 * out" lowers it again. A fade-in records its preset, and the parameterless FadeOut reuses it, so
 * a fade-out is refused until a fade-in has started. A completed fade-out forgets the preset
 * again. Each new fade stops the previous routine before starting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class CameraFadeInOutManual : MonoBehaviour
{
    [Header("フェードに使うCanvasGroup（黒Image付き推奨）")]
    public CanvasGroup fadeCanvasGroup;

    [Header("フェード設定")]
    public float fadeInDuration = 1.0f;
    public float fadeOutDuration = 1.0f;

    [Header("イベントプリセット（必要なだけ追加）")]
    public List<FadeEventPreset> presets = new List<FadeEventPreset>();

    [Header("▼ 全プリセット共通で必ず発火するUnityEvent ▼")]
    public UnityEvent onAnyFadeInStart;
    public UnityEvent onAnyFadeInComplete;
    public UnityEvent onAnyFadeOutStart;
    public UnityEvent onAnyFadeOutComplete;

    [Header("デバッグログ出力")]
    public bool debugLog = false;

    private Coroutine fadeRoutine;
    /// <summary>
    /// Set when a fade-in starts and cleared only when a fade-out completes; it is the only route
    /// by which FadeOut gets a preset.
    /// </summary>
    private FadeEventPreset lastUsedPreset;

    /// <summary>番号でフェードイン</summary>
    public void FadeInByIndex(int presetIndex)
    {
        // Invalid indices log a warning and do nothing, so the previous fade keeps running.
        if (presetIndex < 0 || presetIndex >= presets.Count)
        {
            Debug.LogWarning($"[CameraFadeInOutManual] プリセット番号が範囲外です: {presetIndex}");
            return;
        }
        FadeIn(presets[presetIndex]);
    }

    /// <summary>名前でフェードイン</summary>
    public void FadeInByName(string presetName)
    {
        // List.Find returns the first preset with that exact name, or null.
        FadeEventPreset preset = presets.Find(x => x.presetName == presetName);
        if (preset == null)
        {
            Debug.LogWarning($"[CameraFadeInOutManual] プリセット名が見つかりません: {presetName}");
            return;
        }
        FadeIn(preset);
    }

    /// <summary>直前のフェードインで使ったプリセットでフェードアウト</summary>
    public void FadeOut()
    {
        if (lastUsedPreset == null)
        {
            Debug.LogWarning("[CameraFadeInOutManual] 直前に使用したプリセットがありません。フェードイン実行後にフェードアウトしてください。");
            return;
        }
        FadeOut(lastUsedPreset);
    }

    private void FadeIn(FadeEventPreset preset)
    {
        // Stopping the outer routine also stops the nested FadeRoutine, so only one fade
        // writes the alpha at a time.
        if (fadeRoutine != null) StopCoroutine(fadeRoutine);
        fadeRoutine = StartCoroutine(FadeInRoutine(preset));
    }

    /// <summary>
    /// A fade-out that interrupts a fade-in means that preset's onFadeInComplete never fires.
    /// </summary>
    private void FadeOut(FadeEventPreset preset)
    {
        if (fadeRoutine != null) StopCoroutine(fadeRoutine);
        fadeRoutine = StartCoroutine(FadeOutRoutine(preset));
    }

    private IEnumerator FadeInRoutine(FadeEventPreset preset)
    {
        if (fadeCanvasGroup == null)
        {
            Debug.LogWarning("[CameraFadeInOutManual] CanvasGroupが未設定です");
            yield break;
        }

        if (debugLog) Debug.Log("[CameraFadeInOutManual] FadeIn開始");

        // 全プリセット共通イベント
        onAnyFadeInStart?.Invoke();
        preset?.onFadeInStart?.Invoke();

        // Set after the start events and before the fade, so a FadeOut requested mid-fade-in
        // already uses this preset.
        lastUsedPreset = preset;

        yield return FadeRoutine(0f, 1f, fadeInDuration);

        if (debugLog) Debug.Log("[CameraFadeInOutManual] FadeIn完了");

        onAnyFadeInComplete?.Invoke();
        preset?.onFadeInComplete?.Invoke();
    }

    private IEnumerator FadeOutRoutine(FadeEventPreset preset)
    {
        if (fadeCanvasGroup == null)
        {
            Debug.LogWarning("[CameraFadeInOutManual] CanvasGroupが未設定です");
            yield break;
        }

        if (debugLog) Debug.Log("[CameraFadeInOutManual] FadeOut開始");

        onAnyFadeOutStart?.Invoke();
        preset?.onFadeOutStart?.Invoke();

        yield return FadeRoutine(1f, 0f, fadeOutDuration);

        if (debugLog) Debug.Log("[CameraFadeInOutManual] FadeOut完了");

        onAnyFadeOutComplete?.Invoke();
        preset?.onFadeOutComplete?.Invoke();

        // An interrupted fade-out never reaches this line, so the preset stays available for
        // another FadeOut.
        lastUsedPreset = null;
    }

    /// <summary>
    /// With a duration of 0 or less the loop is skipped and alpha jumps to the target, so there is
    /// no division by zero. Example with duration 1 and 0.3 s frames: t is 0.3, 0.6, 0.9, then 1
    /// (clamped from 1.2), and alpha is finally set exactly to the target.
    /// </summary>
    private IEnumerator FadeRoutine(float from, float to, float duration)
    {
        float elapsed = 0f;
        fadeCanvasGroup.alpha = from;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            fadeCanvasGroup.alpha = Mathf.Lerp(from, to, t);
            yield return null;
        }

        fadeCanvasGroup.alpha = to;
    }

    /// <summary>
    /// Does not stop a running routine, so an active fade overwrites this alpha on its next frame.
    /// </summary>
    public void ResetFade()
    {
        if (fadeCanvasGroup != null)
            fadeCanvasGroup.alpha = 0f;

        if (debugLog)
            Debug.Log("[CameraFadeInOutManual] フェード即座に透明化");
    }

    /// <summary>
    /// Nested type that shadows the top-level FadeEventPreset inside this class; its events are
    /// named for in and out instead of black and clear.
    /// </summary>
    [System.Serializable]
    public class FadeEventPreset
    {
        public string presetName = "Preset";

        // プリセット固有のUnityEvent
        public UnityEvent onFadeInStart;
        public UnityEvent onFadeInComplete;
        public UnityEvent onFadeOutStart;
        public UnityEvent onFadeOutComplete;
    }
}
