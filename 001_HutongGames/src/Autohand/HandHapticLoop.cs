/*
 * Drives haptics on the sibling Hand through one of three coroutines: a repeating curve-shaped
 * loop, a fixed-length one-shot, or a ping-pong sweep. Each public start method checks isEnabled,
 * the Hand and the preset index. It then calls StopAllLoops, so at most one routine runs, starts
 * the matching routine and stores its handle. Every routine requests a 0.01 s pulse every 0.01 s
 * step, with strength taken from an AnimationCurve sampled at the current progress and multiplied
 * by a base strength. The by-name methods resolve a name to an index and reuse the index path.
 * onStopTimed marks the end of a one-shot, and onStopPingPongLoop is raised by StopPingPongLoop.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Autohand
{
    /// <summary>
    /// プリセットに従って Hand を継続振動／単発振動させる
    /// （ピンポンループ機能＋自動推定の「秒数振動」付き）
    /// </summary>
    [RequireComponent(typeof(Hand))]
    public class HandHapticLoop : MonoBehaviour
    {
        /// <summary>
        /// Gates only the start methods; stopping still works while it is false, and a routine
        /// already running keeps going after it is switched off, because the routines never read
        /// it.
        /// </summary>
        [Header("共通設定")]
        [Tooltip("機能全体の有効/無効")]
        public bool isEnabled = true;

        /// <summary>
        /// Adds only Log output; warnings for a missing Hand or a bad index are written regardless,
        /// while unknown-name warnings appear only when this is on.
        /// </summary>
        [Tooltip("デバッグログを出力するか（最小限）。初期OFF")]
        public bool debugMode = false;

        /// <summary>
        /// The defaults ramp linearly from zero to 0.2, 0.5 and 1 over 0.05, 0.1 and 0.2 s cycles.
        /// They all have useTimed false and timedSeconds 1, so they run as loops unless started
        /// through StartTimedPreset.
        /// </summary>
        [Header("プリセット設定")]
        [Tooltip("弱・中・強などのループ/秒数ワンショット用プリセット")]
        public List<LoopPreset> presets = new List<LoopPreset>
        {
            new LoopPreset("Weak Loop",   0.2f, 0.05f, AnimationCurve.Linear(0f,0f,1f,1f), 0.02f, false, 1f),
            new LoopPreset("Medium Loop", 0.5f, 0.1f,  AnimationCurve.Linear(0f,0f,1f,1f), 0.01f, false, 1f),
            new LoopPreset("Strong Loop", 1f,   0.2f,  AnimationCurve.Linear(0f,0f,1f,1f), 0.005f, false, 1f)
            // ※ useTimed=true を指定すると「秒数振動（ワンショット）」になる
        };

        [Header("UnityEvent: プリセット指定でループ開始（Int: index）")]
        public UnityEventInt onStartLoopPreset;

        [Header("UnityEvent: プリセット名指定でループ開始（String: name）")]
        public UnityEventString onStartLoopPresetByName;

        [Header("UnityEvent: ループ停止呼び出し")]
        public UnityEvent onStopLoop;

        [Header("UnityEvent: プリセット指定で“秒数振動(ワンショット)”開始（Int: index）")]
        public UnityEventInt onStartTimedPreset;

        [Header("UnityEvent: プリセット名指定で“秒数振動(ワンショット)”開始（String: name）")]
        public UnityEventString onStartTimedPresetByName;

        [Header("UnityEvent: “秒数振動(ワンショット)”停止（中断用）")]
        public UnityEvent onStopTimed;

        /// <summary>
        /// Must be true for StartPingPongLoop to start anything; loops and one-shots ignore it.
        /// </summary>
        [Header("▼ピンポン（往復）強弱振動モード")]
        [Tooltip("ピンポン強弱ループ機能を使う")]
        public bool enablePingPongLoop = false;
        /// <summary>
        /// The phase is elapsed / pingPongPeriod passed to Mathf.PingPong with length 1, so the
        /// curve input rises 0→1 over one period and falls back over the next; with 2 s, one full
        /// rise and fall spans 4 s.
        /// </summary>
        [Tooltip("ピンポン周期（秒, 1往復にかかる時間）")]
        public float pingPongPeriod = 2f;
        [Tooltip("ピンポン振動の最大強度 (0～1)")]
        [Range(0f, 1f)]
        public float pingPongStrength = 1f;
        /// <summary>
        /// The curve is sampled on a phase that already goes 0→1→0, so the default ease-in-out
        /// gives one smooth swell per trip; a curve that is itself 0→1→0 would peak twice per trip.
        /// </summary>
        [Tooltip("ピンポンカーブ（0→1→0の形にするのが推奨）")]
        public AnimationCurve pingPongCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f); // 0→1→0の軌道
        /// <summary>
        /// Raised on every StopPingPongLoop call, even when no ping-pong routine was running;
        /// StopAllLoops ends ping-pong without raising it.
        /// </summary>
        [Tooltip("ピンポンループ停止時のコールバック")]
        public UnityEvent onStopPingPongLoop;

        private Hand hand;
        /// <summary>
        /// Handles of the running routines. Every start path calls StopAllLoops first, which stops
        /// and nulls each handle, so after a start at most one of these three fields is non-null.
        /// </summary>
        private Coroutine loopCoroutine;
        private Coroutine pingPongCoroutine;
        /// <summary>
        /// TimedRoutine nulls this itself after a full run, so a later StopAllLoops skips it and
        /// does not raise onStopTimed a second time.
        /// </summary>
        private Coroutine timedCoroutine; // 秒数振動（ワンショット）用の個別管理

        // 振動インターバルを統一
        private const float stepDuration = 0.01f;
        /// <summary>
        /// One cached WaitForSeconds is shared by all routines so that no new one is created per
        /// step. A wait still lasts at least one frame, so below 100 fps a step takes longer than
        /// 0.01 s, while the elapsed counters still add exactly 0.01.
        /// </summary>
        private readonly WaitForSeconds stepWait = new WaitForSeconds(stepDuration);

        /// <summary>
        /// RequireComponent normally guarantees the Hand, and the start methods still check for
        /// null. Null event fields are replaced with empty instances so listeners can be added and
        /// the events invoked without null checks.
        /// </summary>
        private void Awake()
        {
            hand = GetComponent<Hand>();
            if (hand == null)
            {
                Debug.LogError("[HandHapticLoop] Handコンポーネントが見つかりません。");
            }
            if (onStartLoopPreset == null) onStartLoopPreset = new UnityEventInt();
            if (onStartLoopPresetByName == null) onStartLoopPresetByName = new UnityEventString();
            if (onStopLoop == null) onStopLoop = new UnityEvent();
            if (onStartTimedPreset == null) onStartTimedPreset = new UnityEventInt();
            if (onStartTimedPresetByName == null) onStartTimedPresetByName = new UnityEventString();
            if (onStopTimed == null) onStopTimed = new UnityEvent();
            if (onStopPingPongLoop == null) onStopPingPongLoop = new UnityEvent();
        }

        // ===== ループ開始（インデックス） =====
        // ※ プリセットが useTimed=true の場合は「秒数振動（ワンショット）」として扱う（互換のため、こちらからも利用可能）
        public void StartLoopPreset(int index)
        {
            // Checks run in order: disabled (silent unless debugMode), then missing Hand, then
            // null list or out-of-range index. Any failure returns before the running routine is
            // touched, so a bad call does not interrupt the current vibration.
            if (!isEnabled)
            {
                if (debugMode) Debug.Log("[HandHapticLoop] 機能が無効化されています (StartLoopPreset)。");
                return;
            }
            if (hand == null)
            {
                Debug.LogWarning("[HandHapticLoop] Hand 未設定 (StartLoopPreset)。");
                return;
            }
            if (presets == null || index < 0 || index >= presets.Count)
            {
                Debug.LogWarning($"[HandHapticLoop] 無効なプリセットインデックス: {index}");
                return;
            }

            // ★他のループ類はすべて止める
            StopAllLoops();

            // Because StopAllLoops ran just above, a new start always replaces whatever was
            // running, and if that was a one-shot, onStopTimed fires before the new routine
            // begins.
            var p = presets[index];
            // With useTimed set, this method starts a one-shot instead and stores it in
            // timedCoroutine rather than loopCoroutine.
            if (p.useTimed)
            {
                // このプリセットは秒数振動（ワンショット）
                timedCoroutine = StartCoroutine(TimedRoutine(p));
                if (debugMode)
                    Debug.Log($"[HandHapticLoop] StartTimedPreset by StartLoopPreset: {p.name} ({p.timedSeconds:F2}s)");
                return;
            }

            // LoopRoutine never ends on its own; it runs until StopAllLoops or another start
            // replaces it.
            loopCoroutine = StartCoroutine(LoopRoutine(p));
            if (debugMode) Debug.Log($"[HandHapticLoop] StartLoopPreset: {p.name}");
        }

        // ===== ループ開始（名前、Inspector Objectピッカー対応） =====
        public void StartLoopPresetByName(string presetName)
        {
            if (!isEnabled)
            {
                if (debugMode) Debug.Log("[HandHapticLoop] 機能が無効化されています (StartLoopPresetByName)。");
                return;
            }
            if (hand == null)
            {
                Debug.LogWarning("[HandHapticLoop] Hand 未設定 (StartLoopPresetByName)。");
                return;
            }
            if (presets == null)
            {
                Debug.LogWarning("[HandHapticLoop] プリセットリストが未設定です。");
                return;
            }

            // The == comparison is ordinal and case-sensitive, and the first match wins, so a
            // later preset with a duplicate name can never be started by name.
            for (int i = 0; i < presets.Count; i++)
            {
                if (presets[i].name == presetName)
                {
                    // StartLoopPreset checks everything again and chooses loop or one-shot from
                    // the preset's useTimed.
                    StartLoopPreset(i);
                    if (debugMode)
                        Debug.Log($"[HandHapticLoop] StartLoopPresetByName: {presetName} (Index:{i})");
                    return;
                }
            }
            // An unknown name is silent unless debugMode is on, and it leaves the current routine
            // running.
            if (debugMode) Debug.LogWarning("[HandHapticLoop] 指定プリセット名が見つかりません: " + presetName);
        }

        // ===== 秒数振動（ワンショット）開始（インデックス） =====
        public void StartTimedPreset(int index)
        {
            if (!isEnabled)
            {
                if (debugMode) Debug.Log("[HandHapticLoop] 機能が無効化されています (StartTimedPreset)。");
                return;
            }
            if (hand == null)
            {
                Debug.LogWarning("[HandHapticLoop] Hand 未設定 (StartTimedPreset)。");
                return;
            }
            if (presets == null || index < 0 || index >= presets.Count)
            {
                Debug.LogWarning($"[HandHapticLoop] 無効なプリセットインデックス: {index}");
                return;
            }

            StopAllLoops();

            // Ignores useTimed, so any preset, including the defaults, plays once for its
            // timedSeconds using its curve and strength; cycleDuration and interval play no part
            // here.
            var p = presets[index];
            // useTimedが立っていなくても、明示StartTimedPresetならワンショットで回すように扱う
            timedCoroutine = StartCoroutine(TimedRoutine(p));

            if (debugMode)
                Debug.Log($"[HandHapticLoop] StartTimedPreset: {p.name} ({p.timedSeconds:F2}s)");
        }

        // ===== 秒数振動（ワンショット）開始（名前、Inspector Objectピッカー対応） =====
        public void StartTimedPresetByName(string presetName)
        {
            if (!isEnabled)
            {
                if (debugMode) Debug.Log("[HandHapticLoop] 機能が無効化されています (StartTimedPresetByName)。");
                return;
            }
            if (hand == null)
            {
                Debug.LogWarning("[HandHapticLoop] Hand 未設定 (StartTimedPresetByName)。");
                return;
            }
            if (presets == null)
            {
                Debug.LogWarning("[HandHapticLoop] プリセットリストが未設定です。");
                return;
            }

            // Same lookup rules as StartLoopPresetByName: exact match, first occurrence wins.
            for (int i = 0; i < presets.Count; i++)
            {
                if (presets[i].name == presetName)
                {
                    StartTimedPreset(i);
                    if (debugMode)
                        Debug.Log($"[HandHapticLoop] StartTimedPresetByName: {presetName} (Index:{i})");
                    return;
                }
            }
            if (debugMode) Debug.LogWarning("[HandHapticLoop] 指定プリセット名が見つかりません: " + presetName);
        }

        // ===== ピンポンループ 開始／停止 =====
        public void StartPingPongLoop()
        {
            // No preset is involved. The routine reads pingPongPeriod, pingPongStrength and
            // pingPongCurve on every step, so inspector changes take effect while it runs.
            if (!isEnabled || !enablePingPongLoop)
            {
                if (debugMode) Debug.Log("[HandHapticLoop] ピンポンループ機能が無効化されています。");
                return;
            }
            if (hand == null)
            {
                Debug.LogWarning("[HandHapticLoop] Hand 未設定 (StartPingPongLoop)。");
                return;
            }

            // 他ループ類すべて停止して
            StopAllLoops();

            pingPongCoroutine = StartCoroutine(PingPongRoutine());
            if (debugMode) Debug.Log("[HandHapticLoop] StartPingPongLoop 開始");
        }

        /// <summary>
        /// Ends only the ping-pong routine; a running loop or one-shot is left untouched.
        /// </summary>
        public void StopPingPongLoop()
        {
            if (pingPongCoroutine != null)
            {
                StopCoroutine(pingPongCoroutine);
                pingPongCoroutine = null;
                if (debugMode) Debug.Log("[HandHapticLoop] ピンポンループを停止しました。");
            }
            onStopPingPongLoop?.Invoke();
        }

        // ===== ループ停止 (全種) =====
        public void StopAllLoops()
        {
            // Each handle is checked, stopped and nulled on its own, so calling this with nothing
            // running does nothing and raises no event.
            if (loopCoroutine != null)
            {
                StopCoroutine(loopCoroutine);
                loopCoroutine = null;
                if (debugMode) Debug.Log("[HandHapticLoop] 通常ループを停止");
            }
            if (pingPongCoroutine != null)
            {
                StopCoroutine(pingPongCoroutine);
                pingPongCoroutine = null;
                if (debugMode) Debug.Log("[HandHapticLoop] ピンポンループを停止");
            }
            // This is the only branch that raises an event; an interrupted one-shot reports
            // through the same onStopTimed as a completed one.
            if (timedCoroutine != null)
            {
                StopCoroutine(timedCoroutine);
                timedCoroutine = null;
                if (debugMode) Debug.Log("[HandHapticLoop] 秒数振動(ワンショット)を停止");
                onStopTimed?.Invoke();
            }
        }

        // ===== 振動コルーチン =====
        private System.Collections.IEnumerator PingPongRoutine()
        {
            // elapsed counts steps rather than measured time and is never reset. Example with a 2
            // s period and strength 1: at elapsed 1 the phase is 0.5 and the default ease-in-out
            // gives 0.5; at elapsed 3 the phase is PingPong(1.5, 1) = 0.5 again, on the way down.
            float elapsed = 0f;
            while (true)
            {
                elapsed += stepDuration;
                // ピンポン位相 0→1→0
                float phase = Mathf.PingPong(elapsed / pingPongPeriod, 1f);
                // カーブ強度
                float evalStrength = pingPongCurve.Evaluate(phase) * pingPongStrength;
                hand.PlayHapticVibration(stepDuration, evalStrength);
                yield return stepWait;
            }
        }

        /// <summary>
        /// Each cycle samples the curve at elapsed / cycleDuration, then waits interval. Example,
        /// Medium: t steps through 0, 0.1, … for about ten steps, giving strengths 0, 0.05, … up to
        /// about 0.45. After a 0.01 s pause the ramp restarts at 0, and t = 1 (full strength) is
        /// normally not reached.
        /// </summary>
        private System.Collections.IEnumerator LoopRoutine(LoopPreset p)
        {
            // Built once per run; a zero interval leaves it null, so no zero-length wait is
            // yielded.
            WaitForSeconds intervalWait = (p.interval > 0f) ? new WaitForSeconds(p.interval) : null;
            while (true)
            {
                float elapsed = 0f;
                // If cycleDuration is zero, this inner loop never runs and the outer loop spins
                // with only the interval wait. If interval is also zero, it waits one frame per
                // cycle.
                while (elapsed < p.cycleDuration)
                {
                    // Clamp01 keeps t within the curve's 0–1 input range.
                    float t = (p.cycleDuration > 0f) ? Mathf.Clamp01(elapsed / p.cycleDuration) : 1f;
                    float evalStrength = p.curve.Evaluate(t) * p.strength;
                    hand.PlayHapticVibration(stepDuration, evalStrength);
                    elapsed += stepDuration;
                    yield return stepWait;
                }
                if (debugMode) Debug.Log($"[HandHapticLoop] ループサイクル完了 ({p.name})");
                // After a non-empty cycle with a zero interval, the next cycle starts right after
                // the last step wait, with no extra pause.
                if (intervalWait != null) yield return intervalWait;
                else if (p.cycleDuration <= 0f) yield return null;
            }
        }

        // ★ 秒数振動（ワンショット）：指定秒数で停止
        private System.Collections.IEnumerator TimedRoutine(LoopPreset p)
        {
            // A negative timedSeconds is clamped to 0 and handled like zero.
            float duration = Mathf.Max(0f, p.timedSeconds);
            if (duration <= 0)
            {
                if (debugMode) Debug.LogWarning($"[HandHapticLoop] timedSecondsが0以下のため即時終了 ({p.name})");
                // StartCoroutine runs a routine up to its first yield, so for a zero duration this
                // event fires inside the start call, before the caller stores the handle, and no
                // pulse is played.
                onStopTimed?.Invoke();
                yield break;
            }

            float elapsed = 0f;
            // Example, Weak with timedSeconds 1: about 100 steps, t rising from 0 to about 0.99,
            // strength rising linearly from 0 to about 0.2, then the pulses stop.
            while (elapsed < duration)
            {
                // カーブで強度を評価（0→1間隔）
                float t = (duration > 0f) ? Mathf.Clamp01(elapsed / duration) : 1f;
                float evalStrength = p.curve.Evaluate(t) * p.strength;
                hand.PlayHapticVibration(stepDuration, evalStrength);
                elapsed += stepDuration;
                yield return stepWait;
            }

            if (debugMode)
                Debug.Log($"[HandHapticLoop] Timed完了 ({p.name}) {duration:F2}s");

            // 終了扱いで参照解除 & コールバック
            timedCoroutine = null;
            // The handle is nulled before this invoke, so a listener that starts another routine
            // here is not counted as interrupting this one, and nothing afterwards overwrites the
            // new handle.
            onStopTimed?.Invoke();
        }

        // ===== デバッグ用メニュー =====
        [ContextMenu("▶ Debug: Start Preset 0 (auto timed/loop)")]
        private void DebugStart0() => StartLoopPreset(0);

        /// <summary>
        /// These entries go through StartLoopPreset, so each index starts a loop or a one-shot
        /// according to that preset's useTimed; a list shorter than the index only logs a warning.
        /// </summary>
        [ContextMenu("▶ Debug: Start Preset 1 (auto timed/loop)")]
        private void DebugStart1() => StartLoopPreset(1);

        [ContextMenu("▶ Debug: Start Preset 2 (auto timed/loop)")]
        private void DebugStart2() => StartLoopPreset(2);

        [ContextMenu("▶ Debug: Stop All")]
        private void DebugStop() => StopAllLoops();

        [ContextMenu("▶ Debug: Start PingPong Loop")]
        private void DebugStartPingPong() => StartPingPongLoop();

        [ContextMenu("▶ Debug: Stop PingPong Loop")]
        private void DebugStopPingPong() => StopPingPongLoop();

        // 追加：明示的に秒数振動（ワンショット）を叩くデバッグ
        [ContextMenu("▶ Debug: Start Timed Preset 0 (force)")]
        private void DebugStartTimed0() => StartTimedPreset(0);

        /// <summary>
        /// Forces the one-shot path for the given index, whatever its useTimed.
        /// </summary>
        [ContextMenu("▶ Debug: Start Timed Preset 1 (force)")]
        private void DebugStartTimed1() => StartTimedPreset(1);

        [ContextMenu("▶ Debug: Start Timed Preset 2 (force)")]
        private void DebugStartTimed2() => StartTimedPreset(2);

        /// <summary>
        /// These match the default names exactly; after presets are renamed they only log, and only
        /// when debugMode is on.
        /// </summary>
        [ContextMenu("▶ Debug: Start 'Weak Loop' (auto)")]
        private void DebugStartWeak() => StartLoopPresetByName("Weak Loop");

        [ContextMenu("▶ Debug: Start 'Medium Loop' (auto)")]
        private void DebugStartMedium() => StartLoopPresetByName("Medium Loop");

        [ContextMenu("▶ Debug: Start 'Strong Loop' (auto)")]
        private void DebugStartStrong() => StartLoopPresetByName("Strong Loop");

        // ===== ループプリセット定義 =====
        [System.Serializable]
        public struct LoopPreset
        {
            /// <summary>
            /// A struct, so presets[index] gives the routines a copy: later edits to a list entry
            /// do not reach a running routine, but the AnimationCurve is a class and stays shared.
            /// </summary>
            [Tooltip("プリセット名")]
            public string name;
            /// <summary>
            /// Range and Min limit only the inspector; the constructor stores values as given, so
            /// code-built presets are not clamped.
            /// </summary>
            [Tooltip("基本強度 (0～1)")]
            [Range(0f, 1f)]
            public float strength;
            /// <summary>
            /// Read only by LoopRoutine.
            /// </summary>
            [Tooltip("1サイクルの時間（秒） ※ループ用")]
            [Min(0f)]
            public float cycleDuration;
            [Tooltip("強度の推移カーブ（0→1間）")]
            public AnimationCurve curve;
            [Tooltip("各サイクル間の待機（秒） ※ループ用")]
            [Min(0f)]
            public float interval;

            // ▼追加：秒数振動（ワンショット）用
            [Header("▼ 秒数振動(ワンショット) 設定")]
            [Tooltip("このプリセットを“指定秒数だけ振動して停止”にする")]
            public bool useTimed;                // true の場合は Timed 再生
            /// <summary>
            /// Read by TimedRoutine; StartTimedPreset uses it even when useTimed is false.
            /// </summary>
            [Tooltip("“指定秒数振動”の長さ（秒）")]
            [Min(0f)]
            public float timedSeconds;           // Timed の継続時間

            public LoopPreset(
                string name,
                float strength,
                float cycleDuration,
                AnimationCurve curve,
                float interval,
                bool useTimed,
                float timedSeconds)
            {
                this.name = name;
                this.strength = strength;
                this.cycleDuration = cycleDuration;
                this.curve = curve;
                this.interval = interval;
                this.useTimed = useTimed;
                this.timedSeconds = timedSeconds;
            }
        }

        // ===== UnityEvent用クラス定義 =====
        [System.Serializable]
        public class UnityEventInt : UnityEvent<int> { }

        /// <summary>
        /// These non-generic subclasses of UnityEvent&lt;T&gt; give the inspector a serializable
        /// type for the int and string events.
        /// </summary>
        [System.Serializable]
        public class UnityEventString : UnityEvent<string> { }
    }
}
