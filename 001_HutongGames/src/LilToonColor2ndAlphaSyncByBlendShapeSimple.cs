/*
 * Drives the alpha of one colour property (default _Color2nd) on a material from the weight of a
 * named blend shape on a SkinnedMeshRenderer. Awake caches the shader property ID and the
 * blend-shape index and applies once; Update then re-evaluates, throttled by evaluateInterval.
 * EvaluateCore normalises the weight, lerps between minAlpha and maxAlpha and hands the result to
 * ApplyAlphaToMaterial. That method writes only when the alpha changed and can notify
 * onAlphaApplied. In oneWayMode the applied value latches at its highest until ResetLatched; the
 * public setters refresh cached state before an optional forced evaluation.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// SkinnedMeshRendererのBlendShape（例: "Key"）のウェイト（0～100）を
/// 監視して、lilToonの『メインカラー2nd』のA（アルファ）値だけ制御するシンプル版。
/// 
/// 目的:
///   BlendShape を外部から操作（例: Animator で "Key" を 0～100 へ設定）。
///   本スクリプトは、その "Key" のウェイトを正規化して _Color2nd の Alpha に反映する。
/// 
/// 使い方:
/// 1) targetSkinnedMesh に "Key" を持つ SkinnedMeshRenderer を指定
/// 2) lilToonMaterial に lilToon の Material を指定
/// 3) lilToonColor2ndProperty に "_Color2nd" を指定（通常はこのままでOK）
/// 4) minAlpha, maxAlpha, oneWayMode はお好みで
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(-45)] // Animator等の後に評価したい場合は適宜上下調整
public class LilToonColor2ndAlphaSyncByBlendShapeSimple : MonoBehaviour
{
    [Header("対象SkinnedMeshRenderer（BlendShapeを持つ）")]
    [SerializeField]
    private SkinnedMeshRenderer targetSkinnedMesh;

    [Header("監視するBlendShape名（空欄不可）")]
    [SerializeField]
    private string blendShapeName = "Key";

    [Header("同期するlilToonマテリアル")]
    [SerializeField]
    private Material lilToonMaterial;

    [Header("lilToon『メインカラー2nd』のプロパティ名")]
    [SerializeField]
    private string lilToonColor2ndProperty = "_Color2nd";

    [Header("透明度（Alpha）の最小値～最大値")]
    [Range(0f, 1f)]
    public float minAlpha = 0f;

    [Range(0f, 1f)]
    public float maxAlpha = 1f;

    [Header("一度上がった値は下がらない（最大値ヒストリー式）")]
    [SerializeField]
    private bool oneWayMode = true;

    /// <summary>
    /// At 0 the component evaluates every frame; otherwise it evaluates at most once per interval
    /// of Time.time.
    /// </summary>
    [Header("更新間隔（秒） 0で毎フレーム")]
    [SerializeField, Min(0f)]
    private float evaluateInterval = 0.02f;

    /// <summary>
    /// Zero or less means the weight is divided by 100.
    /// </summary>
    [Header("BlendShape正規化用の任意MAX（0で100として扱う）")]
    [Tooltip("通常はUnityのBlendShapeは0..100。100以外の最大値で正規化したい場合のみ指定。")]
    [SerializeField, Min(0f)]
    private float overrideMaxWeight = 0f;

    /// <summary>
    /// Invoked on every apply call, even when the material already held that alpha.
    /// </summary>
    [Header("通知（任意）: 反映されたAlpha値(0..1)")]
    [SerializeField]
    private UnityEvent<float> onAlphaApplied;

    [Header("デバッグ")]
    [SerializeField]
    private bool enableDebugLog = false;

    // 内部
    private int _propId = -1;
    /// <summary>
    /// -1 means unresolved; EvaluateCore retries the lookup on each evaluation while it stays -1.
    /// </summary>
    private int _blendShapeIndex = -1;
    /// <summary>
    /// The latch used by oneWayMode, and the value re-sent by ForceApplyNow.
    /// </summary>
    private float _lastAppliedAlpha = 0f;
    private float _nextEvalTime = 0f;
    /// <summary>
    /// Each warning is logged once. The flag is reset by ResolveBlendShapeIndex or
    /// SetMaterialAndProperty, so a new setting can warn again.
    /// </summary>
    private bool _warnedMissingProperty = false;
    private bool _warnedMissingBlendShape = false;

    private void Reset()
    {
        if (targetSkinnedMesh == null)
        {
            targetSkinnedMesh = GetComponentInChildren<SkinnedMeshRenderer>();
        }
    }

    private void Awake()
    {
        CachePropertyId();
        ResolveBlendShapeIndex();
        // Forced so the material and listeners get the starting value even when it matches the
        // stored 0.
        EvaluateCore(forceApplyIfUnchanged: true);
    }

    private void OnValidate()
    {
        // Only corrects settings in edit mode. A maxAlpha below minAlpha is raised to it.
        if (!Application.isPlaying)
        {
            CachePropertyId();
            if (maxAlpha < minAlpha) maxAlpha = minAlpha;
            if (overrideMaxWeight < 0f) overrideMaxWeight = 0f;
            ResolveBlendShapeIndex();
        }
    }

    private void Update()
    {
        if (evaluateInterval > 0f)
        {
            // Example: with an interval of 0.02 and an evaluation at time 1.00, the next one runs
            // at the first frame where Time.time is 1.02 or later.
            if (Time.time < _nextEvalTime) return;
            _nextEvalTime = Time.time + evaluateInterval;
        }
        EvaluateCore(forceApplyIfUnchanged: false);
    }

    /// <summary>
    /// 1回評価して反映（外部からも呼び出し可）
    /// </summary>
    public void EvaluateOnce()
    {
        EvaluateCore(forceApplyIfUnchanged: false);
    }

    /// <summary>
    /// 保持しているアルファ値を0に戻して即反映（oneWayModeのラッチ解除用）
    /// </summary>
    public void ResetLatched()
    {
        _lastAppliedAlpha = 0f;
        // Writes 0 regardless of minAlpha. In oneWayMode the next evaluation raises the alpha
        // again if the computed value is above 0.
        ApplyAlphaToMaterial(_lastAppliedAlpha, invokeEvent: true);
        DebugLog("[ResetLatched] alpha=0");
    }

    // ========== パブリックAPI ==========
    public void SetBlendShapeName(string newName, bool evaluateNow = true)
    {
        if (!string.IsNullOrEmpty(newName))
        {
            blendShapeName = newName;
            ResolveBlendShapeIndex();
            if (evaluateNow) EvaluateCore(forceApplyIfUnchanged: true);
        }
    }

    public void SetMaterialAndProperty(Material mat, string property = "_Color2nd", bool evaluateNow = true)
    {
        lilToonMaterial = mat;
        // An empty property name falls back to _Color2nd.
        lilToonColor2ndProperty = string.IsNullOrEmpty(property) ? "_Color2nd" : property;
        CachePropertyId();
        _warnedMissingProperty = false;
        if (evaluateNow) EvaluateCore(forceApplyIfUnchanged: true);
    }

    public void SetOverrideMaxWeight(float maxWeight, bool evaluateNow = true)
    {
        // A value of zero or less stores 0, which EvaluateCore treats as 100.
        overrideMaxWeight = (maxWeight > 0f) ? maxWeight : 0f;
        if (evaluateNow) EvaluateCore(forceApplyIfUnchanged: true);
    }

    public void ForceApplyNow()
    {
        ApplyAlphaToMaterial(_lastAppliedAlpha, invokeEvent: true);
        DebugLog($"[ForceApplyNow] alpha={_lastAppliedAlpha:0.###}");
    }

    // ========== 内部処理 ==========
    private void CachePropertyId()
    {
        // -1 marks an empty name, and ApplyAlphaToMaterial then falls back to name-based calls.
        _propId = !string.IsNullOrEmpty(lilToonColor2ndProperty) ? Shader.PropertyToID(lilToonColor2ndProperty) : -1;
    }

    private void ResolveBlendShapeIndex()
    {
        _blendShapeIndex = -1;
        // The warning flag is cleared so a newly missing blend shape can log again.
        _warnedMissingBlendShape = false;

        if (targetSkinnedMesh == null) return;
        if (string.IsNullOrEmpty(blendShapeName)) return;

        var mesh = targetSkinnedMesh.sharedMesh;
        if (mesh == null) return;

        // Meshに登録されているBlendShapeから名前解決
        int idx = mesh.GetBlendShapeIndex(blendShapeName);
        _blendShapeIndex = idx; // -1 の場合あり（未登録）
    }

    private void EvaluateCore(bool forceApplyIfUnchanged)
    {
        if (targetSkinnedMesh == null || lilToonMaterial == null) return;
        if (string.IsNullOrEmpty(blendShapeName) || string.IsNullOrEmpty(lilToonColor2ndProperty)) return;

        // The lookup is retried here so that a mesh or name that becomes valid later is picked up.
        if (_blendShapeIndex < 0)
        {
            ResolveBlendShapeIndex();
            if (_blendShapeIndex < 0)
            {
                if (!_warnedMissingBlendShape && enableDebugLog)
                {
                    Debug.LogWarning($"[BSync] BlendShape '{blendShapeName}' が見つかりません（Renderer: {targetSkinnedMesh.name}）", this);
                    _warnedMissingBlendShape = true;
                }
                return;
            }
        }

        float w = targetSkinnedMesh.GetBlendShapeWeight(_blendShapeIndex); // 通常 0..100
        float maxW = overrideMaxWeight > 0f ? overrideMaxWeight : 100f;
        // Example: a weight of 50 with no override gives t = 0.5, and with minAlpha 0 and maxAlpha
        // 0.8 the alpha is 0.4. Weights above the maximum clamp to maxAlpha.
        float t = (maxW > 0f) ? Mathf.Clamp01(w / maxW) : 0f;

        float newAlpha = Mathf.Lerp(minAlpha, maxAlpha, t);

        if (oneWayMode)
        {
            // Only a rise updates the latch; a lower value is ignored unless the call forces a
            // re-apply of the latched value.
            if (newAlpha > _lastAppliedAlpha)
            {
                _lastAppliedAlpha = newAlpha;
                ApplyAlphaToMaterial(_lastAppliedAlpha, invokeEvent: true);
            }
            else if (forceApplyIfUnchanged)
            {
                ApplyAlphaToMaterial(_lastAppliedAlpha, invokeEvent: true);
            }
        }
        else
        {
            // Approximately keeps float noise from writing and firing the event every frame.
            if (!Mathf.Approximately(newAlpha, _lastAppliedAlpha) || forceApplyIfUnchanged)
            {
                _lastAppliedAlpha = newAlpha;
                ApplyAlphaToMaterial(_lastAppliedAlpha, invokeEvent: true);
            }
        }
    }

    private void ApplyAlphaToMaterial(float alpha01, bool invokeEvent)
    {
        if (lilToonMaterial == null) return;

        // The cached ID is used when available and the property name otherwise.
        if (!(_propId != -1 ? lilToonMaterial.HasProperty(_propId) : lilToonMaterial.HasProperty(lilToonColor2ndProperty)))
        {
            if (enableDebugLog && !_warnedMissingProperty)
            {
                Debug.LogWarning($"[BSync] 指定プロパティ '{lilToonColor2ndProperty}' がマテリアル '{lilToonMaterial.name}' に存在しません", this);
                _warnedMissingProperty = true;
            }
            return;
        }

        Color c = _propId != -1 ? lilToonMaterial.GetColor(_propId) : lilToonMaterial.GetColor(lilToonColor2ndProperty);
        // The material is written only when its alpha differs, but the event below still fires.
        if (!Mathf.Approximately(c.a, alpha01))
        {
            c.a = alpha01;
            if (_propId != -1) lilToonMaterial.SetColor(_propId, c);
            else lilToonMaterial.SetColor(lilToonColor2ndProperty, c);

            if (enableDebugLog)
                Debug.Log($"[BSync] {lilToonMaterial.name}.{lilToonColor2ndProperty}.a = {alpha01:0.###}", this);
        }

        if (invokeEvent && onAlphaApplied != null)
        {
            onAlphaApplied.Invoke(alpha01);
        }
    }

    // ========== コンテキストメニュー ==========
    [ContextMenu("Debug/Evaluate Once")]
    private void Ctx_EvaluateOnce() => EvaluateOnce();

    [ContextMenu("Debug/Reset Latched -> 0")]
    private void Ctx_ResetLatched() => ResetLatched();

    [ContextMenu("Debug/Force Apply Now")]
    private void Ctx_ForceApply() => ForceApplyNow();

    private void DebugLog(string msg)
    {
        if (enableDebugLog) Debug.Log("[LilToonColor2ndAlphaSyncByBlendShapeSimple] " + msg, this);
    }
}
