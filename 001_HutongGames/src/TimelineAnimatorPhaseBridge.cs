/*
 * PlayPhaseMatched starts one coroutine that reads the Animator's current loop phase and maps it
 * to a start time inside a window of the timeline. It then caches the Animator's speed and root
 * motion, optionally eases the Animator to a stop, and seeks and plays the director. After the
 * director finishes or times out, it eases the Animator back, restores the cached values and can
 * cross-fade to a post state. _routine tracks the running coroutine so a restart or StopAndRestore
 * can cut it off. Bake turns the state-name fields into hashes, where 0 means none.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;

/// <summary>
/// Animator の「今の位相（正規化時間）」と同期するように Timeline の開始時刻をオフセットしてから再生するブリッジ。
/// 使い方：Animator と PlayableDirector を同一シーンに用意し、本コンポーネントをどちらかに付与して設定する。
/// </summary>
[DisallowMultipleComponent]
public class TimelineAnimatorPhaseBridge : MonoBehaviour
{
    [Header("References (必須)")]
    [Tooltip("対象の Animator（同一キャラクターのAnimator）")]
    [SerializeField] private Animator animator;

    [Tooltip("再生する Timeline（PlayableDirector）")]
    [SerializeField] private PlayableDirector director;

    [Header("Phase Mapping（位相合わせ）")]
    [Tooltip("位相を取得する Animator の Layer Index（通常 0）")]
    [SerializeField] private int sourceLayerIndex = 0;

    [Tooltip("位相対応に使う参照 AnimationClip（優先）。未設定なら cycleSeconds を使用")]
    [SerializeField] private AnimationClip referenceLoopClip;

    [Tooltip("参照アニメ長(秒)。referenceLoopClip 未設定時のみ使用")]
    [Min(0)]
    [SerializeField] private float cycleSeconds = 0f;

    [Tooltip("Timeline 内で“似ている区間”の開始秒（デフォルト 0 = Timeline冒頭）")]
    [Min(0)]
    [SerializeField] private double timelineWindowStart = 0.0;

    [Tooltip("Timeline 内の“似ている区間”の長さ(秒)。0以下で『Timeline全体』を窓として使用")]
    [Min(0)]
    [SerializeField] private double timelineWindowLength = 0.0;

    [Tooltip("位相のオフセット（正なら先行, 負なら遅延）。秒指定")]
    [SerializeField] private float phaseSecondsOffset = 0f;

    [Tooltip("Timeline再生中は RootMotion を無効化（終了後に復帰）")]
    [SerializeField] private bool disableRootMotionDuringTimeline = false;

    [Tooltip("最大待機秒（0以下で無期限）。ループや想定外停止対策の保険")]
    [Min(0)]
    [SerializeField] private float maxWaitSeconds = 0f;

    [Tooltip("位相取得時に想定しているステート名（空なら現在のステートをそのまま使用）")]
    [SerializeField] private string expectedLoopStateName = "";

    [Header("Post Transition (After Timeline)")]
    [Tooltip("CrossFade の Layer Index（通常 0）")]
    [SerializeField] private int postLayerIndex = 0;

    [Tooltip("Timeline終了後に遷移する Animator ステート名（空なら遷移しない）")]
    [SerializeField] private string postAnimatorState = "";

    [Tooltip("CrossFade の遷移時間（秒）")]
    [Min(0)]
    [SerializeField] private float postCrossFadeDuration = 0.25f;

    [Tooltip("CrossFade の開始位置（正規化） -1で無視")]
    [SerializeField] private float postStartNormalizedTime = -1f;

    [Header("Play Options")]
    [Tooltip("再生前に time を合わせて Evaluate() し、初期ポーズに寄せてから Play")]
    [SerializeField] private bool evaluateBeforePlay = true;

    [Tooltip("Timeline再生中は Animator を停止（speed=0）して二重再生を防ぐ")]
    [SerializeField] private bool pauseAnimatorDuringTimeline = true;

    [Tooltip("Animator.speed をこの秒数で 1→0 にフェード（0で即時）")]
    [Min(0)]
    [SerializeField] private float fadeOutSpeedSeconds = 0.06f;

    [Tooltip("Timeline終了後、Animator.speed をこの秒数で 0→1 にフェード（0で即時）")]
    [Min(0)]
    [SerializeField] private float fadeInSpeedSeconds = 0.06f;

    [Header("Wait/Timeout")]
    [Tooltip("Timeline終了まで待機（ループTimelineは maxWaitSeconds で保険）")]
    [SerializeField] private bool waitTimelineFinish = true;

    [Header("Events")]
    public UnityEvent onTimelineStarted;
    public UnityEvent onTimelineFinished;

    [Header("Debug")]
    [SerializeField] private bool enableDebugLog = false;

    private int _expectedStateHash;
    private int _postHash;
    private bool _cachedRootMotion;
    private float _cachedSpeed = 1f;
    private Coroutine _routine;
    private WaitForEndOfFrame _waitEOF;

    private void Awake()
    {
        if (animator == null)
            Debug.LogError("TimelineAnimatorPhaseBridge: Animator が未設定です。", this);

        if (director == null)
            Debug.LogError("TimelineAnimatorPhaseBridge: PlayableDirector が未設定です。", this);

        Bake();
        // Created once and reused for every end-of-frame yield in the two speed fades.
        _waitEOF = new WaitForEndOfFrame();
    }

    private void OnValidate()
    {
        // Baking again on Inspector edits keeps the hashes in step with the string fields.
        Bake();
    }

    private void Bake()
    {
        _expectedStateHash = string.IsNullOrEmpty(expectedLoopStateName)
            ? 0 : Animator.StringToHash(expectedLoopStateName);

        _postHash = string.IsNullOrEmpty(postAnimatorState)
            ? 0 : Animator.StringToHash(postAnimatorState);
    }

    /// <summary>
    /// 現在の位相と合わせて Timeline を再生
    /// </summary>
    public void PlayPhaseMatched()
    {
        // A restart stops the old run and restores the Animator first, so the new run caches the
        // Animator's speed and root motion from before the old run.
        if (_routine != null)
        {
            StopCoroutine(_routine);
            RestoreAnimator();
        }
        _routine = StartCoroutine(CoPlayPhaseMatched());
    }

    /// <summary>
    /// 強制停止 & 元状態に戻す
    /// </summary>
    public void StopAndRestore()
    {
        if (_routine != null)
        {
            StopCoroutine(_routine);
            _routine = null;
        }

        if (director != null && director.state == PlayState.Playing)
            director.Stop();

        // Writes back whatever the last run cached; before any run, that is speed 1 and
        // applyRootMotion false from the field defaults. Neither onTimelineFinished nor the post
        // cross-fade happens on this path.
        RestoreAnimator();

        if (enableDebugLog)
            Debug.Log("TimelineAnimatorPhaseBridge: StopAndRestore.", this);
    }

    /// <summary>
    /// Timeline終了後に遷移する Animator ステートを動的指定
    /// </summary>
    public void SetPostAnimatorState(string stateName)
    {
        postAnimatorState = stateName;
        // Keeps the hash in step with the name, so the next run's cross-fade uses the new state;
        // an empty name turns the cross-fade off.
        _postHash = string.IsNullOrEmpty(stateName) ? 0 : Animator.StringToHash(stateName);
    }

    private IEnumerator CoPlayPhaseMatched()
    {
        if (animator == null || director == null) yield break;

        // --- 現在の位相(0..1) ---
        float phase01 = GetCurrentNormalizedPhase();

        // --- 参照アニメの長さ ---
        float refLen = (referenceLoopClip != null)
            ? referenceLoopClip.length
            : Mathf.Max(0f, cycleSeconds);

        // --- Timeline 内の窓 ---
        double tlDuration = (director.playableAsset != null) ? director.duration : 0.0;
        double winStart = Mathf.Max(0f, (float)timelineWindowStart);
        // With no window length set, the window runs from winStart to the end of the timeline.
        // With no playable asset, tlDuration is 0, the window is empty, and the later clamp seeks
        // to 0.
        double winLen = (timelineWindowLength > 0.0) ? timelineWindowLength : Mathf.Max(0f, (float)tlDuration - (float)winStart);

        // 窓の長さが 0 なら窓の開始位置から再生
        double startTime = winStart;
        if (winLen > 0.0)
        {
            double secondsByPhase;
            // A reference length maps phase to seconds of that loop plus the offset; without one,
            // the phase is spread over the window. E.g. phase 0.25, clip 2 s, window 1 to 5 s
            // gives 0.5 s in, so startTime is 1.5; with no clip, 0.25 × 4 = 1.0, so startTime is
            // 2.0.
            if (refLen > 0f)
                secondsByPhase = (phase01 * refLen) + phaseSecondsOffset;
            else
                secondsByPhase = phase01 * winLen;

            // 窓内0..winLen に収める
            double wrapped = (winLen > 0.0) ? ((secondsByPhase % winLen) + winLen) % winLen : 0.0;
            // The double modulo keeps negative results inside the window, because C# % keeps the
            // dividend's sign: phase 0.1, clip 2 s and offset -0.5 give -0.3, which wraps to 3.7
            // in a 4 s window, and values past the window end wrap around too.
            startTime = winStart + wrapped;
        }

        if (enableDebugLog)
            Debug.Log($"{nameof(TimelineAnimatorPhaseBridge)}: phase={phase01:0.000} refLen={refLen:0.###}s -> startTime={startTime:0.###}s (window {winStart:0.###}-{(winStart + winLen):0.###})", this);

        // --- Animatorの事前状態を保存 ---
        CacheAnimator();

        // --- 再生準備 ---
        if (pauseAnimatorDuringTimeline)
        {
            // Eases speed linearly from its current value to 0 over fadeOutSpeedSeconds of
            // unscaled time, so it still runs at time scale 0. The assignment after the loop makes
            // the final speed exactly 0, and also covers a zero fade time or an already-stopped
            // Animator.
            if (fadeOutSpeedSeconds > 0f && animator.speed > 0f)
            {
                float t = 0f;
                float start = animator.speed;
                while (t < fadeOutSpeedSeconds)
                {
                    t += Time.unscaledDeltaTime;
                    float k = 1f - Mathf.Clamp01(t / fadeOutSpeedSeconds);
                    animator.speed = start * k;
                    yield return _waitEOF;
                }
            }
            animator.speed = 0f;
        }
        if (disableRootMotionDuringTimeline) animator.applyRootMotion = false;

        // 位相開始位置に Timeline を移動
        director.time = Mathf.Clamp((float)startTime, 0f, (float)tlDuration);

        // 初期ポーズを合わせたい場合（推奨ON）
        if (evaluateBeforePlay)
            director.Evaluate();

        // By the time onTimelineStarted fires, director.time already holds the phase-matched
        // start, clamped between 0 and the timeline duration.
        onTimelineStarted?.Invoke();
        director.Play();

        // --- Timeline終了待ち ---
        if (waitTimelineFinish)
        {
            float waited = 0f;
            // Polls once per frame while the director reports Playing; a maxWaitSeconds above 0
            // caps the wait in unscaled seconds, and the break leaves the timeline running for the
            // Stop below. With waitTimelineFinish off there is no wait: the finished event, the
            // Animator fade-in and the restore follow Play at once while the timeline keeps
            // playing.
            while (director.state == PlayState.Playing)
            {
                if (maxWaitSeconds > 0f)
                {
                    waited += Time.unscaledDeltaTime;
                    if (waited >= maxWaitSeconds) break;
                }
                yield return null;
            }
        }

        // （安全対策）念のため明示的に止める
        if (waitTimelineFinish && director.state == PlayState.Playing)
            director.Stop();

        // This fires after a timeout break too, once the timeline has been stopped.
        onTimelineFinished?.Invoke();

        // --- Timeline終了後の滑らかな復帰（AnimatorスピードをEaseInで戻す）---
        if (pauseAnimatorDuringTimeline && fadeInSpeedSeconds > 0f)
        {
            float t = 0f;
            // The ease-in starts from the current speed, normally 0 after the pause, and lerps
            // toward the speed cached before the run.
            float start = animator.speed;
            while (t < fadeInSpeedSeconds)
            {
                t += Time.unscaledDeltaTime;
                float k = Mathf.Clamp01(t / fadeInSpeedSeconds);
                animator.speed = Mathf.Lerp(start, _cachedSpeed, k);
                yield return _waitEOF;
            }
        }
        // Restoring happens before the cross-fade, so the post transition plays at the cached
        // speed.
        RestoreAnimator();

        // --- 任意: Timeline終了後に Animator を指定ステートへ遷移したい場合 ---
        if (_postHash != 0)
        {
            if (postStartNormalizedTime >= 0f)
                animator.CrossFade(_postHash, postCrossFadeDuration, postLayerIndex, postStartNormalizedTime);
            else
                animator.CrossFade(_postHash, postCrossFadeDuration, postLayerIndex);
        }

        _routine = null;
    }

    private float GetCurrentNormalizedPhase()
    {
        // 返り値は 0..1
        if (animator == null) return 0f;

        var state = animator.GetCurrentAnimatorStateInfo(sourceLayerIndex);

        // normalizedTime counts completed loops in its integer part, so 2.3 becomes 0.3.
        float n = state.normalizedTime;
        // 0..1に折り返す（ループ中はそのまま0..1で回ることが多いが、安全のため）
        n -= Mathf.Floor(n);
        if (n < 0f) n += 1f;
        return n;
    }

    private void CacheAnimator()
    {
        if (animator == null) return;
        _cachedSpeed = animator.speed;
        _cachedRootMotion = animator.applyRootMotion;
    }

    private void RestoreAnimator()
    {
        if (animator == null) return;
        animator.speed = _cachedSpeed;
        animator.applyRootMotion = _cachedRootMotion;
    }
}
