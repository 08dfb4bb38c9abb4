/*
 * Drives a full-screen black fade. It writes one alpha value to the assigned CanvasGroup and to a
 * second overlay canvas built in Awake, and SetAlpha keeps the two in step. Every public call
 * hands a coroutine to ExecuteRoutine, which stops the running fade first, so only one routine
 * writes alpha at a time. Each fade fires the global UnityEvents, then the optional preset's
 * events, and finishes in FireCompletionEvents. That method clears the fading flag and fires the
 * one-shot OnCurrentFadeCompleted subscribers, then empties them. Presets are looked up in an
 * array copied in Awake, so later edits to the list are not seen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(CanvasGroup))]
public class CameraFadeInOut : MonoBehaviour
{
    [Header("Canvas Group")]
    [SerializeField]
    private CanvasGroup _fadeCanvasGroup;

    [Header("Debug")]
    [Tooltip("ONにするとConsoleに詳細ログを出力します。問題特定後はOFFに戻してください。")]
    [SerializeField]
    private bool _enableDebugLog = false;

    [Header("Default Fade Settings"), SerializeField, Range(0, 5)]
    private float _toBlackDuration = 1.0f;
    [SerializeField, Range(0, 5)]
    private float _toClearDuration = 1.0f;
    [SerializeField, Range(0, 10)]
    private float _waitInterval = 1.0f;

    [Header("Initial State Settings")]
    [Tooltip("チェックを入れると、起動時に画面を即座に黒(Alpha=1)にします。秒単位")]
    [SerializeField]
    private bool _startWithBlack = true;

    [SerializeField, Range(0, 5)]
    private float _initialFadeInDuration = 2.0f;
    [SerializeField, Range(0, 5)]
    private float _initialDelay = 0.5f;

    [Header("▼ Global Events (Always Fired) ▼")]
    public UnityEvent onAnyFadeToBlackStart;
    public UnityEvent onAnyFadeToBlackComplete;
    public UnityEvent onAnyFadeToClearStart;
    public UnityEvent onAnyFadeToClearComplete;

    [Header("Presets")]
    [SerializeField]
    private List<FadeEventPreset> _presets = new List<FadeEventPreset>();

    /// <summary>
    /// Handle of the last started routine, used only so StopCurrent can stop it; it is not nulled
    /// when a routine finishes on its own.
    /// </summary>
    private Coroutine _activeRoutine;
    /// <summary>
    /// True from the start of a routine until FireCompletionEvents. StopCurrent reads it so that an
    /// interrupted fade still reports completion, while an already finished one does not report
    /// twice.
    /// </summary>
    private bool _isFading = false;
    private FadeEventPreset[] _presetCache;
    /// <summary>
    /// Built once in Awake from the serialized values, so changing _waitInterval or _initialDelay
    /// later has no effect on these waits.
    /// </summary>
    private WaitForSeconds _cachedWaitInterval;
    private WaitForSeconds _cachedInitialDelay;

    // PCフォールバック用CanvasGroup
    private CanvasGroup _pcFadeCanvasGroup;

    /// <summary>
    /// One-shot: FireCompletionEvents sets it to null after invoking, so listeners must subscribe
    /// again for each fade they want to hear about.
    /// </summary>
    public event System.Action OnCurrentFadeCompleted;

    private void Awake()
    {
        if (_enableDebugLog) Debug.Log($"[CameraFadeInOut] Awake() 開始 | シーン: {SceneManager.GetActiveScene().name} | GameObject: {gameObject.name}");

        if (_fadeCanvasGroup == null)
        {
            // With no inspector assignment, a CanvasGroup on this object is used. If none exists,
            // the component disables itself and returns before the overlay and the caches are
            // built.
            if (!TryGetComponent(out _fadeCanvasGroup))
            {
                Debug.LogError("[CameraFadeInOut] CanvasGroup is missing.");
                enabled = false;
                return;
            }
        }

        // PCフォールバックCanvasを確保
        CreatePCFadeCanvas();

        if (_enableDebugLog) Debug.Log($"[CameraFadeInOut] CanvasGroup 取得完了 | Awake時のalpha = {_fadeCanvasGroup.alpha} | _startWithBlack = {_startWithBlack}");

        if (_startWithBlack)
        {
            // The overlay already exists here, so SetAlpha blacks out both groups together.
            SetAlpha(1f);
            if (_enableDebugLog) Debug.Log($"[CameraFadeInOut] _startWithBlack=true → alpha を 1 に設定しました | 現在alpha = {_fadeCanvasGroup.alpha}");
        }
        else
        {
            if (_enableDebugLog) Debug.Log($"[CameraFadeInOut] _startWithBlack=false → alpha はそのまま ({_fadeCanvasGroup.alpha})");
        }

        // Cache for reducing allocations
        _presetCache = _presets.ToArray();
        _cachedWaitInterval = new WaitForSeconds(_waitInterval);
        _cachedInitialDelay = new WaitForSeconds(_initialDelay);

        if (_enableDebugLog) Debug.Log($"[CameraFadeInOut] Awake() 完了 | 最終alpha = {_fadeCanvasGroup.alpha}");
    }

    /// <summary>
    /// PC専用のフォールバックCanvasを生成する
    /// </summary>
    private void CreatePCFadeCanvas()
    {
        // Created as a root object with a screen-space overlay canvas at sorting order 32767, the
        // top of the 16-bit range, so it draws above other canvases.
        var obj = new GameObject("PC_FadeCanvas");
        obj.transform.SetParent(null, false);

        var canvas = obj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 32767;
        obj.AddComponent<CanvasScaler>();

        _pcFadeCanvasGroup = obj.AddComponent<CanvasGroup>();
        _pcFadeCanvasGroup.interactable = false;
        _pcFadeCanvasGroup.alpha = _fadeCanvasGroup.alpha;
        // Uses the same 0.01 threshold as SetAlpha, so the overlay starts with the same raycast
        // state it will keep later.
        _pcFadeCanvasGroup.blocksRaycasts = _fadeCanvasGroup.alpha > 0.01f;

        var fadeImgObj = new GameObject("FadeImage_PC");
        fadeImgObj.transform.SetParent(obj.transform, false);
        var img = fadeImgObj.AddComponent<Image>();
        img.color = Color.black;
        img.raycastTarget = false;
        var rect = img.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        // The overlay is moved to the persistent scene only when this object already lives there,
        // so both survive scene loads the same way; otherwise it stays in the active scene.
        if (gameObject.scene.name == "DontDestroyOnLoad")
        {
            DontDestroyOnLoad(obj);
        }
    }

    /// <summary>
    /// The overlay is a separate root object and is not destroyed with this one, so it is removed
    /// here explicitly.
    /// </summary>
    private void OnDestroy()
    {
        if (_pcFadeCanvasGroup != null && _pcFadeCanvasGroup.gameObject != null)
        {
            Destroy(_pcFadeCanvasGroup.gameObject);
        }
    }

    /// <summary>
    /// Editor callback when the component is added or reset; it defaults the group to fully black
    /// and blocking input.
    /// </summary>
    private void Reset()
    {
        if (TryGetComponent(out _fadeCanvasGroup))
        {
            _fadeCanvasGroup.alpha = 1.0f;
            _fadeCanvasGroup.blocksRaycasts = true;
        }
    }

    public void StartInitialFadeIn()
    {
        if (_enableDebugLog) Debug.Log("[CameraFadeInOut] StartInitialFadeIn() 呼び出し");
        ExecuteRoutine(InitialFadeInRoutine());
    }

    public void FadeToBlack()
    {
        if (_enableDebugLog) Debug.Log($"[CameraFadeInOut] FadeToBlack() 呼び出し | 現在alpha = {_fadeCanvasGroup?.alpha}");
        ExecuteRoutine(ProcessToBlack(null));
    }

    public void FadeToBlackByName(string presetName) => ExecuteRoutine(ProcessToBlack(FindPreset(presetName)));
    public void FadeToBlackByIndex(int index) => ExecuteRoutine(ProcessToBlack(GetPreset(index)));

    public void FadeToClear()
    {
        if (_enableDebugLog) Debug.Log($"[CameraFadeInOut] FadeToClear() 呼び出し | 現在alpha = {_fadeCanvasGroup?.alpha}");
        ExecuteRoutine(ProcessToClear(null));
    }

    public void FadeToClearByName(string presetName) => ExecuteRoutine(ProcessToClear(FindPreset(presetName)));
    public void FadeToClearByIndex(int index) => ExecuteRoutine(ProcessToClear(GetPreset(index)));

    public void StartSequenceByName(string presetName) => ExecuteRoutine(ProcessSequence(FindPreset(presetName)));
    public void StartSequenceByIndex(int index) => ExecuteRoutine(ProcessSequence(GetPreset(index)));

    /// <summary>
    /// Stops the running fade, still firing its completion, then clears both groups instantly with
    /// no fade events.
    /// </summary>
    public void ForceReset()
    {
        StopCurrent(true);
        SetAlpha(0f);
    }

    #region Coroutine Logic

    /// <summary>
    /// StopCurrent(true) lets an interrupted fade fire OnCurrentFadeCompleted before the new
    /// routine starts, but that fade's own complete events never fire. StartCoroutine runs the new
    /// routine up to its first yield, so its start events fire inside this call.
    /// </summary>
    private void ExecuteRoutine(IEnumerator routine)
    {
        StopCurrent(true);
        _activeRoutine = StartCoroutine(routine);
    }

    private void StopCurrent(bool forceComplete)
    {
        if (_activeRoutine != null)
        {
            StopCoroutine(_activeRoutine);
            _activeRoutine = null;
            // forceComplete matters only while _isFading is true; a routine that already reached
            // FireCompletionEvents is stopped silently.
            if (forceComplete && _isFading)
            {
                FireCompletionEvents();
            }
        }
    }

    /// <summary>
    /// Nested iterators run to completion before the next step. With a null preset, or with
    /// autoProceedToClear off, only the fade to black runs. OnCurrentFadeCompleted fires when black
    /// is reached, not at the end of the sequence.
    /// </summary>
    private IEnumerator ProcessSequence(FadeEventPreset preset)
    {
        yield return ProcessToBlack(preset);

        if (preset != null && preset.autoProceedToClear)
        {
            yield return _cachedWaitInterval;
            yield return ProcessToClear(preset);
        }
    }

    private IEnumerator ProcessToBlack(FadeEventPreset preset)
    {
        _isFading = true;
        onAnyFadeToBlackStart?.Invoke();
        preset?.onFadeToBlackStart?.Invoke();

        // FadeLerp snaps alpha to 0 first, so calling this while already black flashes clear and
        // then darkens again.
        yield return FadeLerp(0f, 1f, _toBlackDuration);

        onAnyFadeToBlackComplete?.Invoke();
        preset?.onFadeToBlackComplete?.Invoke();
        FireCompletionEvents();
    }

    private IEnumerator ProcessToClear(FadeEventPreset preset)
    {
        _isFading = true;
        onAnyFadeToClearStart?.Invoke();
        preset?.onFadeToClearStart?.Invoke();

        yield return FadeLerp(1f, 0f, _toClearDuration);

        onAnyFadeToClearComplete?.Invoke();
        preset?.onFadeToClearComplete?.Invoke();
        FireCompletionEvents();
    }

    /// <summary>
    /// Fires only the global clear events, never preset ones. Awake does not start it; a caller
    /// must use StartInitialFadeIn.
    /// </summary>
    private IEnumerator InitialFadeInRoutine()
    {
        _isFading = true;

        // A zero delay skips the wait entirely instead of yielding a zero-length wait.
        if (_initialDelay > 0) yield return _cachedInitialDelay;

        onAnyFadeToClearStart?.Invoke();
        yield return FadeLerp(1f, 0f, _initialFadeInDuration);

        onAnyFadeToClearComplete?.Invoke();
        FireCompletionEvents();
    }

    /// <summary>
    /// Uses scaled time, so with Time.timeScale at 0 elapsed never grows and the fade does not
    /// advance. Example with duration 1 and frames of 0.4 s: alpha goes 0.4, 0.8, then 1
    /// (Mathf.Lerp clamps t from 1.2), the loop exits, and alpha is set exactly to the target.
    /// </summary>
    private IEnumerator FadeLerp(float from, float to, float duration)
    {
        SetAlpha(from);
        // A zero or negative duration jumps straight to the target in the same frame and avoids
        // dividing by zero.
        if (duration <= 0)
        {
            SetAlpha(to);
            yield break;
        }

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            SetAlpha(Mathf.Lerp(from, to, elapsed / duration));
            yield return null;
        }
        SetAlpha(to);
    }

    private void FireCompletionEvents()
    {
        // Cleared before invoking, so a handler that checks IsFading sees false. Because the event
        // is set to null after the invoke, a handler that subscribes during the invoke is dropped.
        _isFading = false;
        if (OnCurrentFadeCompleted != null)
        {
            OnCurrentFadeCompleted.Invoke();
            OnCurrentFadeCompleted = null;
        }
    }

    private void SetAlpha(float alpha)
    {
        // Without the main group nothing is written, not even to the overlay.
        if (_fadeCanvasGroup == null) return;
        _fadeCanvasGroup.alpha = alpha;
        // Above 0.01 the group blocks raycasts, so input stays blocked until the screen is nearly
        // clear.
        _fadeCanvasGroup.blocksRaycasts = alpha > 0.01f;

        // PCフォールバックCanvasが存在する場合はそちらのalphaも同期する
        if (_pcFadeCanvasGroup != null)
        {
            _pcFadeCanvasGroup.alpha = alpha;
            _pcFadeCanvasGroup.blocksRaycasts = alpha > 0.01f;
        }
    }

    /// <summary>
    /// The 0.99 threshold counts a nearly finished fade to black as black.
    /// </summary>
    public bool IsBlack => _fadeCanvasGroup != null && _fadeCanvasGroup.alpha >= 0.99f;
    public bool IsFading => _isFading;

    #endregion

    #region Helpers
    /// <summary>
    /// Returns the first entry whose name matches exactly; an unknown name returns null, and the
    /// fade then runs with only the global events.
    /// </summary>
    private FadeEventPreset FindPreset(string presetName)
    {
        if (_presetCache == null) return null;
        foreach (var p in _presetCache)
        {
            if (p.presetName == presetName) return p;
        }
        return null;
    }

    private FadeEventPreset GetPreset(int index)
    {
        // An out-of-range index returns null, with the same fallback as an unknown name.
        if (_presetCache == null || index < 0 || index >= _presetCache.Length) return null;
        return _presetCache[index];
    }
    #endregion
}

/// <summary>
/// Per-preset events fired after the global ones. autoProceedToClear is read only by
/// ProcessSequence.
/// </summary>
[System.Serializable]
public class FadeEventPreset
{
    public string presetName = "New Preset";
    public bool autoProceedToClear = true;

    [Header("Individual Events")]
    public UnityEvent onFadeToBlackStart;
    public UnityEvent onFadeToBlackComplete;
    public UnityEvent onFadeToClearStart;
    public UnityEvent onFadeToClearComplete;
}
