/*
 * Fades the alpha of a list of lilToon and URP/Lit materials from 1 to 0, fires an event, waits,
 * then fades from a chosen start alpha back up to 1 and fires a completion event. Awake sorts each
 * material into a kind by shader name and stores its original colours and URP render state in a
 * cache array. StartFadeSequence primes the start and target alphas and enables the component.
 * Update then steps through the phases, and each fade step lerps alpha from the cached start and
 * target values. The component disables itself whenever it is idle, so Update runs only during a
 * sequence. StopAndRestore puts back the alpha and URP state captured in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public sealed class MaterialBatchAlphaFaderURPAndLilToon : MonoBehaviour
{
    [Serializable]
    private sealed class Target
    {
        [Tooltip("フェード対象の Material。共有マテリアル全体に影響させたくない場合は複製インスタンスを割り当ててください。")]
        public Material material;
    }

    [Header("★ フェード対象（lilToon と URP/Lit を混在登録OK）")]
    [SerializeField] private Target[] targets = Array.Empty<Target>();

    [Header("フェード時間（秒）")]
    [SerializeField, Min(0f), Tooltip("1→0 までの時間")]
    private float fadeOutDuration = 0.5f;

    [SerializeField, Min(0f), Tooltip("（任意開始α）→1.0 までの時間")]
    private float fadeInDuration = 0.5f;

    [SerializeField, Min(0f), Tooltip("フェードアウト完了イベント後の待機時間")]
    private float waitAfterEvent = 0.0f;

    [SerializeField, Tooltip("TimeScale無視（trueでTime.unscaledTime使用）")]
    private bool useUnscaledTime = true;

    // ===============================
    // フェードイン開始α（任意指定）
    // ===============================
    [Header("フェードイン開始α（任意指定）")]
    [SerializeField, Range(0f, 1f), Tooltip("フェードインの開始アルファ（この値から1.0へ遷移します）")]
    private float fadeInStartAlpha = 0f;

    [Header("URP/Lit オプション")]
    [SerializeField, Tooltip("フェード中だけURP/LitのSurfaceをTransparentに切り替え、完了後に復帰")]
    private bool forceTransparentDuringFade = true;

    [Header("デバッグ")]
    [SerializeField, Tooltip("デバッグログ出力（初期OFF）")]
    private bool enableDebugLogs = false;

    [Header("イベント（外部連携用）")]
    [Tooltip("フェードアウトが完了した瞬間に呼ばれます（この後 waitAfterEvent を挟んでフェードイン開始）")]
    public UnityEvent OnFadeOutComplete;

    [Tooltip("フェードアウト→イベント→フェードインまで全て完了したら呼ばれます")]
    public UnityEvent OnSequenceComplete;

    // ============ シェーダープロパティID ============
    private static readonly int ID_LIL_COLOR = Shader.PropertyToID("_Color");
    private static readonly int ID_LIL_COLOR2ND = Shader.PropertyToID("_Color2nd");
    private static readonly int ID_URP_BASECOLOR = Shader.PropertyToID("_BaseColor");
    /// <summary>
    /// The stored value is read back as an int, where 0 means Opaque and 1 means Transparent.
    /// </summary>
    private static readonly int ID_URP_SURFACE = Shader.PropertyToID("_Surface"); // 0=Opaque, 1=Transparent
    private static readonly int ID_URP_SRCBLEND = Shader.PropertyToID("_SrcBlend");
    private static readonly int ID_URP_DSTBLEND = Shader.PropertyToID("_DstBlend");
    private static readonly int ID_URP_ZWRITE = Shader.PropertyToID("_ZWrite");
    // =======================================================

    // URPキーワード（Transparent）
    private const string KW_URP_SURFACE_TRANSPARENT = "_SURFACE_TYPE_TRANSPARENT";

    private enum ShaderKind : byte { Unknown, LilToon, URPLit }

    /// <summary>
    /// Per-material snapshot filled in Awake. The original colours and render state are used only
    /// by the restore paths, while the start and target alphas are rewritten before each fade
    /// phase.
    /// </summary>
    private struct MatCache
    {
        public Material mat;
        public ShaderKind kind;

        // 色取得があるか
        public bool hasMain;   // _Color / _BaseColor
        /// <summary>
        /// This can only be true for lilToon materials; URP/Lit entries always set it to false.
        /// </summary>
        public bool hasSecond; // lilToon 専用

        // 元の色
        public Color mainOrig;
        public Color secondOrig;

        // 今回フェードで使う開始/目標α
        public float mainStartA, mainTargetA;
        public float secondStartA, secondTargetA; // lilToon 専用

        // URPフォース復帰用
        public int surfaceOrig;           // 0=Opaque, 1=Transparent
        public int renderQueueOrig;
        public bool hadTransparentKeyword;
        public float srcBlendOrig, dstBlendOrig, zWriteOrig;
    }

    /// <summary>
    /// Has the same length and order as targets. Entries whose material is null stay in the array
    /// and are skipped by every loop.
    /// </summary>
    private MatCache[] _mats = Array.Empty<MatCache>();

    /// <summary>
    /// Phases run in a fixed order: Idle, then FadingOut, EventWait and FadingIn, and back to Idle.
    /// </summary>
    private enum Phase : byte { Idle, FadingOut, EventWait, FadingIn }
    private Phase _phase = Phase.Idle;
    private float _phaseStartTime = 0f;
    private float _phaseDuration = 0f;
    /// <summary>
    /// This is an absolute time on the same clock as Now(), not a duration.
    /// </summary>
    private float _waitUntil = 0f;

    private void Awake()
    {
        // The component starts disabled so that Update does not run until StartFadeSequence turns
        // it on.
        enabled = false;

        // With no targets, _mats stays empty, and StartFadeSequence later refuses to run.
        if (targets == null || targets.Length == 0)
        {
            LogWarn("targets が空です。Material を1つ以上登録してください。");
            return;
        }

        int n = targets.Length;
        _mats = new MatCache[n];

        for (int i = 0; i < n; i++)
        {
            var t = targets[i];
            var m = t != null ? t.material : null;
            _mats[i].mat = m;
            _mats[i].kind = ShaderKind.Unknown;
            // A null material keeps kind Unknown, and so does any shader that matches neither name
            // test. Unknown entries are never faded or restored.
            if (m == null) continue;

            string shName = m.shader != null ? m.shader.name : "";
            // 種別判定
            if (IndexOfSafe(shName, "liltoon") >= 0 || IndexOfSafe(shName, "lilToon") >= 0)
            {
                _mats[i].kind = ShaderKind.LilToon;
            }
            else if (IndexOfSafe(shName, "Universal Render Pipeline/Lit") >= 0 ||
                     IndexOfSafe(shName, "URP/Lit") >= 0)
            {
                _mats[i].kind = ShaderKind.URPLit;
            }

            if (_mats[i].kind == ShaderKind.LilToon)
            {
                bool hasMain = m.HasProperty(ID_LIL_COLOR);     // "_Color"
                bool hasSecond = m.HasProperty(ID_LIL_COLOR2ND); // "_Color2nd"
                _mats[i].hasMain = hasMain;
                _mats[i].hasSecond = hasSecond;
                if (hasMain) _mats[i].mainOrig = m.GetColor(ID_LIL_COLOR);
                if (hasSecond) _mats[i].secondOrig = m.GetColor(ID_LIL_COLOR2ND);
            }
            else if (_mats[i].kind == ShaderKind.URPLit)
            {
                bool hasBase = m.HasProperty(ID_URP_BASECOLOR); // "_BaseColor"
                _mats[i].hasMain = hasBase;
                _mats[i].hasSecond = false;
                if (hasBase) _mats[i].mainOrig = m.GetColor(ID_URP_BASECOLOR);
                // The blend and ZWrite values are captured whether or not forcing is enabled,
                // because the restore branch of ForceURPLitTransparent writes them back.
                if (m.HasProperty(ID_URP_SRCBLEND)) _mats[i].srcBlendOrig = m.GetFloat(ID_URP_SRCBLEND);
                if (m.HasProperty(ID_URP_DSTBLEND)) _mats[i].dstBlendOrig = m.GetFloat(ID_URP_DSTBLEND);
                if (m.HasProperty(ID_URP_ZWRITE)) _mats[i].zWriteOrig = m.GetFloat(ID_URP_ZWRITE);

                // 強制Transparent用のオリジナル状態を保存
                if (forceTransparentDuringFade)
                {
                    if (m.HasProperty(ID_URP_SURFACE))
                        _mats[i].surfaceOrig = (int)m.GetFloat(ID_URP_SURFACE); // 0=Opaque,1=Transparent
                    _mats[i].renderQueueOrig = m.renderQueue;
                    _mats[i].hadTransparentKeyword = m.IsKeywordEnabled(KW_URP_SURFACE_TRANSPARENT);
                }
            }
        }
    }

    /// <summary>
    /// Entry point for starting a sequence. Calling it during a running sequence restarts the
    /// fade-out from alpha 1.
    /// </summary>
    public void StartFadeSequence()
    {
        if (_mats == null || _mats.Length == 0)
        {
            LogWarn("有効な対象がありません。targets を設定してください。");
            return;
        }

        // URPの場合のみ、必要に応じてTransparentへ切り替え
        if (forceTransparentDuringFade)
            ForceURPLitTransparent(toTransparent: true);

        // ★ 開始前にα=1で再固定（シーン再生成対策）
        int n = _mats.Length;
        // Forces alpha to 1 on every known colour, whatever its current value, and sets each
        // fade-out to go from 1 to 0.
        for (int i = 0; i < n; i++)
        {
            ref var c = ref _mats[i];
            var m = c.mat;
            if (m == null) continue;

            if (c.kind == ShaderKind.LilToon)
            {
                if (c.hasMain)
                {
                    var main = m.GetColor(ID_LIL_COLOR);
                    main.a = 1f;
                    m.SetColor(ID_LIL_COLOR, main);
                    _mats[i].mainStartA = 1f;
                    _mats[i].mainTargetA = 0f;
                }
                if (c.hasSecond)
                {
                    var second = m.GetColor(ID_LIL_COLOR2ND);
                    second.a = 1f;
                    m.SetColor(ID_LIL_COLOR2ND, second);
                    _mats[i].secondStartA = 1f;
                    _mats[i].secondTargetA = 0f;
                }
            }
            else if (c.kind == ShaderKind.URPLit)
            {
                if (c.hasMain)
                {
                    var main = m.GetColor(ID_URP_BASECOLOR);
                    main.a = 1f;
                    m.SetColor(ID_URP_BASECOLOR, main);
                    _mats[i].mainStartA = 1f;
                    _mats[i].mainTargetA = 0f; // URP/Lit は通常 Second なし
                }
            }
        }

        _phase = Phase.FadingOut;
        _phaseStartTime = Now();
        // A fadeOutDuration of 0 makes the first Update use t = 1 directly, which also avoids
        // dividing by zero.
        _phaseDuration = Mathf.Max(0f, fadeOutDuration);
        enabled = true;

        if (enableDebugLogs)
            Debug.Log("[MaterialBatchAlphaFaderURPAndLilToon] FadeOut(1→0) 開始");
    }

    /// <summary>
    /// Restores alpha from the values captured in Awake, not the values from the last
    /// StartFadeSequence, and cancels any running phase without firing either event.
    /// </summary>
    public void StopAndRestore()
    {
        RestoreOriginalAlpha();
        if (forceTransparentDuringFade) ForceURPLitTransparent(toTransparent: false);

        _phase = Phase.Idle;
        enabled = false;

        if (enableDebugLogs)
            Debug.Log("[MaterialBatchAlphaFaderURPAndLilToon] Stop & Restore 実行");
    }

    public void SetDebugLogs(bool enabledFlag) => enableDebugLogs = enabledFlag;

    // 任意：フェードイン開始αを外部から変更
    public void SetFadeInStartAlpha(float a)
    {
        // The new value is read in PrepareFadeInFromSpecifiedStart, so a change made before the
        // wait ends still applies to the coming fade-in.
        fadeInStartAlpha = Mathf.Clamp01(a);
    }

    private void Update()
    {
        // Idle here means a sequence just finished or was stopped; the component turns itself off
        // so Update stops running.
        if (_phase == Phase.Idle) { enabled = false; return; }

        float now = Now();

        if (_phase == Phase.FadingOut)
        {
            // Example: with a duration of 0.5 s and 0.25 s elapsed, t is 0.5, so a 1→0 fade writes
            // alpha 0.5.
            float t = _phaseDuration <= 0f ? 1f : Mathf.Clamp01((now - _phaseStartTime) / _phaseDuration);
            ApplyLerp(t);

            // The completion event fires once because the phase changes in the same step. The
            // event runs before _waitUntil is set, but this method still moves to EventWait
            // afterwards.
            if (t >= 1f)
            {
                SafeInvoke(OnFadeOutComplete);
                if (enableDebugLogs) Debug.Log("[MaterialBatchAlphaFaderURPAndLilToon] FadeOut 完了 → イベント発火");

                _phase = Phase.EventWait;
                _waitUntil = now + Mathf.Max(0f, waitAfterEvent);
            }
            return;
        }

        if (_phase == Phase.EventWait)
        {
            if (now >= _waitUntil)
            {
                // At this point the colours are at alpha 0, so they jump straight to the chosen
                // start alpha before the fade-in timing begins.
                PrepareFadeInFromSpecifiedStart(); // ★ 開始αを指定値に固定
                _phase = Phase.FadingIn;
                _phaseStartTime = now;
                _phaseDuration = Mathf.Max(0f, fadeInDuration);

                if (enableDebugLogs) Debug.Log("[MaterialBatchAlphaFaderURPAndLilToon] FadeIn（指定開始α→1.0）開始");
            }
            return;
        }

        if (_phase == Phase.FadingIn)
        {
            float t = _phaseDuration <= 0f ? 1f : Mathf.Clamp01((now - _phaseStartTime) / _phaseDuration);
            ApplyLerp(t);

            if (t >= 1f)
            {
                // The phase is cleared and the URP state restored before OnSequenceComplete runs,
                // so a listener can safely call StartFadeSequence again.
                _phase = Phase.Idle;
                enabled = false;

                if (forceTransparentDuringFade) ForceURPLitTransparent(toTransparent: false);

                SafeInvoke(OnSequenceComplete);
                if (enableDebugLogs) Debug.Log("[MaterialBatchAlphaFaderURPAndLilToon] シーケンス完了（全て1.0に到達）");
            }
        }
    }

    // ====== フェードイン準備時に開始αを指定値にする ======
    private void PrepareFadeInFromSpecifiedStart()
    {
        // Writes the start alpha on every known colour and sets the target to 1. For example, a
        // start of 0.2 with t = 0.5 gives alpha 0.6 in ApplyLerp.
        float startA = Mathf.Clamp01(fadeInStartAlpha);
        int n = _mats.Length;
        for (int i = 0; i < n; i++)
        {
            ref var c = ref _mats[i];
            var m = c.mat;
            if (m == null) continue;

            if (c.kind == ShaderKind.LilToon)
            {
                if (c.hasMain)
                {
                    var main = m.GetColor(ID_LIL_COLOR);
                    main.a = startA;
                    m.SetColor(ID_LIL_COLOR, main);
                    _mats[i].mainStartA = startA;
                    _mats[i].mainTargetA = 1f;
                }
                if (c.hasSecond)
                {
                    var second = m.GetColor(ID_LIL_COLOR2ND);
                    second.a = startA;
                    m.SetColor(ID_LIL_COLOR2ND, second);
                    _mats[i].secondStartA = startA;
                    _mats[i].secondTargetA = 1f;
                }
            }
            else if (c.kind == ShaderKind.URPLit)
            {
                if (c.hasMain)
                {
                    var main = m.GetColor(ID_URP_BASECOLOR);
                    main.a = startA;
                    m.SetColor(ID_URP_BASECOLOR, main);
                    _mats[i].mainStartA = startA;
                    _mats[i].mainTargetA = 1f;
                }
            }
        }
    }
    // ===============================================================

    private void ApplyLerp(float t01)
    {
        // Reads each colour on every step and replaces only its alpha, so RGB changes made
        // elsewhere during the fade are kept.
        int n = _mats.Length;
        for (int i = 0; i < n; i++)
        {
            ref var c = ref _mats[i];
            var m = c.mat;
            if (m == null) continue;

            if (c.kind == ShaderKind.LilToon)
            {
                if (c.hasMain)
                {
                    float a = Mathf.Lerp(c.mainStartA, c.mainTargetA, t01);
                    var col = m.GetColor(ID_LIL_COLOR);
                    col.a = a;
                    m.SetColor(ID_LIL_COLOR, col);
                }
                if (c.hasSecond)
                {
                    float a = Mathf.Lerp(c.secondStartA, c.secondTargetA, t01);
                    var col = m.GetColor(ID_LIL_COLOR2ND);
                    col.a = a;
                    m.SetColor(ID_LIL_COLOR2ND, col);
                }
            }
            else if (c.kind == ShaderKind.URPLit)
            {
                if (c.hasMain)
                {
                    float a = Mathf.Lerp(c.mainStartA, c.mainTargetA, t01);
                    var col = m.GetColor(ID_URP_BASECOLOR);
                    col.a = a;
                    m.SetColor(ID_URP_BASECOLOR, col);
                }
            }
        }
    }

    /// <summary>
    /// Only alpha is restored from the snapshot; the RGB values currently on the material are left
    /// as they are.
    /// </summary>
    private void RestoreOriginalAlpha()
    {
        int n = _mats.Length;
        for (int i = 0; i < n; i++)
        {
            ref var c = ref _mats[i];
            var m = c.mat;
            if (m == null) continue;

            if (c.kind == ShaderKind.LilToon)
            {
                if (c.hasMain)
                {
                    var col = m.GetColor(ID_LIL_COLOR);
                    col.a = c.mainOrig.a;
                    m.SetColor(ID_LIL_COLOR, col);
                }
                if (c.hasSecond)
                {
                    var col = m.GetColor(ID_LIL_COLOR2ND);
                    col.a = c.secondOrig.a;
                    m.SetColor(ID_LIL_COLOR2ND, col);
                }
            }
            else if (c.kind == ShaderKind.URPLit)
            {
                if (c.hasMain)
                {
                    var col = m.GetColor(ID_URP_BASECOLOR);
                    col.a = c.mainOrig.a;
                    m.SetColor(ID_URP_BASECOLOR, col);
                }
            }
        }
    }

    /// <summary>
    /// Touches only URP/Lit entries. With true it switches them to transparent blending, and with
    /// false it writes back the state captured in Awake.
    /// </summary>
    private void ForceURPLitTransparent(bool toTransparent)
    {
        int n = _mats.Length;
        for (int i = 0; i < n; i++)
        {
            ref var c = ref _mats[i];
            var m = c.mat;
            if (m == null || c.kind != ShaderKind.URPLit) continue;

            if (toTransparent)
            {
                if (m.HasProperty(ID_URP_SURFACE))
                    m.SetFloat(ID_URP_SURFACE, 1f); // Transparent

                m.EnableKeyword(KW_URP_SURFACE_TRANSPARENT);

                // The queue, blend and depth write are switched to transparent settings while fading.
                m.renderQueue = 3000;        // Unity Transparent 既定
                if (m.HasProperty(ID_URP_SRCBLEND)) m.SetFloat(ID_URP_SRCBLEND, (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
                if (m.HasProperty(ID_URP_DSTBLEND)) m.SetFloat(ID_URP_DSTBLEND, (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                // Turning off depth writes stops a faded surface from hiding objects behind it.
                if (m.HasProperty(ID_URP_ZWRITE)) m.SetFloat(ID_URP_ZWRITE, 0f);
            }
            else
            {
                if (m.HasProperty(ID_URP_SURFACE))
                    m.SetFloat(ID_URP_SURFACE, c.surfaceOrig);

                if (c.hadTransparentKeyword) m.EnableKeyword(KW_URP_SURFACE_TRANSPARENT);
                else m.DisableKeyword(KW_URP_SURFACE_TRANSPARENT);

                // A stored queue of 0 is treated as "not captured", and -1 tells Unity to use the
                // shader's own queue.
                if (c.renderQueueOrig != 0) m.renderQueue = c.renderQueueOrig;
                else m.renderQueue = -1;
                if (m.HasProperty(ID_URP_SRCBLEND)) m.SetFloat(ID_URP_SRCBLEND, c.srcBlendOrig);
                if (m.HasProperty(ID_URP_DSTBLEND)) m.SetFloat(ID_URP_DSTBLEND, c.dstBlendOrig);
                if (m.HasProperty(ID_URP_ZWRITE)) m.SetFloat(ID_URP_ZWRITE, c.zWriteOrig);
            }

            _mats[i] = c;
        }
    }

    /// <summary>
    /// Unscaled time keeps fades running while Time.timeScale is 0.
    /// </summary>
    private float Now() => useUnscaledTime ? Time.unscaledTime : Time.time;

    private void SafeInvoke(UnityEvent ev)
    {
        if (ev != null) ev.Invoke();
    }

    // 文字列からインデックス（無ければ -1）
    private static int IndexOfSafe(string src, string value)
    {
        // An empty or null shader name returns -1, so such materials stay Unknown.
        if (string.IsNullOrEmpty(src) || string.IsNullOrEmpty(value)) return -1;
        return src.IndexOf(value, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Warnings are printed only when enableDebugLogs is on, which includes the empty-targets
    /// warning from Awake.
    /// </summary>
    private void LogWarn(string msg)
    {
        if (enableDebugLogs) Debug.LogWarning("[MaterialBatchAlphaFaderURPAndLilToon] " + msg);
    }
}
