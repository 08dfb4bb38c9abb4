/*
 * Plays a haptic fade on an Autohand.Hand by sending short vibration pulses whose strength is the
 * start strength times a curve evaluated over normalized time. The public Start methods check that
 * the component and hand are usable, clamp the strength to 0..1 and pass a duration to
 * StartFadeInternal. StartFadeInternal optionally stops a companion loop component, replaces any
 * running fade and starts FadeRoutine. FadeRoutine and StopFade share the _fadeRoutine handle, and
 * FadeRoutine optionally stops the loop again when it ends. Awake must run first, since it caches
 * the Hand and builds the wait object the pulses use.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// AutoHand の Hand.PlayHapticVibration() を使う前提で、
/// ハプティック強度を -> 「vibrationStrength = 開始値 × 曲線」で減衰させ、
/// 任意の時間でキリのいい所まで落として終えるフェード・コントローラ。
/// ・UnityEvent でも、内部コンテキストメニューでも「1.0 → 0」フェードを起動可能。
/// ・必要に応じて HandHapticLoop の StopAllLoops() でループ停止を呼べます。
/// </summary>
[AddComponentMenu("AutoHand/Helpers/Hand Haptic Simple Fade Controller")]
[RequireComponent(typeof(Autohand.Hand))]
public class HandHapticSimpleFadeController : MonoBehaviour
{
	[Header("有効/デバッグ")]
	[Tooltip("このコンポーネント全体の有効/無効")]
	public bool isEnabled = true;

	[Tooltip("デバッグログ（初期OFF）")]
	public bool enableDebugLogs = false;

	[Header("フェード設定")]
	[Tooltip("通常フェードの長さ（秒）")]
	[Min(0.01f)]
	public float fadeDuration = 1.5f;

	[Tooltip("“ゆっくり”フェードの長さ（外部UnityEventからの簡易トリガ用）")]
	[Min(0.01f)]
	public float slowFadeDuration = 2.5f;

	[Tooltip("フェード形状（x:0→1進行, y:強度倍率 1→0想定）")]
	public AnimationCurve fadeCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

	[Tooltip("1ステップの送信長さ（秒）。小さいほど滑らか（0.005～0.02推奨）")]
	[Range(0.001f, 0.05f)]
	public float stepDuration = 0.01f;

	[Header("HandHapticLoop との連動")]
	[Tooltip("フェード開始時に HandHapticLoop を停止する")]
	public bool stopLoopOnFadeStart = true;

	[Tooltip("フェード終了時に HandHapticLoop を停止する")]
	public bool stopLoopOnFadeEnd = true;

	[Header("連携コンポーネント（任意）")]
	[Tooltip("同じ手にある HandHapticLoop。フェード開始/終了時に停止したい場合に指定")]
	public MonoBehaviour optionalHandHapticLoop;

	[Header("UnityEvents")]
	[Tooltip("フェード開始時（開始強度を引数で通知）")]
	public UnityEventFloat onFadeStarted;

	[Tooltip("フェード終了時")]
	public UnityEvent onFadeFinished;

	private Autohand.Hand _hand;
	/// <summary>
	/// Handle of the running fade; while it is non-null, StartFadeInternal stops that fade before
	/// starting another.
	/// </summary>
	private Coroutine _fadeRoutine;
	/// <summary>
	/// Cached wait of stepDuration, rebuilt at the start of each fade so that a changed
	/// stepDuration takes effect.
	/// </summary>
	private WaitForSeconds _wait;

	[System.Serializable]
	public class UnityEventFloat : UnityEvent<float> { }

	private void Awake()
	{
		_hand = GetComponent<Autohand.Hand>();
		if (_hand == null)
		{
			Debug.LogError("[HandHapticSimpleFadeController] Hand が見つかりません。", this);
		}
		if (onFadeStarted == null) onFadeStarted = new UnityEventFloat();
		if (onFadeFinished == null) onFadeFinished = new UnityEvent();

		// Clamped because code can set stepDuration below the inspector range; FadeRoutine repeats
		// the same clamp.
		if (stepDuration < 0.001f) stepDuration = 0.001f;
		_wait = new WaitForSeconds(stepDuration);
	}

	private void OnDisable()
	{
		// Stopping on disable ends the pulses without raising onFadeFinished and without calling
		// TryStopLoop.
		StopFade();
	}

	// =========================
	// 外部から呼ぶAPI
	// =========================

	/// <summary>指定の開始強度(0..1)から fadeDuration 秒で 0 へフェードする</summary>
	public void StartFade(float startStrength)
	{
		// Requires isEnabled, the component's own enabled state and a cached Hand; the strength is
		// clamped to 0..1, so a value of 1.4 starts the fade at 1.
		if (!isEnabled || !enabled || _hand == null) { Log("StartFade: disabled"); return; }
		StartFadeInternal(Clamp01(startStrength), fadeDuration);
	}

	/// <summary>“ゆっくり”版（slowFadeDuration 秒で 0 へ）</summary>
	public void StartSlowFade(float startStrength)
	{
		if (!isEnabled || !enabled || _hand == null) { Log("StartSlowFade: disabled"); return; }
		StartFadeInternal(Clamp01(startStrength), slowFadeDuration);
	}

	/// <summary>外部UnityEventなどから秒数を明示して起動</summary>
	public void StartFadeSeconds(float startStrength, float seconds)
	{
		if (!isEnabled || !enabled || _hand == null) { Log("StartFadeSeconds: disabled"); return; }
		// Durations under 0.01 s are raised to 0.01 s, so with the default 0.01 s step a fade
		// still sends one pulse.
		if (seconds < 0.01f) seconds = 0.01f;
		StartFadeInternal(Clamp01(startStrength), seconds);
	}

	/// <summary>進行中のフェードを停止</summary>
	public void StopFade()
	{
		if (_fadeRoutine != null)
		{
			StopCoroutine(_fadeRoutine);
			_fadeRoutine = null;
			Log("Fade stopped");
		}
	}

	// =========================
	// 本体
	// =========================

	private void StartFadeInternal(float startStrength, float durationSeconds)
	{
		// 事前にループ停止（オプション）
		if (stopLoopOnFadeStart) TryStopLoop();

		// 既存フェードがあれば置き換え
		if (_fadeRoutine != null)
		{
			// A replaced fade is stopped without its end handling, so onFadeFinished fires only
			// for the new fade.
			StopCoroutine(_fadeRoutine);
			_fadeRoutine = null;
		}

		// Listeners receive the clamped start strength before the first pulse is sent.
		onFadeStarted?.Invoke(startStrength);
		_fadeRoutine = StartCoroutine(FadeRoutine(startStrength, durationSeconds));
		Log($"Fade started: start={startStrength} dur={durationSeconds}");
	}

	private IEnumerator FadeRoutine(float startStrength, float durationSeconds)
    {
	    // 強度0以下、または時間がほぼ0なら即終了
	    if (startStrength <= 0f || durationSeconds <= 0.001f)
	    {
		    if (stopLoopOnFadeEnd) TryStopLoop();
		    onFadeFinished?.Invoke();
		    yield break;
	    }

	    if (stepDuration < 0.001f) stepDuration = 0.001f;
	    _wait = new WaitForSeconds(stepDuration);

	    float elapsed = 0f;
	    // elapsed counts nominal step time, not measured time; WaitForSeconds resumes no earlier
	    // than stepDuration, so on slow frames the real fade runs longer than durationSeconds.
	    // With 1.5 s and 0.01 s steps, about 150 pulses are sent.
	    while (elapsed < durationSeconds)
	    {
		    float normalized = elapsed / durationSeconds; // 0..1
		    float curveVal = EvalFadeCurve(normalized);   // 1..0想定
		    // Example with the default ease-in-out curve: halfway through (normalized 0.5) the
		    // curve gives 0.5, so a start strength of 0.8 sends 0.4.
		    float current = startStrength * curveVal;     // start×曲線

			// Autohand Hand API を使用
			_hand.PlayHapticVibration(stepDuration, current);

		    elapsed += stepDuration;
		    yield return _wait;
	    }

	    // Cleared here because a routine that ends on its own is not reached by StopFade; the
	    // early-exit path above returns without clearing it. It is cleared before onFadeFinished,
	    // so a fade that a listener starts keeps its handle.
	    _fadeRoutine = null;
	    // キリのいい所（0）で終了
	    if (stopLoopOnFadeEnd) TryStopLoop();
	    onFadeFinished?.Invoke();
	    Log("Fade finished");
    }

    // fadeCurveの t(正規化時間 0..1) を評価
    private float EvalFadeCurve(float t)
    {
	    // A null curve falls back to a straight line, 1 - t; curve values are clamped to 0..1, so
	    // the sent strength never exceeds the start strength and never goes negative.
	    if (fadeCurve == null) return (1f - t); // フォールバック：線形に0へ
	    float v = fadeCurve.Evaluate(t);       // 通常は 1→0 の曲線
	    if (v < 0f) v = 0f;
	    else if (v > 1f) v = 1f;
	    return v;
    }

	private static float Clamp01(float v)
	{
		if (v < 0f) return 0f;
		if (v > 1f) return 1f;
		return v;
	}

    // =========================
    // 連携：HandHapticLoopの停止
    // =========================
    private void TryStopLoop()
    {
	    // The loop component is reached by reflection: the code looks for an instance method named
	    // StopAllLoops, public or not, and calls it with no arguments. If no such method exists,
	    // nothing happens, and a thrown exception is only logged as a warning when debug logs are
	    // on.
	    if (optionalHandHapticLoop == null) return;
	    // 典型的には StopAllLoops() を用意しているので、リフレクションで安全に実行
	    try
	    {
		    var method = optionalHandHapticLoop.GetType().GetMethod("StopAllLoops",
			    System.Reflection.BindingFlags.Public |
			    System.Reflection.BindingFlags.NonPublic |
			    System.Reflection.BindingFlags.Instance);
		    if (method != null)
		    {
			    method.Invoke(optionalHandHapticLoop, null);
			    Log("StopAllLoops invoked on HandHapticLoop");
		    }
	    }
	    catch (System.Exception ex)
	    {
		    Warn("TryStopLoop 例外: " + ex.Message);
	    }
    }

    // =========================
    // コンテキストメニュー
    // =========================
    #region Context Menu

    [ContextMenu("Debug/Start Fade (start=1.0, dur=fadeDuration)")]
    private void DebugStartFadeFull() { StartFade(1f); }

    [ContextMenu("Debug/Start Fade (start=0.5, dur=fadeDuration)")]
    private void DebugStartFadeHalf() { StartFade(0.5f); }

    [ContextMenu("Debug/Start Slow Fade (start=1.0)")]
    private void DebugStartSlowFadeFull() { StartSlowFade(1f); }

    [ContextMenu("Debug/Stop Fade")]
    private void DebugStopFade() { StopFade(); }

    #endregion

    // =========================
    // ログ
    // =========================
    private void Log(string msg)
    {
        if (!enableDebugLogs) return;
        Debug.Log("[HandHapticSimpleFadeController] " + msg, this);
    }
    private void Warn(string msg)
    {
        if (!enableDebugLogs) return;
        Debug.LogWarning("[HandHapticSimpleFadeController] " + msg, this);
    }
}
