/*
 * Drives one blend shape weight of a SkinnedMeshRenderer from a start value to an end value over a
 * number of seconds in a coroutine, shaping progress with an AnimationCurve. It fires UnityEvent
 * arrays when a tween starts, completes, or is stopped or interrupted. The shape index is resolved
 * from a name or an index on first use and cached in _resolvedIndex, and the Configure methods
 * clear that cache. _running holds the coroutine handle and is the only record of a playing tween;
 * StartTween either stops it, firing the stopped events, or skips the new request, as
 * interruptIfPlaying selects.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
[AddComponentMenu("VR Helpers/Blendshape Tween UnityEvent")]
public sealed class BlendshapeTweenUnityEvent : MonoBehaviour
{
    #region Inspector

    [Header("▼ 対象")]
    [SerializeField]
    [Tooltip("ブレンドシェイプを持つ SkinnedMeshRenderer")]
    private SkinnedMeshRenderer targetRenderer;

    [SerializeField]
    [Tooltip("名前でブレンドシェイプを指定する場合はON")]
    private bool useBlendShapeName = false;

    [SerializeField]
    [Tooltip("useBlendShapeName が OFF の場合のみ使用")]
    private int blendShapeIndex = 0;

    [SerializeField]
    [Tooltip("useBlendShapeName が ON の場合のみ使用")]
    private string blendShapeName = string.Empty;

    /// <summary>
    /// No clamping is applied, and a curve that overshoots 0 to 1 carries through, since
    /// LerpUnclamped passes eased values straight on.
    /// </summary>
    [Header("▼ 補間設定（weight値の範囲制限なし）")]
    [SerializeField]
    [Tooltip("開始ウェイト値")]
    private float fromWeight = 0f;

    [SerializeField]
    [Tooltip("終了ウェイト値")]
    private float toWeight = 100f;

    /// <summary>
    /// Min only limits the Inspector; PlayFromTo can pass zero or a negative time, which StartTween
    /// treats as instant.
    /// </summary>
    [SerializeField, Min(0f)]
    [Tooltip("変化にかける時間(秒)。0なら即時適用")]
    private float duration = 0.25f;

    [SerializeField]
    [Tooltip("補間カーブ。横軸:0〜1の時間、縦軸:0〜1の進捗")]
    private AnimationCurve ease = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    [SerializeField]
    [Tooltip("時間進行に unscaledDeltaTime を使用する場合はON(ポーズ中も進む)")]
    private bool useUnscaledTime = false;

    [SerializeField]
    [Tooltip("再生時に既存のTweenを中断して上書きする")]
    private bool interruptIfPlaying = true;

    [Header("▼ 自動再生")]
    [SerializeField]
    [Tooltip("Awakeで自動実行(開始→終了へ)。")]
    private bool playOnAwake = false;

    [Header("▼ イベント（任意数OK）")]
    [SerializeField]
    [Tooltip("Tween開始時に同時発火(同フレーム)")]
    private UnityEvent[] onStartEvents;

    [SerializeField]
    [Tooltip("Tween完了時に同時発火")]
    private UnityEvent[] onCompleteEvents;

    [SerializeField]
    [Tooltip("Tweenを停止/中断した時に発火")]
    private UnityEvent[] onStoppedEvents;

    [Header("▼ デバッグ")]
    [SerializeField]
    [Tooltip("ONで簡易ログ出力（初期OFF）")]
    private bool enableDebugLog = false;

    #endregion

    #region Runtime Fields

    /// <summary>
    /// -1 means unresolved; EnsureTargetAndIndex fills it and the Configure methods reset it.
    /// </summary>
    private int _resolvedIndex = -1;
    private Coroutine _running;

    #endregion

    #region Public API

    public void Play()
    {
        StartTween(fromWeight, toWeight, duration);
    }

    public void PlayFromTo(float startWeight, float endWeight, float seconds)
    {
        StartTween(startWeight, endWeight, seconds);
    }

    public void StopTween()
    {
        // When no tween runs this does nothing and fires no event. An interrupted tween leaves the
        // weight wherever its last frame put it.
        if (_running != null)
        {
            StopCoroutine(_running);
            _running = null;
            if (enableDebugLog) Debug.Log("[BlendshapeTweenUnityEvent] Tween Stopped.", this);
            InvokeEvents(onStoppedEvents);
        }
    }

    public void SetWeightImmediate(float weight)
    {
        if (!EnsureTargetAndIndex()) return;
        targetRenderer.SetBlendShapeWeight(_resolvedIndex, weight);
        if (enableDebugLog) Debug.Log($"[BlendshapeTweenUnityEvent] SetImmediate: {weight}", this);
    }

    public void ConfigureTarget(SkinnedMeshRenderer renderer, int index)
    {
        targetRenderer = renderer;
        useBlendShapeName = false;
        blendShapeIndex = index;
        _resolvedIndex = -1;
    }

    public void ConfigureTargetByName(SkinnedMeshRenderer renderer, string shapeName)
    {
        targetRenderer = renderer;
        useBlendShapeName = true;
        blendShapeName = shapeName;
        _resolvedIndex = -1;
    }

    #endregion
    #region Unity Lifecycle

    private void Awake()
    {
        // Resolves the index up front so later calls reuse the cached value.
        EnsureTargetAndIndex();
        if (playOnAwake) Play();
    }

    private void OnDisable()
    {
        // Unity ends coroutines when the GameObject is deactivated, so the stale handle is cleared.
        if (!gameObject.activeInHierarchy) _running = null;
    }

    #endregion

    #region Core

    private void StartTween(float startWeight, float endWeight, float seconds)
    {
        if (!EnsureTargetAndIndex()) return;

        if (_running != null)
        {
            if (interruptIfPlaying)
            {
                StopCoroutine(_running);
                _running = null;
                if (enableDebugLog) Debug.Log("[BlendshapeTweenUnityEvent] Interrupted previous tween.", this);
                InvokeEvents(onStoppedEvents);
            }
            else
            {
                if (enableDebugLog) Debug.Log("[BlendshapeTweenUnityEvent] Tween already running. Skipped.", this);
                return;
            }
        }

        // The instant path writes only the end weight, skipping startWeight, and fires the start
        // and complete events in the same call.
        if (seconds <= 0f)
        {
            targetRenderer.SetBlendShapeWeight(_resolvedIndex, endWeight);
            if (enableDebugLog) Debug.Log($"[BlendshapeTweenUnityEvent] Instant apply {startWeight}->{endWeight}", this);
            InvokeEvents(onStartEvents);
            InvokeEvents(onCompleteEvents);
            return;
        }

        InvokeEvents(onStartEvents);
        // Start events fire before the coroutine begins. StartCoroutine runs the body up to its
        // first yield at once, so the start weight and one frame of progress are applied before
        // this call returns.
        _running = StartCoroutine(CoTween(startWeight, endWeight, seconds));
    }

    private IEnumerator CoTween(float start, float end, float seconds)
    {
        targetRenderer.SetBlendShapeWeight(_resolvedIndex, start);
        float t = 0f;

        while (t < seconds)
        {
            float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            t += dt;

            // Progress is clamped to 0..1: with seconds 0.5 and t 0.25, progress is 0.5, and the
            // curve maps it to the lerp factor.
            float progress = seconds > 0f ? (t / seconds) : 1f;
            if (progress < 0f) progress = 0f;
            else if (progress > 1f) progress = 1f;

            // A missing curve falls back to linear progress.
            float eased = ease != null ? ease.Evaluate(progress) : progress;
            float value = Mathf.LerpUnclamped(start, end, eased);
            targetRenderer.SetBlendShapeWeight(_resolvedIndex, value);

            yield return null;
        }

        // Writes the exact end value, since the curve at 1 need not return 1.
        targetRenderer.SetBlendShapeWeight(_resolvedIndex, end);
        if (enableDebugLog) Debug.Log("[BlendshapeTweenUnityEvent] Tween Complete.", this);

        // The handle is cleared before the complete events, so a listener that calls Play starts a
        // new tween rather than being treated as already running.
        _running = null;
        InvokeEvents(onCompleteEvents);
    }

    private bool EnsureTargetAndIndex()
    {
        if (targetRenderer == null)
        {
            if (enableDebugLog) Debug.LogWarning("[BlendshapeTweenUnityEvent] targetRenderer が未設定です。", this);
            return false;
        }

        // A cached index is reused without rechecking the mesh.
        if (_resolvedIndex >= 0) return true;

        int resolved = -1;

        if (useBlendShapeName)
        {
            if (string.IsNullOrEmpty(blendShapeName))
            {
                if (enableDebugLog) Debug.LogWarning("[BlendshapeTweenUnityEvent] blendShapeName が未設定です。", this);
                return false;
            }

            // A missing mesh counts as zero shapes, so the name lookup fails and any index is out
            // of range.
            int count = targetRenderer.sharedMesh != null ? targetRenderer.sharedMesh.blendShapeCount : 0;
            for (int i = 0; i < count; i++)
            {
                // The first shape with a matching name is used.
                if (targetRenderer.sharedMesh.GetBlendShapeName(i) == blendShapeName)
                {
                    resolved = i;
                    break;
                }
            }

            if (resolved < 0)
            {
                if (enableDebugLog) Debug.LogWarning($"[BlendshapeTweenUnityEvent] 指定名のBlendShapeが見つかりません: {blendShapeName}", this);
                return false;
            }
        }
        else
        {
            if (blendShapeIndex < 0)
            {
                if (enableDebugLog) Debug.LogWarning("[BlendshapeTweenUnityEvent] blendShapeIndex が 0未満です。", this);
                return false;
            }

            resolved = blendShapeIndex;
            int count = targetRenderer.sharedMesh != null ? targetRenderer.sharedMesh.blendShapeCount : 0;
            if (resolved >= count)
            {
                if (enableDebugLog) Debug.LogWarning($"[BlendshapeTweenUnityEvent] blendShapeIndex({resolved}) が範囲外です。count={count}", this);
                return false;
            }
        }

        _resolvedIndex = resolved;
        if (enableDebugLog) Debug.Log($"[BlendshapeTweenUnityEvent] Resolved Index: {_resolvedIndex}", this);

        return true;
    }

    private static void InvokeEvents(UnityEvent[] events)
    {
        if (events == null) return;
        for (int i = 0; i < events.Length; i++)
        {
            var ev = events[i];
            if (ev != null)
            {
                // An exception from one listener is discarded, so the remaining events in the
                // array still run.
                try { ev.Invoke(); }
                catch (Exception) { /* swallow */ }
            }
        }
    }

    #endregion
}
