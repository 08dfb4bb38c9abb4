/*
 * Plays Autohand hand vibration as a stream of short pulses driven by two coroutines. The slider
 * drive maps the latest 0..1 value in _sliderValue01 to a strength on every step and sends one
 * pulse of sliderStepDuration per step. It runs until the strength drops to zero or a flag turns
 * it off; once it is running, SetSliderValue only updates that shared value. A fade first stops
 * the drive, then sends pulses whose strength is the start strength times fadeCurve until the
 * duration is used up, with onFadeStarted and onFadeFinished fired around it. Both coroutines are
 * stopped on disable, and an optional loop component can be stopped through reflection.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Autohand;

/// <summary>
/// Autohand の Hand に対して
/// - スライダーで連続出力
/// - UnityEventで「ゆっくり止める（フェード）」
/// を実現する簡易コントローラ。
/// 非数学的な制御のみ（物理非依存）。
/// </summary>
[AddComponentMenu("AutoHand/Helpers/Hand Haptic Fade Controller")]
[RequireComponent(typeof(Hand))]
public class HandHapticFadeController : MonoBehaviour
{
    // =========================================================
    // 有効/デバッグ
    // =========================================================

    [Header("有効/デバッグ")]
    [Tooltip("このコンポーネント全体の有効/無効")]
    public bool isEnabled = true;

    [Tooltip("デバッグログ（初期OFF）")]
    public bool enableDebugLogs = false;

    // =========================================================
    // スライダー連動（On/Offトグル可）
    // =========================================================

    [Header("スライダー連動")]
    [Tooltip("スライダー値で連続出力する機能を使う（ON/OFF切替可能）")]
    public bool sliderDriveEnabled = true;

    [Tooltip("スライダー値の解釈：割合(0-1を強度へ) or しきい値段階")]
    public SliderMappingMode mappingMode = SliderMappingMode.Proportional;

    public enum SliderMappingMode
    {
        /// <summary>
        /// Maps linearly into proportionalMin..proportionalMax. With proportionalMin above zero,
        /// even a slider of 0 yields a positive strength, so the drive keeps running.
        /// </summary>
        Proportional, // 0→0%, 1→100%（min〜maxの範囲にマップ）
        Threshold     // 閾値の段階（上から下へ評価）
    }

    [Tooltip("Proportional時の最小/最大強度(0-1)")]
    [Range(0f, 1f)] public float proportionalMin = 0f;
    [Range(0f, 1f)] public float proportionalMax = 1f;

    /// <summary>
    /// Paired by index with thresholdStrengths, and the first threshold the slider reaches wins. An
    /// ascending order would let the smallest threshold shadow the others for any slider at or
    /// above it.
    /// </summary>
    [Tooltip("Threshold時：上から下へ判定（降順推奨）")]
    public float[] thresholdSliderValues = new float[] { 0.8f, 0.5f, 0.2f };

    [Tooltip("Threshold時：各しきい値に対応する強度(0-1)")]
    public float[] thresholdStrengths = new float[] { 1.0f, 0.6f, 0.3f };

    /// <summary>
    /// The length of each pulse the drive sends. Awake raises values below 0.001 and builds the
    /// wait between steps from this value once.
    /// </summary>
    [Tooltip("スライダー連動の1ステップ送信長さ（秒）")]
    [Range(0.001f, 0.05f)]
    public float sliderStepDuration = 0.01f;

    // =========================================================
    // フェード（ゆっくり弱くしてOFF）
    // =========================================================

    [Header("フェード（ゆっくり弱くしてOFF）")]
    [Tooltip("通常フェードの長さ（秒）")]
    [Min(0.01f)]
    public float fadeDuration = 1.5f;

    [Tooltip("“ゆっくり”フェードの長さ（外部UnityEventからの簡易トリガ用）")]
    [Min(0.01f)]
    public float slowFadeDuration = 2.5f;

    [Tooltip("フェード形状（x:0→1進行, y:強度倍率 1→0想定）")]
    public AnimationCurve fadeCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

    [Tooltip("フェード時の1ステップ送信長さ（秒）")]
    [Range(0.001f, 0.05f)]
    public float fadeStepDuration = 0.01f;

    // =========================================================
    // 連携（任意）
    // =========================================================

    [Header("連携コンポーネント（任意）")]
    [Tooltip("同じ手にある HandHapticLoop。フェード開始/終了時に停止したい場合に指定")]
    public MonoBehaviour optionalHandHapticLoop;

    /// <summary>
    /// This flag also decides whether starting the slider drive stops the loop, not only whether a
    /// fade does.
    /// </summary>
    [Header("HandHapticLoop との連動")]
    [Tooltip("フェード開始時に HandHapticLoop を停止する")]
    public bool stopLoopOnFadeStart = true;

    [Tooltip("フェード終了時に HandHapticLoop を停止する")]
    public bool stopLoopOnFadeEnd = true;

    // =========================================================
    // UnityEvents（入出力）
    // =========================================================

    [Header("UnityEvents")]
    [Tooltip("フェード開始時（開始強度を引数で通知）")]
    public UnityEventFloat onFadeStarted;

    [Tooltip("フェード終了時")]
    public UnityEvent onFadeFinished;

    [System.Serializable]
    public class UnityEventFloat : UnityEvent<float> { }

    // =========================================================
    // 内部
    // =========================================================

    private Hand _hand;
    /// <summary>
    /// A non-null handle is what stops a second drive from starting and lets a new fade cancel the
    /// one already running.
    /// </summary>
    private Coroutine _sliderRoutine;
    private Coroutine _fadeRoutine;

    // 最新のスライダー値（外部から渡す）
    private float _sliderValue01 = 1.0f;

    // WaitForSeconds は操作中に変更しないため、都度インスタンスを軽く生成してもコストは小さいですが、
    // 完全に不要なアロケーションを避けてキャッシュしておきます。
    private WaitForSeconds _sliderWait;
    private WaitForSeconds _fadeWait;

    // =========================================================
    // ライフサイクル
    // =========================================================

    void Awake()
    {
        _hand = GetComponent<Hand>();
        if (_hand == null)
        {
            Debug.LogError("[HandHapticFadeController] Hand が見つかりません。", this);
        }

        if (onFadeStarted == null) onFadeStarted = new UnityEventFloat();
        if (onFadeFinished == null) onFadeFinished = new UnityEvent();

        // 安全化
        if (proportionalMax < proportionalMin)
        {
            // An inverted pair is swapped so the Proportional range is never negative; for
            // example, min 0.9 and max 0.3 become 0.3 and 0.9.
            float tmp = proportionalMax;
            proportionalMax = proportionalMin;
            proportionalMin = tmp;
        }
        if (sliderStepDuration < 0.001f) sliderStepDuration = 0.001f;
        if (fadeStepDuration < 0.001f) fadeStepDuration = 0.001f;

        // Built only once here, so later edits to sliderStepDuration change the pulse length but
        // not the interval between drive steps. FadeRoutine rebuilds _fadeWait on its own.
        _sliderWait = new WaitForSeconds(sliderStepDuration);
        _fadeWait = new WaitForSeconds(fadeStepDuration);
    }

    void OnDisable()
    {
        // Both coroutines are stopped and their handles nulled, so a later enable starts fresh
        // instead of being blocked by a stale drive handle.
        StopSliderDrive();
        StopFade();
    }

    // =========================================================
    // スライダー連続出力（開始/停止・入力更新）
    // =========================================================

    /// <summary>
    /// 0..1 のスライダー値を受け取り、現在の入力マッピングで強度に変換して連続出力。
    /// 連続出力は coroutine で回し、スライダー値の変化に応じて強度を更新します。
    /// </summary>
    public void SetSliderValue(float value01)
    {
        // クランプ
        if (value01 < 0f) value01 = 0f;
        if (value01 > 1f) value01 = 1f;
        // The value is stored even when output is off, so re-enabling the drive or starting a fade
        // later uses it.
        _sliderValue01 = value01;

        // 出力対象外環境
        if (!isEnabled || !this.enabled || !sliderDriveEnabled) return;

        // 強度が 0 の場合は連続出力は停止
        float strength = MapValueToStrength(_sliderValue01);
        // In Threshold mode with the default tables, a slider of 0.1 reaches no threshold, maps to
        // 0 and stops the drive. A slider of 0.6 maps to strength 0.6 through the 0.5 step.
        if (strength <= 0f)
        {
            StopSliderDrive();
            return;
        }

        // 連続出力の開始時に HandHapticLoop を停止
        if (_sliderRoutine == null && stopLoopOnFadeStart)
        {
            TryStopLoop();
        }

        // While a drive is already running, this call has only updated _sliderValue01; the running
        // loop picks that up on its next step.
        if (_sliderRoutine == null)
        {
            _sliderRoutine = StartCoroutine(SliderDriveRoutine());
        }
    }

    /// <summary>
    /// スライダー連動の ON/OFF。
    /// OFF にすると連続出力を止めます。再度 ON にすると現在値から再開します。
    /// </summary>
    public void SetSliderDriveEnabled(bool on)
    {
        sliderDriveEnabled = on;
        Log("SetSliderDriveEnabled=" + on);

        if (!on)
        {
            StopSliderDrive();
            return;
        }

        // ON時は、最後のスライダー値（または現在の入力値）で即座に再開
        if (_sliderValue01 > 0f)
        {
            // A stored value of 0 does not resume the drive, even in Proportional mode with
            // proportionalMin above zero, where it would map to a positive strength.
            SetSliderValue(_sliderValue01);
        }
    }

    [ContextMenu("Debug/Toggle Slider Drive")]
    public void ToggleSliderDrive()
    {
        SetSliderDriveEnabled(!sliderDriveEnabled);
    }

    private void StopSliderDrive()
    {
        if (_sliderRoutine != null)
        {
            StopCoroutine(_sliderRoutine);
            _sliderRoutine = null;
            Log("SliderDrive stopped");
        }
    }

    // =========================================================
    // フェード（開始/即停止）
    // =========================================================

    /// <summary>
    /// 「現在のスライダー値」を開始強度にしてフェード開始（fadeDuration）。
    /// </summary>
    public void StartFadeFromCurrent()
    {
        if (!isEnabled || !this.enabled || _hand == null)
        {
            Log("StartFadeFromCurrent: disabled");
            return;
        }
        float strength = MapValueToStrength(_sliderValue01);
        StartFadeInternal(strength, fadeDuration);
    }

    /// <summary>
    /// 開始強度(0-1)を直接指定してフェード開始（fadeDuration）。
    /// </summary>
    public void StartFadeFromStrength(float startStrength)
    {
        if (!isEnabled || !this.enabled || _hand == null)
        {
            Log("StartFadeFromStrength: disabled");
            return;
        }
        if (startStrength < 0f) startStrength = 0f;
        if (startStrength > 1f) startStrength = 1f;
        StartFadeInternal(startStrength, fadeDuration);
    }

    /// <summary>
    /// 「ゆっくり」止める：現在のスライダー値を開始強度にして slowFadeDuration でフェード。
    /// 外部UnityEventから即呼びたい場合は、Hand側にUnityEvent→こちらの public を繋いでください。
    /// </summary>
    public void StartSlowFade()
    {
        if (!isEnabled || !this.enabled || _hand == null)
        {
            Log("StartSlowFade: disabled");
            return;
        }
        float strength = MapValueToStrength(_sliderValue01);
        StartFadeInternal(strength, slowFadeDuration);
    }

    /// <summary>
    /// 自由な秒数でゆっくり止める（Inspector/イベントから時間を指定したい場合に）。
    /// </summary>
    public void StartSlowFadeSeconds(float seconds)
    {
        if (!isEnabled || !this.enabled || _hand == null)
        {
            Log("StartSlowFadeSeconds: disabled");
            return;
        }
        if (seconds < 0.01f) seconds = 0.01f;
        float strength = MapValueToStrength(_sliderValue01);
        StartFadeInternal(strength, seconds);
    }

    /// <summary>
    /// 進行中のフェードを停止（そのタイミングでの強度の出力を StopOut するわけではありません）。
    /// フェード停止後に残り波形が再生され続ける場合は、続けて StopAllLoops を呼んでください。
    /// </summary>
    public void StopFade()
    {
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
            _fadeRoutine = null;
            Log("Fade stopped");
        }
    }

    // =========================================================
    // コルーチン実装
    // =========================================================

    private IEnumerator SliderDriveRoutine()
    {
        // The flags are rechecked on every step, so turning any of them off ends the drive within
        // one step even without StopSliderDrive.
        while (sliderDriveEnabled && isEnabled && enabled)
        {
            float strength = MapValueToStrength(_sliderValue01);
            if (strength <= 0f)
            {
                // 連続出力対象外になったので停止
                break;
            }

            // Each pulse lasts sliderStepDuration and the next one is sent after the wait, which
            // keeps the output continuous.
            _hand.PlayHapticVibration(sliderStepDuration, strength);

            yield return _sliderWait; // 同インスタンスを使い回し
        }
        // Reached only when the loop exits on its own. StopCoroutine skips this line, which is why
        // StopSliderDrive nulls the handle itself.
        _sliderRoutine = null;
    }

    private void StartFadeInternal(float startStrength, float duration)
    {
        // フェード中は“開始後の連続出力”を止める（方針による）
        StopSliderDrive();

        if (stopLoopOnFadeStart)
        {
            TryStopLoop();
        }

        // 直前のフェードは停止
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
            _fadeRoutine = null;
        }

        // onFadeStarted fires before the coroutine starts. For a zero start strength the routine
        // finishes on its first run, so onFadeFinished fires inside the StartCoroutine call below,
        // before the handle is stored.
        onFadeStarted?.Invoke(startStrength);
        _fadeRoutine = StartCoroutine(FadeRoutine(startStrength, duration));
        Log("Fade started: start=" + startStrength + " dur=" + duration);
    }

    private IEnumerator FadeRoutine(float startStrength, float duration)
    {
        // 強度が0（=無効）の場合はすぐに終了
        if (startStrength <= 0f || duration <= 0.001f)
        {
            if (stopLoopOnFadeEnd) TryStopLoop();
            onFadeFinished?.Invoke();
            yield break;
        }

        // ステップは fadeStepDuration を使用
        if (fadeStepDuration < 0.001f) fadeStepDuration = 0.001f;
        // Rebuilt for each fade, so a changed fadeStepDuration takes effect from the next fade on.
        _fadeWait = new WaitForSeconds(fadeStepDuration);

        float elapsed = 0f;
        // Time advances by a fixed fadeStepDuration per step, not by measured frame time. For
        // example, 1.5 s with 0.01 s steps gives about 150 pulses, with t running from 0 to just
        // under 1. With the default curve the last pulse is near zero, and no pulse is sent at t =
        // 1.
        while (elapsed < duration)
        {
            float t = elapsed / duration;
            float curveVal = EvalFadeCurve(t); // 0..1（最終的に 0 へ）
            // For example, a start strength of 0.8 at t = 0.5 on the default ease curve, which
            // gives 0.5 there, sends 0.4.
            float outStrength = startStrength * curveVal;

            _hand.PlayHapticVibration(fadeStepDuration, outStrength);

            elapsed += fadeStepDuration;
            yield return _fadeWait;
        }

        // Cleared only on normal completion; StopFade and StartFadeInternal clear it themselves
        // when they cancel the coroutine. It is cleared before onFadeFinished, so a fade that a
        // listener starts keeps its handle.
        _fadeRoutine = null;

        if (stopLoopOnFadeEnd)
        {
            TryStopLoop();
        }

        onFadeFinished?.Invoke();
        Log("Fade finished");
    }

    // =========================================================
    // ユーティリティ
    // =========================================================

    private float MapValueToStrength(float slider)
    {
        // スライダー0..1 → 強度0..1
        if (slider < 0f) slider = 0f;
        if (slider > 1f) slider = 1f;

        if (mappingMode == SliderMappingMode.Proportional)
        {
            // For example, with min 0.2, max 0.8 and a slider of 0.5: 0.2 + 0.6 × 0.5 = 0.5.
            float range = proportionalMax - proportionalMin;
            return proportionalMin + range * slider;
        }

        // 上から下へ閾値を評価。最初に当たった段階の強度を返す。
        float result = 0f;
        // Mismatched arrays are cut to the shorter length and a null array counts as empty; with
        // either array null, Threshold mode always returns 0.
        int len = Mathf.Min(thresholdSliderValues != null ? thresholdSliderValues.Length : 0,
                            thresholdStrengths != null ? thresholdStrengths.Length : 0);

        for (int i = 0; i < len; i++)
        {
            float th = thresholdSliderValues[i];
            if (slider >= th)
            {
                // Only the matched strength is clamped; thresholds are compared as given. A
                // threshold above 1 can never match, and one at or below 0 matches every slider.
                float s = thresholdStrengths[i];
                // 強度のクランプ
                if (s < 0f) s = 0f; else if (s > 1f) s = 1f;
                result = s;
                break;
            }
        }
        return result;
    }

    private float EvalFadeCurve(float t)
    {
        if (fadeCurve == null) return 1f - t; // 簡易な直線フェード
        // Clamped so a curve that overshoots cannot push the pulse strength outside 0..1.
        float v = fadeCurve.Evaluate(t);
        if (v < 0f) v = 0f; else if (v > 1f) v = 1f;
        return v;
    }

    private void TryStopLoop()
    {
        if (optionalHandHapticLoop == null) return;

        // 名前空間の依存を避けるため、リフレクションで StopAllLoops() を呼ぶ
        try
        {
            // The lookup is by name only. A missing method does nothing, while overloads or a
            // method that needs arguments throw; the catch turns that into a warning shown only
            // with enableDebugLogs on.
            var mi = optionalHandHapticLoop.GetType().GetMethod("StopAllLoops",
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic);

            if (mi != null)
            {
                mi.Invoke(optionalHandHapticLoop, null);
                Log("StopAllLoops invoked on HandHapticLoop");
            }
        }
        catch (System.Exception ex)
        {
            Warn("TryStopLoop 例外: " + ex.Message);
        }
    }

    // =========================================================
    // デバッグ用ショートカット（ハンドルから直接操作したい場合）
    // =========================================================

    [ContextMenu("Debug/Set Slider 1.0 & Drive")]
    private void DebugSetSliderMaxAndDrive()
    {
        // Enabling first may already restart the drive from the stored value; the following
        // SetSliderValue then sets the value that drive reads.
        SetSliderDriveEnabled(true);
        SetSliderValue(1f);
    }

    [ContextMenu("Debug/Set Slider 0.5 & Drive")]
    private void DebugSetSliderHalfAndDrive()
    {
        SetSliderDriveEnabled(true);
        SetSliderValue(0.5f);
    }

    [ContextMenu("Debug/Stop Slider Drive")]
    private void DebugStopSliderDrive()
    {
        StopSliderDrive();
    }

    [ContextMenu("Debug/Start Normal Fade (from Slider)")]
    private void DebugStartNormalFade()
    {
        StartFadeFromCurrent();
    }

    [ContextMenu("Debug/Start Slow Fade (from Slider)")]
    private void DebugStartSlowFade()
    {
        StartSlowFade();
    }

    [ContextMenu("Debug/Stop Fade")]
    private void DebugStopFade()
    {
        StopFade();
    }

    // =========================================================
    // ログ
    // =========================================================

    private void Log(string msg)
    {
        if (enableDebugLogs) Debug.Log("[HandHapticFadeController] " + msg, this);
    }

    private void Warn(string msg)
    {
        if (enableDebugLogs) Debug.LogWarning("[HandHapticFadeController] " + msg, this);
    }
}
