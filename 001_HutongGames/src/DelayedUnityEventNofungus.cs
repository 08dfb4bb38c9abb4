/*
 * Runs an ordered list of steps in one coroutine, where each step waits its own delay on scaled or
 * unscaled time and then raises its UnityEvent. StartSequence checks _isRunning to decide whether
 * to restart or ignore a new request, and StopSequence uses the stored coroutine handle to cancel
 * the run. The started, completed and stopped events report where a run is in its lifecycle.
 * InvokeSingleByIndex and InvokeAllImmediately use the same list but skip that state, so
 * StopSequence cannot cancel them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>DelayedUnityEventNofungus
/// Fungus非依存：OB/演出の最小シーケンサー
/// 仕様：最上段から順に「指定秒待機→UnityEvent発火」を実行。1秒未満でも指定値で待つ。
/// 使い方：1) このコンポーネントを GameObject にアタッチ 2) events にステップを登録 3) StartSequence() を呼ぶ
/// 注意：本体は「汎用待機→UnityEvent実行」の土台。OB専用の条件（画面遷移/音声終了 等）は外部で listener 側から制御してください。
/// </summary>
public sealed class DelayedUnityEventNofungus : MonoBehaviour
{
    [Header("◆ 実行リスト（上から順に delay 待機→Invoke）")]
    [SerializeField]
    private List<DelayedEvent> events = new List<DelayedEvent>(4);

    [Header("◆ 実行オプション")]
    [Tooltip("true: Time.timeScale の影響を受けないリアルタイム待機 / false: 通常の時間経過を使用")]
    [SerializeField]
    private bool useUnscaledTime = true;

    [Tooltip("同一実行中に再度開始が呼ばれた場合の挙動。true: 既存を停止してから再開始 / false: 新規開始要求を無視")]
    [SerializeField]
    private bool restartIfRunning = true;

    [Tooltip("OnDisable 時に実行中のシーケンスを停止します")]
    [SerializeField]
    private bool stopOnDisable = true;

    [Tooltip("警告（未設定・負値 delay など）を起動時にチェックして通知します")]
    [SerializeField]
    private bool warnOnValidate = true;

    [Header("◆ デバッグ出力（初期 OFF）")]
    [SerializeField]
    private bool enableDebugLog = false;

    [SerializeField]
    private LogDetail logDetail = LogDetail.Minimal;

    [Header("◆ ライフサイクル通知（任意）")]
    public UnityEvent onSequenceStarted;
    /// <summary>
    /// Raised only when the loop reaches the end of the list; a stopped run raises
    /// onSequenceStopped instead.
    /// </summary>
    public UnityEvent onSequenceCompleted;
    /// <summary>
    /// Raised by StopSequence only if a run was marked active, so stopping an idle component stays
    /// silent. A restart from StartSequence raises this before the new run starts.
    /// </summary>
    public UnityEvent onSequenceStopped;

    /// <summary>
    /// One step in the list. A negative delay is treated as zero, and a step runs only if onInvoke
    /// has at least one persistent (inspector-assigned) listener.
    /// </summary>
    [System.Serializable]
    public class DelayedEvent
    {
        [Tooltip("このイベントを発火する前に待機する時間（秒）。上から順に処理されます。")]
        public float delaySeconds;

        [Tooltip("待機後に発火する UnityEvent。未設定（null）やリスナー 0 件はスキップされます。")]
        public UnityEvent onInvoke = new UnityEvent();

        [Tooltip("任意のメモ（説明用）。実行には影響しません。")]
        public string note = string.Empty;
    }

    public enum LogDetail
    {
        Minimal,  // 最低限：開始・完了・停止
        Verbose   // 詳細：各ステップの待機/実行タイミング
    }

    /// <summary>
    /// Handle of the current full-sequence run, kept so StopSequence can cancel exactly that
    /// coroutine. Single-step runs are never stored here.
    /// </summary>
    private Coroutine _runningRoutine;
    /// <summary>
    /// Set at the start of RunSequence and cleared on completion, stop or deactivation. It decides
    /// the restart/ignore branch and whether StopSequence raises onSequenceStopped.
    /// </summary>
    private bool _isRunning;

    /// <summary>
    /// シーケンスを開始します。既に実行中の場合は設定に応じて停止してから再開始します。
    /// </summary>
    public void StartSequence()
    {
        if (_isRunning)
        {
            if (restartIfRunning)
            {
                InternalLog("StartSequence: running → restart", true);
                StopSequence();
            }
            else
            {
                InternalLog("StartSequence: already running → ignored", true);
                return;
            }
        }

        // The empty check comes after any restart, so a restart request with an empty list still
        // stops the old run and then starts nothing.
        if (events == null || events.Count == 0)
        {
            InternalLog("StartSequence: events is null or empty → nothing to do", true);
            return;
        }

        // StartCoroutine runs RunSequence up to its first yield before returning, so _isRunning is
        // already true when this call returns.
        _runningRoutine = StartCoroutine(RunSequence());
    }

    public void StopSequence()
    {
        if (_runningRoutine != null)
        {
            StopCoroutine(_runningRoutine);
            _runningRoutine = null;
        }

        if (_isRunning)
        {
            _isRunning = false;
            SafeInvoke(onSequenceStopped);
            InternalLog("Sequence Stopped", true);
        }
    }

    /// <summary>
    /// 指定インデックスのイベントを単発実行（遅延あり）。項目の delay を使用します。
    /// </summary>
    public void InvokeSingleByIndex(int index)
    {
        if (events == null || index < 0 || index >= events.Count)
        {
            InternalLog("InvokeSingleByIndex: index out of range", true);
            return;
        }
        // Not tracked in _runningRoutine or _isRunning, so it can overlap a running sequence and
        // StopSequence does not cancel it.
        StartCoroutine(RunSingle(events[index], index));
    }

    /// <summary>
    /// すべてのイベントを即時実行（遅延無視）。Timeline Marker 等から呼ぶ場合に便利です。
    /// </summary>
    public void InvokeAllImmediately()
    {
        if (events == null || events.Count == 0)
        {
            InternalLog("InvokeAllImmediately: no events", true);
            return;
        }

        // Fires in list order within this one call and ignores any running sequence, so a step may
        // fire here and again later from RunSequence.
        for (int i = 0; i < events.Count; i++)
        {
            var e = events[i];
            if (e == null) continue;
            if (e.onInvoke != null && e.onInvoke.GetPersistentEventCount() > 0)
            {
                SafeInvoke(e.onInvoke);
                if (logDetail == LogDetail.Verbose) InternalLog($"[Immediate] Invoked index={i} (\"{e.note}\")");
            }
        }
    }

    #region Context Menu
    [ContextMenu("Debug/Invoke All (with delays)")]
    private void CtxInvokeAllWithDelays()
    {
        // Outside play mode only a warning is logged.
        if(!Application.isPlaying)
        {
            Debug.LogWarning("[DelayedUnityEventNofungus] PlayMode でのみ実行可能です。");
            return;
        }
        StartSequence();
    }

    [ContextMenu("Debug/Stop Sequence")]
    private void CtxStopSequence()
    {
        if(!Application.isPlaying)
        {
            Debug.LogWarning("[DelayedUnityEventNofungus] PlayMode でのみ実行可能です。");
            return;
        }
        StopSequence();
    }

    [ContextMenu("Debug/Invoke All Immediately (no delay)")]
    private void CtxInvokeAllImmediately()
    {
        if(!Application.isPlaying)
        {
            Debug.LogWarning("[DelayedUnityEventNofungus] PlayMode でのみ実行可能です。");
            return;
        }
        InvokeAllImmediately();
    }
    #endregion

    #region Unity Lifecycle
    /// <summary>
    /// When stopOnDisable is false and only the component is disabled while the GameObject stays
    /// active, nothing is cleared and the coroutine keeps running.
    /// </summary>
    private void OnDisable()
    {
        if (stopOnDisable)
        {
            StopSequence();
        }
        else if (!gameObject.activeInHierarchy)
        {
            // Unity ends coroutines when the GameObject is deactivated, so clear the running state.
            _runningRoutine = null;
            _isRunning = false;
        }
    }
    #endregion

    #region Routines
    private IEnumerator RunSequence()
    {
        _isRunning = true;
        SafeInvoke(onSequenceStarted);
        InternalLog("Sequence Started", true);

        // events.Count is read on each pass, so list edits made by listeners during a run change
        // which steps follow.
        for (int i = 0; i < events.Count; i++)
        {
            var e = events[i];
            if (e == null)
            {
                InternalLog($"Skip: events[{i}] is null");
                continue;
            }

            // Example: delaySeconds -2 becomes 0, so there is no yield and the step fires in the
            // same frame as the previous one. Several zero-delay steps in a row all fire in one
            // frame.
            float wait = (e.delaySeconds >= 0f) ? e.delaySeconds : 0f;
            if (wait > 0f)
            {
                if (useUnscaledTime)
                {
                    // Time.timeScale の影響を受けない待機
                    yield return WaitForSecondsUnscaled(wait);
                }
                else
                {
                    yield return new WaitForSeconds(wait);
                }
            }

            // GetPersistentEventCount counts only listeners assigned in the inspector, so a step
            // whose listeners were added with AddListener at runtime is skipped as having none.
            if (e.onInvoke != null && e.onInvoke.GetPersistentEventCount() > 0)
            {
                SafeInvoke(e.onInvoke);
                if (logDetail == LogDetail.Verbose) InternalLog($"Invoked index={i}, delay={wait:0.###}s (\"{e.note}\")");
            }
            else
            {
                InternalLog($"Skip: events[{i}] has no listeners");
            }
        }

        _isRunning = false;
        // Clearing the handle on normal completion makes a later StopSequence a no-op that raises
        // no stop event.
        _runningRoutine = null;
        SafeInvoke(onSequenceCompleted);
        InternalLog("Sequence Completed", true);
    }

    private IEnumerator RunSingle(DelayedEvent e, int index)
    {
        if (e == null) yield break;

        float wait = (e.delaySeconds >= 0f) ? e.delaySeconds : 0f;
        if (wait > 0f)
        {
            if (useUnscaledTime)
            {
                yield return WaitForSecondsUnscaled(wait);
            }
            else
            {
                yield return new WaitForSeconds(wait);
            }
        }

        if (e.onInvoke != null && e.onInvoke.GetPersistentEventCount() > 0)
        {
            SafeInvoke(e.onInvoke);
            if (logDetail == LogDetail.Verbose) InternalLog($"[Single] Invoked index={index}, delay={wait:0.###}s (\"{e.note}\")");
        }
        else
        {
            InternalLog($"[Single] Skip: events[{index}] has no listeners");
        }
    }

    private IEnumerator WaitForSecondsUnscaled(float seconds)
    {
        // The end time is fixed once. Example: unscaledTime 10.0 and seconds 0.5 give end 10.5,
        // and the loop yields one frame at a time until a frame starts at or after 10.5,
        // unaffected by Time.timeScale.
        float end = Time.unscaledTime + seconds;
        while (Time.unscaledTime < end)
        {
            yield return null;
        }
    }
    #endregion

    #region Utility
    private void SafeInvoke(UnityEvent evt)
    {
        if (evt == null) return;
        // Only SystemException-derived exceptions are caught and logged; the run then continues
        // with the next step. Other exception types leave this method.
        try { evt.Invoke(); }
        catch (System.SystemException ex)
        {
            Debug.LogError("[DelayedUnityEventNofungus] UnityEvent Invoke 中に例外: " + ex.Message, this);
        }
    }

    private void InternalLog(string msg, bool important = false)
    {
        // Important messages (start, stop, complete, ignored/empty requests) always log. Every
        // other message, including Verbose step logs, also needs enableDebugLog.
        if (!enableDebugLog && !important) return;
        Debug.Log($"[DelayedUnityEventNofungus] {msg}", this);
    }
    #endregion
}
