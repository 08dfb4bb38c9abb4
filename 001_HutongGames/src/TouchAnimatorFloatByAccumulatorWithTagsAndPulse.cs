/*
 * Drives one Animator float through a touch-triggered pulse: wait out the activation delay, rise
 * to targetValue, hold there, fall back to 0, then optionally wait before the next rise. Each
 * frame, Update refreshes the cached touch flag from the accumulator's tag configs (at most once
 * per evaluateInterval) and runs exactly one phase branch. Losing touch at any point cancels the
 * pulse and eases the value back to 0. The boolean phase flags and their timers are shared by
 * Update, OnDisable and the public setters. Every write to the Animator goes through
 * ApplyAnimatorFloat, which also raises onAnimatorFloatApplied.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// タグ付き Accumulator（MultiTagOverlapPointAccumulatorSimple）を参照し、
/// 「接触開始→Animatorのfloatを上昇→targetValue到達で保持→目標値で“post hold delay”だけ停止→
/// 下降して0→（任意で）ディレイ後に再発生」のパルスを行うステートマシン。
/// ※スクリプトの同一フレーム実行順をExecution Orderで45に設定予定
/// </summary>
[DefaultExecutionOrder(45)]
public class TouchAnimatorFloatByAccumulatorWithTagsAndPulse : MonoBehaviour
{
    [Header("操作するAnimatorフロート名（必須）")]
    [SerializeField] private string floatParameterName = "TouchValue";

    [Header("接触判定の参照元（必須）")]
    [SerializeField] private MultiTagOverlapPointAccumulatorSimple accumulator;

    [Header("出力先 Animator（必須）")]
    [SerializeField] private Animator targetAnimator;

    /// <summary>
    /// The filter applies only when this is true and watchedTags has at least one entry; with an
    /// empty array every touching tag counts even if this is on.
    /// </summary>
    [Header("タグフィルタ（空なら全タグが対象）")]
    [SerializeField, Tooltip("true: watchedTags のみ対象 / false: 全タグ対象")]
    private bool useWatchedTags = false;
    [SerializeField, Tooltip("この配列に含まれる targetTag のみ対象（完全一致）")]
    private string[] watchedTags = new string[0];

    [Header("接触・ロック・評価間隔")]
    [SerializeField, Tooltip("ロックされているタグ（isLocked）は接触扱いにしない")]
    private bool ignoreLockedTags = true;
    /// <summary>
    /// Values of 0 or below make Update evaluate touch every frame; larger values reuse the cached
    /// _anyTouch between evaluations.
    /// </summary>
    [SerializeField, Tooltip("接触の有無を評価する間隔（秒）。0で毎フレーム")]
    private float evaluateInterval = 0.02f;
    [SerializeField, Tooltip("Time.deltaTime ではなく unscaledTime を使用する")]
    private bool useUnscaledTime = false;

    [Header("値の上昇/下降とディレイ")]
    [SerializeField, Tooltip("接触が成立してから上昇を開始するまでの遅延（秒）")]
    private float activationDelay = 0.20f;
    [SerializeField, Tooltip("targetValue 到達後の“保持ディレイ”（秒）")]
    private float postReachHoldDelay = 0.30f;
    [SerializeField, Tooltip("0へ戻った後、次の上昇を許可するまでの遅延（秒）")]
    private float retriggerDelay = 0.30f;
    [SerializeField, Tooltip("上昇速度（1秒あたりの増分）")]
    private float riseSpeedPerSec = 2.0f;
    [SerializeField, Tooltip("下降速度（1秒あたりの減分）※離脱時/保持後/再発生前にも使用")]
    private float fallSpeedPerSec = 3.0f;

    [Header("適用値")]
    [SerializeField, Tooltip("到達したい最終値（通常 0..1）")]
    private float targetValue = 1.0f;

    [Header("開始/終了時の扱い")]
    [SerializeField, Tooltip("Start 時にパラメーターを 0 に初期化")]
    private bool initializeToZeroOnStart = true;
    [SerializeField, Tooltip("Disable 時にパラメーターを 0 に戻す")]
    private bool resetToZeroOnDisable = true;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    [Header("外部通知（任意）")]
    [SerializeField] private UnityEvent<bool> onTouchAnyActiveChanged; // 接触の有無が変わった時
    [SerializeField] private UnityEvent onRiseStarted;                 // 上昇開始
    [SerializeField] private UnityEvent onTargetReached;              // 目標値到達（保持開始）
    [SerializeField] private UnityEvent onPostReachHoldFinished;       // 保持ディレイ終了（下降開始）
    [SerializeField] private UnityEvent onRetriggerDelayStarted;       // 再発生ディレイ開始
    [SerializeField] private UnityEvent<float> onAnimatorFloatApplied; // 適用した値通知

    // --- 内部状態
    private int _paramHash;
    private bool _paramHashReady;
    private bool _warnedAnimatorOnce;

    /// <summary>
    /// Last value written (or meant to be written) to the Animator; the phase branches step it and
    /// compare it to 0 or targetValue.
    /// </summary>
    private float _currentValue = 0f;
    private bool _anyTouch = false;
    /// <summary>
    /// At most one of _rising, _holdingTop, _descendingAfterHold and _inRetrigger is true; Update
    /// tests them in reverse pulse order and handles only the first that is set.
    /// </summary>
    private bool _rising = false;
    private bool _holdingTop = false;
    private bool _descendingAfterHold = false;
    private bool _inRetrigger = false;

    /// <summary>
    /// Counts up toward activationDelay while touching and idle, and is reset on every phase change
    /// and on touch loss.
    /// </summary>
    private float _touchTimer = 0f;
    private float _holdTimer = 0f;
    private float _retriggerTimer = 0f;

    private bool _lastTouchAny = false;

    private float _nextEvalTime = 0f;
    /// <summary>
    /// False forces an evaluation on the next Update regardless of _nextEvalTime; OnDisable and
    /// some setters clear it for that reason.
    /// </summary>
    private bool _touchCachedOnce = false;

    void Awake()
    {
        // The parameter hash is cached before Start so the first ApplyAnimatorFloat can write by
        // hash.
        CacheParamHash();
    }

    void Start()
    {
        if (initializeToZeroOnStart)
        {
            _currentValue = 0f;
            ApplyAnimatorFloat(_currentValue, true);
        }
        // Sampling touch here and copying it into _lastTouchAny makes the first-flag notify report
        // the initial state once, without a change being needed.
        EvaluateTouch(first: true);
        _lastTouchAny = _anyTouch;
        NotifyTouchChangedIfNeeded(first: true);
    }

    void OnDisable()
    {
        if (resetToZeroOnDisable)
        {
            _currentValue = 0f;
            ApplyAnimatorFloat(_currentValue, true);

            // Phase and timers are reset only when resetToZeroOnDisable is set; otherwise a
            // re-enabled component resumes the phase it was in.
            _rising = _holdingTop = _descendingAfterHold = _inRetrigger = false;
            _touchTimer = _holdTimer = _retriggerTimer = 0f;
            _touchCachedOnce = false;
        }
    }

    void Update()
    {
        float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        float now = useUnscaledTime ? Time.unscaledTime : Time.time;

        // 接触評価（間引き）
        if (evaluateInterval <= 0f)
        {
            EvaluateTouch();
        }
        else
        {
            // Example with interval 0.02 at 60 fps (dt about 0.0167): an evaluation at t=1.000
            // sets the next one at 1.020, so the frame at 1.0167 reuses the cache and the frame at
            // 1.033 re-evaluates.
            if (now >= _nextEvalTime || !_touchCachedOnce)
            {
                EvaluateTouch();
                _nextEvalTime = now + evaluateInterval;
                _touchCachedOnce = true;
            }
        }

        // Touch loss overrides every phase: all flags clear, so a later touch starts again from
        // the activation delay while the value falls at fallSpeedPerSec.
        if (!_anyTouch)
        {
            _rising = _holdingTop = _descendingAfterHold = _inRetrigger = false;
            _touchTimer = _holdTimer = _retriggerTimer = 0f;
            MoveTowardsValue(0f, fallSpeedPerSec, dt);
            NotifyTouchChangedIfNeeded(first: false);
            return;
        }

        // During the retrigger wait the value is pinned at 0; once the timer runs out the phase
        // ends and the next frame starts counting activationDelay again.
        if (_inRetrigger)
        {
            if (_retriggerTimer > 0f) _retriggerTimer -= dt;
            if (_retriggerTimer <= 0f)
            {
                _inRetrigger = false;
                _touchTimer = 0f;
            }
            if (_currentValue != 0f)
            {
                _currentValue = 0f;
                ApplyAnimatorFloat(_currentValue);
            }
            NotifyTouchChangedIfNeeded(first: false);
            return;
        }

        if (_descendingAfterHold)
        {
            bool reached0 = MoveTowardsValue(0f, fallSpeedPerSec, dt);
            if (reached0)
            {
                _descendingAfterHold = false;
                // With retriggerDelay 0 or below no wait is entered, so the next frame goes
                // straight to activation timing.
                _inRetrigger = (retriggerDelay > 0f);
                _retriggerTimer = _inRetrigger ? retriggerDelay : 0f;

                if (_inRetrigger) onRetriggerDelayStarted?.Invoke();
                if (enableDebugLog)
                    Debug.Log($"[TouchAnimPulse] Reached 0 after descent. RetriggerDelay={( _inRetrigger ? _retriggerTimer.ToString("0.###")+"s" : "OFF")}", this);
            }
            NotifyTouchChangedIfNeeded(first: false);
            return;
        }

        if (_holdingTop)
        {
            _holdTimer += dt;
            // A negative hold delay counts as 0, so the hold ends on the first hold frame.
            if (_holdTimer >= ((postReachHoldDelay < 0f) ? 0f : postReachHoldDelay))
            {
                _holdingTop = false;
                _holdTimer = 0f;
                _descendingAfterHold = true;

                onPostReachHoldFinished?.Invoke();
                if (enableDebugLog) Debug.Log("[TouchAnimPulse] Hold finished. Begin descending.", this);
            }

            // 念のためターゲット直接適用
            if (!Mathf.Approximately(_currentValue, targetValue))
            {
                // Pins the value at targetValue each hold frame in case something else moved it,
                // such as ForceApplyNow.
                _currentValue = targetValue;
                ApplyAnimatorFloat(_currentValue);
            }
            NotifyTouchChangedIfNeeded(first: false);
            return;
        }

        if (_rising)
        {
            // Example: target 1 and rise speed 2 give a step of about 0.033 per frame at 60 fps,
            // so the rise takes about 0.5 s, or about 30 frames.
            bool reached = MoveTowardsValue(targetValue, riseSpeedPerSec, dt);
            if (reached)
            {
                _rising = false;
                _holdingTop = true;
                _holdTimer = 0f;

                onTargetReached?.Invoke();
                if (enableDebugLog) Debug.Log("[TouchAnimPulse] Target reached. Start hold.", this);
            }
            NotifyTouchChangedIfNeeded(first: false);
            return;
        }

        // 上昇イニシエーション
        _touchTimer += dt;
        // Example: with activationDelay 0.2 at 60 fps the rise begins after about 12 touching
        // frames; a negative delay starts it on the first one.
        if (_touchTimer >= ((activationDelay < 0f) ? 0f : activationDelay))
        {
            _rising = true;
            _touchTimer = 0f;
            onRiseStarted?.Invoke();
            if (enableDebugLog) Debug.Log("[TouchAnimPulse] Rise started.", this);
        }
        else
        {
            // 活性化前。値が残っていたら徐々に戻す
            if (_currentValue > 0f) MoveTowardsValue(0f, fallSpeedPerSec, dt);
        }
        NotifyTouchChangedIfNeeded(first: false);
    }

    /// <summary>
    /// Sets _anyTouch to true if at least one config is non-null, touching, not skipped for being
    /// locked, and passes the optional tag filter; the loop stops at the first such config.
    /// </summary>
    private void EvaluateTouch(bool first = false)
    {
        bool anyTouch = false;

        // A missing accumulator or a null tagConfigs array leaves anyTouch false.
        var cfgs = (accumulator != null) ? accumulator.tagConfigs : null;
        if (cfgs != null)
        {
            for (int i = 0; i < cfgs.Length; i++)
            {
                var cfg = cfgs[i];
                if (cfg == null) continue;
                if (ignoreLockedTags && cfg.isLocked) continue;
                if (!cfg.isTouching) continue;

                // タグフィルタ
                if (useWatchedTags && watchedTags != null && watchedTags.Length > 0)
                {
                    // Tags are compared with exact, case-sensitive string equality; empty or null
                    // entries never match, so a filter holding only empty entries rejects every
                    // tag.
                    bool tagMatched = false;
                    string cfgTag = cfg.targetTag;
                    for (int w = 0; w < watchedTags.Length; w++)
                    {
                        var t = watchedTags[w];
                        if (string.IsNullOrEmpty(t)) continue;
                        if (cfgTag == t) { tagMatched = true; break; }
                    }
                    if (!tagMatched) continue;
                }

                anyTouch = true;
                break;
            }
        }

        _anyTouch = anyTouch;

        if (enableDebugLog && first)
        {
            Debug.Log($"[TouchAnimPulse] First Evaluate: anyTouch={(_anyTouch ? "T" : "F")}", this);
        }
    }

    /// <summary>
    /// Moves _currentValue by at most speedPerSec times dt toward target and returns true once it
    /// is approximately there; with speed 0 it never arrives unless it is already at target.
    /// </summary>
    private bool MoveTowardsValue(float target, float speedPerSec, float dt)
    {
        if (speedPerSec < 0f) speedPerSec = 0f;
        float step = speedPerSec * dt;

        float next = Mathf.MoveTowards(_currentValue, target, step);
        bool reached = Mathf.Approximately(next, target);

        // The Animator and onAnimatorFloatApplied are touched only when the value actually
        // changed, so a value resting at 0 or at the target writes nothing.
        if (!Mathf.Approximately(next, _currentValue))
        {
            _currentValue = next;
            ApplyAnimatorFloat(_currentValue);
        }
        return reached;
    }

    /// <summary>
    /// Without an Animator nothing is written and onAnimatorFloatApplied does not fire; the warning
    /// appears once per CacheParamHash call and only with debug logging on.
    /// </summary>
    private void ApplyAnimatorFloat(float value, bool forceLog = false)
    {
        if (targetAnimator == null)
        {
            if (!_warnedAnimatorOnce && enableDebugLog)
            {
                Debug.LogWarning("[TouchAnimPulse] Animator 未割り当てです。", this);
                _warnedAnimatorOnce = true;
            }
            return;
        }
        // An empty parameter name leaves the hash not ready, so this retries on each call and
        // writes nothing until a name is set.
        if (!_paramHashReady) CacheParamHash();

        if (_paramHashReady)
        {
            targetAnimator.SetFloat(_paramHash, value);
            onAnimatorFloatApplied?.Invoke(value);

            // Zero values are logged only when forced, which keeps the resting state from filling
            // the log.
            if (enableDebugLog && (forceLog || !Mathf.Approximately(value, 0f)))
            {
                Debug.Log($"[TouchAnimPulse] SetFloat('{floatParameterName}'#{_paramHash})={value:0.###}", this);
            }
        }
    }

    private void CacheParamHash()
    {
        _paramHashReady = false;
        // Clearing this lets the missing-Animator warning appear again after the parameter name
        // changes.
        _warnedAnimatorOnce = false;
        _paramHash = 0;
        if (string.IsNullOrEmpty(floatParameterName)) return;

        _paramHash = Animator.StringToHash(floatParameterName);
        _paramHashReady = true;
    }

    private void NotifyTouchChangedIfNeeded(bool first)
    {
        // With no event assigned, _lastTouchAny is not updated either.
        if (onTouchAnyActiveChanged == null) return;
        if (first || _lastTouchAny != _anyTouch)
        {
            _lastTouchAny = _anyTouch;
            onTouchAnyActiveChanged.Invoke(_anyTouch);
        }
    }

    // === 公開API（外部からの調整や再評価に使用）===
    public void SetAnimator(Animator anim, bool evaluateNow = true)
    {
        targetAnimator = anim;
        // Pushes the current value into the new Animator right away instead of waiting for the
        // next change.
        if (evaluateNow) ApplyAnimatorFloat(_currentValue, forceLog: true);
    }

    public void SetFloatParameterName(string name, bool evaluateNow = true)
    {
        // An empty name is ignored, keeping the previous parameter.
        if (string.IsNullOrEmpty(name)) return;
        floatParameterName = name;
        CacheParamHash();
        if (evaluateNow) ApplyAnimatorFloat(_currentValue, forceLog: true);
    }

    /// <summary>
    /// Takes effect on the next rise or hold frame; a hold in progress snaps to the new value.
    /// </summary>
    public void SetTargetValue(float v) { targetValue = v; }
    public void SetRiseSpeed(float v) { riseSpeedPerSec = (v < 0f) ? 0f : v; }
    public void SetFallSpeed(float v) { fallSpeedPerSec = (v < 0f) ? 0f : v; }
    public void SetActivationDelay(float sec) { activationDelay = (sec < 0f) ? 0f : sec; }
    public void SetPostReachHoldDelay(float sec) { postReachHoldDelay = (sec < 0f) ? 0f : sec; }
    public void SetRetriggerDelay(float sec) { retriggerDelay = (sec < 0f) ? 0f : sec; }
    /// <summary>
    /// Resetting the cache and deadline makes the next Update evaluate at once under the new
    /// interval.
    /// </summary>
    public void SetEvaluateInterval(float sec) { evaluateInterval = (sec < 0f) ? 0f : sec; _touchCachedOnce = false; _nextEvalTime = 0f; }
    public void SetIgnoreLockedTags(bool ignore) { ignoreLockedTags = ignore; _touchCachedOnce = false; }

    public void SetUseWatchedTags(bool use) { useWatchedTags = use; }
    public void ClearWatchedTags() { watchedTags = new string[0]; }
    /// <summary>
    /// Splits on commas, trims each part and drops empty ones; for example "A, ,B " becomes
    /// ["A","B"], and a string of only commas or spaces clears the filter.
    /// </summary>
    public void SetWatchedTagsCSV(string csv)
    {
        if (string.IsNullOrEmpty(csv)) { watchedTags = new string[0]; return; }
        var parts = csv.Split(',');
        int cnt = 0;
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i] == null) continue;
            string t = parts[i].Trim();
            if (t.Length == 0) continue;
            // Kept parts are packed into the front of the split array and then copied into a
            // right-sized array.
            parts[cnt++] = t;
        }
        if (cnt == 0) { watchedTags = new string[0]; return; }
        var arr = new string[cnt];
        for (int i = 0; i < cnt; i++) arr[i] = parts[i];
        watchedTags = arr;
    }

    /// <summary>
    /// The next Update keeps driving _currentValue from here according to the current phase, so
    /// outside a hold or retrigger wait the value moves on from this point.
    /// </summary>
    public void ForceApplyNow(float value)
    {
        _currentValue = value;
        ApplyAnimatorFloat(_currentValue, forceLog: true);
    }

    /// <summary>
    /// Refreshes _anyTouch immediately but leaves _nextEvalTime alone, and logs as a first
    /// evaluation when debug logging is on.
    /// </summary>
    public void EvaluateNow()
    {
        EvaluateTouch(first: true);
    }
}
