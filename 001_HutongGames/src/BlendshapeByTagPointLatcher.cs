/*
 * Polls a MultiTagOverlapPointAccumulatorSimple for each mapping's tag point and converts it to a
 * weight in 0..maxBlendValue. The weight is written to a SkinnedMeshRenderer blend shape only when
 * it exceeds the value already latched, so evaluation never lowers a shape. Update throttles
 * EvaluateCore by evaluateInterval. Awake locates a source accumulator, sanitizes the mappings and
 * evaluates once. The reset and force-set methods are the only paths that lower a latched value,
 * and they pass forceNotify.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// MultiTagOverlapPointAccumulatorSimple の「タグ別加算ポイント」を
/// “ポーリング”して、増えたときだけ反映する（加算のみのラッチで保持）BlendShape値へ変換して反映する。
/// 量子化や内部のポイント再加算は行わず、BlendShape反映（＋通知）だけを行う。
/// </summary>
[DefaultExecutionOrder(-45)]
public class BlendshapeByTagPointLatcher : MonoBehaviour
{
    /// <summary>
    /// Per-tag conversion settings, together with the runtime latch state that EvaluateCore reads
    /// and updates.
    /// </summary>
    [Serializable]
    public class Mapping
    {
        [Header("参照タグ")]
        [Tooltip("MultiTagOverlapPointAccumulatorSimple.tagConfigs[].targetTag と一致させてください")]
        public string targetTag = "Target";

        [Header("出力先（BlendShape）")]
        [Tooltip("値を書き込む SkinnedMeshRenderer")]
        public SkinnedMeshRenderer skinnedMesh;
        [Tooltip("書き込む BlendShape のインデックス（0..）")]
        public int blendShapeIndex = 0;

        [Header("変換設定")]
        [Tooltip("true: current/maxで正規化  false: point/scaleMax でスケール")]
        public bool useNormalized = true;
        [Min(0.0001f)]
        [Tooltip("useNormalized=false のときに使用。point/scaleMax=1.0 として扱います")]
        public float scaleMax = 100f;
        [Range(0f, 200f)]
        [Tooltip("最終的な出力の上限（通常は100）")]
        public float maxBlendValue = 100f;

        [Header("通知（任意）")]
        [Tooltip("BlendShape値が更新されたとき、現在の値(0..maxBlendValue)を通知")]
        public UnityEvent<float> onBlendValueChanged;

        // ---------------- 状態（ラッチ） ----------------
        [HideInInspector] public float latchedBlend = 0f;
        /// <summary>
        /// A negative value means no reading has been taken yet, which forces the first evaluation
        /// through the change test.
        /// </summary>
        [HideInInspector] public float lastPoint    = -1f; // 差分検出だけに使用（量子化はしない）
        [HideInInspector] public bool  initialized  = false;
    }

    [Header("参照元アキュムレータ")]
    [SerializeField] private MultiTagOverlapPointAccumulatorSimple sourceAccumulator;

    [Header("ポーリング設定")]
    [Tooltip("Evaluate間隔（秒）。0で毎フレーム。例: 0.05 = 20Hz程度")]
    [SerializeField] [Min(0f)] private float evaluateInterval = 0.02f;

    [Header("マッピング（複数可）")]
    [SerializeField] private Mapping[] mappings = Array.Empty<Mapping>();

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    [Header("デバッグ操作（UnityEvent/コンテキストメニュー）")]
    [Tooltip("コンテキストメニュー有効化（メニューは表示されますが、OFF時は即return）")]
    [SerializeField] private bool enableDebugContextMenu = true;

    // ================== Unity ==================
    void Awake()
    {
        if (sourceAccumulator == null)
        {
            // Lookup order is parent chain (which includes this object), then this object, then
            // the first active instance found in the scene.
            sourceAccumulator = GetComponentInParent<MultiTagOverlapPointAccumulatorSimple>();
            if (sourceAccumulator == null)
                sourceAccumulator = GetComponent<MultiTagOverlapPointAccumulatorSimple>();
            if (sourceAccumulator == null)
            {
                var all = FindObjectsOfType<MultiTagOverlapPointAccumulatorSimple>(false);
                if (all != null && all.Length > 0) sourceAccumulator = all[0];
            }
        }

        if (mappings != null)
        {
            for (int i = 0; i < mappings.Length; i++)
            {
                var m = mappings[i];
                if (m == null) continue;
                if (m.maxBlendValue < 0f) m.maxBlendValue = 0f;
                if (m.scaleMax < 0.0001f) m.scaleMax = 0.0001f;
                // lastPoint is cleared so the first evaluation is processed, while the serialized
                // latchedBlend is kept, only clamped into range.
                m.lastPoint = -1f;
                m.latchedBlend = Mathf.Clamp(m.latchedBlend, 0f, m.maxBlendValue);
                m.initialized = true;
            }
        }

        // This initial pass applies any current points immediately rather than waiting for the
        // first Update.
        EvaluateOnce(); // 初期反映
    }

    void OnValidate()
    {
        // Sanitizing runs only in edit mode, so play-mode inspector edits are left as entered.
        if (!Application.isPlaying && mappings != null)
        {
            for (int i = 0; i < mappings.Length; i++)
            {
                var m = mappings[i];
                if (m == null) continue;
                if (m.scaleMax < 0.0001f) m.scaleMax = 0.0001f;
                if (m.maxBlendValue < 0f) m.maxBlendValue = 0f;
                if (m.blendShapeIndex < 0) m.blendShapeIndex = 0;
            }
        }
    }

    void Update()
    {
        if (evaluateInterval > 0f)
        {
            // _nextEvalTime starts at zero, so the first Update evaluates. After that, with an
            // interval of 0.02, evaluation runs at most about 50 times a second.
            if (Time.time < _nextEvalTime) 
                return;
            _nextEvalTime = Time.time + evaluateInterval;
        }
        EvaluateCore();
    }

    // ================== Public API ==================
    /// <summary>手動で即評価（Update間隔無視）。</summary>
    public void EvaluateOnce()
    {
        EvaluateCore();
    }

    /// <summary>全マッピングをラッチ解除（BlendShapeを0へ）。</summary>
    public void ResetAllLatched()
    {
        if (mappings == null) return;
        for (int i = 0; i < mappings.Length; i++)
        {
            var m = mappings[i];
            if (m == null) continue;
            m.latchedBlend = 0f;
            // Setting the latch back to zero lets the next evaluation raise the shape again from
            // any positive point value.
            ApplyBlendshape(m, m.latchedBlend, forceNotify: true);
        }
        DebugLog("[Reset] All latched blend values -> 0");
    }

    /// <summary>特定マッピングのラッチ解除（BlendShapeを0へ）。</summary>
    public void ResetLatchedByIndex(int index)
    {
        if (mappings == null) return;
        if (index < 0 || index >= mappings.Length) return;
        var m = mappings[index];
        if (m == null) return;
        m.latchedBlend = 0f;
        ApplyBlendshape(m, m.latchedBlend, forceNotify: true);
        DebugLog($"[Reset] Mapping[{index}] latched -> 0");
    }

    /// <summary>デバッグ用に、特定マッピングの latchedBlend を直接セット。</summary>
    public void ForceSetBlendValueByIndex(int index, float value)
    {
        if (mappings == null) return;
        if (index < 0 || index >= mappings.Length) return;
        var m = mappings[index];
        if (m == null) return;
        // Clamping keeps a forced value inside 0..maxBlendValue, matching what ApplyBlendshape
        // would write.
        float clamped = Mathf.Clamp(value, 0f, m.maxBlendValue);
        m.latchedBlend = clamped;
        ApplyBlendshape(m, clamped, forceNotify: true);
        DebugLog($"[ForceSet] Mapping[{index}] -> {clamped}");
    }

    /// <summary>参照アキュムレータを差し替え。</summary>
    public void SetSourceAccumulator(MultiTagOverlapPointAccumulatorSimple acc)
    {
        sourceAccumulator = acc;
        DebugLog("[Source] Accumulator set from API");
        EvaluateOnce();
    }

    // ================== UnityEvent 向けメニュー ==================
    [ContextMenu("Debug/Evaluate Once")]
    private void Ctx_EvaluateOnce() { if (!enableDebugContextMenu) return; EvaluateOnce(); }

    [ContextMenu("Debug/Reset All Latched")]
    private void Ctx_ResetAll() { if (!enableDebugContextMenu) return; ResetAllLatched(); }

    // ================== Core ==================
    float _nextEvalTime;

    private void EvaluateCore()
    {
        // Without a source or a mappings array nothing happens, and the latched values stay as
        // they are.
        if (sourceAccumulator == null || mappings == null) return;

        for (int i = 0; i < mappings.Length; i++)
        {
            var m = mappings[i];
            if (m == null) continue;

            // 1) 量子化なしで取得
            float raw = sourceAccumulator.GetCurrentPoint(m.targetTag);
            // Negative points are treated as zero, so they can never produce a negative weight.
            if (raw < 0f) raw = 0f;

            // 2) 差分検出だけ（丸めない）
            bool changed = (m.lastPoint < 0f) || !Mathf.Approximately(raw, m.lastPoint);
            // An unchanged point skips the mapping entirely, including the normalization and the
            // lastPoint update.
            if (!changed) continue;

            // 3) 正規化 → 0..maxBlendValue
            float intensity01;
            if (m.useNormalized)
            {
                float max = sourceAccumulator.GetMaxPoint(m.targetTag);
                // In normalized mode, for example, raw 30 with max 60 gives 0.5, which becomes a
                // weight of 50 at maxBlendValue 100. A non-positive max yields 0.
                intensity01 = (max > 0f ? raw / max : 0f);
            }
            else
            {
                // In scaled mode, for example, raw 250 with scaleMax 100 gives 2.5, which clamps
                // to 1 and so to the full maxBlendValue.
                float ratio01 = raw / m.scaleMax;
                if (ratio01 < 0f) ratio01 = 0f;
                if (ratio01 > 1f) ratio01 = 1f;
                intensity01 = ratio01;
            }

            float candidate = intensity01 * m.maxBlendValue;

            // 4) 加算のみラッチ（増えたときだけ反映）
            if (candidate > m.latchedBlend)
            {
                m.latchedBlend = candidate;
                ApplyBlendshape(m, m.latchedBlend, forceNotify: false);
            }

            // 差分検出だけ更新
            m.lastPoint = raw;
        }
    }

    private void ApplyBlendshape(Mapping m, float value, bool forceNotify)
    {
        // 0..maxBlendValue にクランプ
        float clamped = Mathf.Clamp(value, 0f, m.maxBlendValue);

        // Without a renderer assigned, the weight is not written, but the event and the log still
        // run.
        if (m.skinnedMesh != null && m.blendShapeIndex >= 0)
            m.skinnedMesh.SetBlendShapeWeight(m.blendShapeIndex, clamped);

        // The listener receives the clamped weight, not the raw point value.
        if (forceNotify || m.onBlendValueChanged != null)
            m.onBlendValueChanged?.Invoke(clamped);

        DebugLog($"[Apply] Tag='{m.targetTag}' -> BlendShape[{m.blendShapeIndex}] = {clamped:0.###}");
    }

    private void DebugLog(string msg)
    {
        // Output goes to the Unity console only while enableDebugLog is on.
        if (enableDebugLog) Debug.Log($"[{nameof(BlendshapeByTagPointLatcher)}] {msg}", this);
    }
}
