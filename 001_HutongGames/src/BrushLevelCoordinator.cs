/*
 * Each frame this component finds which of the accumulator's tag configs the brush is touching,
 * compares the brush level with each touched tag's body level, and picks multipliers from that
 * comparison. It writes the scaled point rate back into the shared tag configs, advances or decays
 * its own awaken gauge, and switches particle sets when the dominant relation changes. Per-tag
 * arrays are built by RebuildCaches and are index-aligned with accumulator.tagConfigs. Update's
 * order is fixed: check the caches, find contacts, choose the multipliers, write the rates, then
 * update the gauge and finally the particles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 筆（Brush）レベルと被塗装側（身体）レベルの相対関係を評価し、
/// ・感度ポイント増加倍率
/// ・覚醒ゲージ増加/減衰
/// ・パーティクル状態
/// ・状態変化イベント
/// を実行順を明示して制御するコーディネータ。
/// </summary>
[DefaultExecutionOrder(-50)]
public class BrushLevelCoordinator : MonoBehaviour
{
    [Header("参照（必須）")]
    [SerializeField] private MultiTagOverlapPointAccumulator accumulator;

    [Header("レベル取得/マッピング")]
    [Tooltip("Awake/Start時に TagPointConfig.pointIncreaseRate をベースとしてキャッシュします")]
    [SerializeField] private bool cacheBaseRatesOnStart = true;

    [Tooltip("（推奨）Accu.TagPointConfig.requiredLevel を身体Lvとして利用")]
    [SerializeField] private bool useRequiredLevelFromAccumulator = true;

    [Header("手動レベルマップ（useRequiredLevelFromAccumulator=falseのとき使用）")]
    [SerializeField] private List<BodyLevelTag> manualBodyLevels = new List<BodyLevelTag>();

    [Header("接触検出（Accuと同じに設定推奨）")]
    [SerializeField] private float detectionRadius = 0.1f;
    [SerializeField] private LayerMask targetLayer;
    [Tooltip("NonAlloc用の最大想定コライダー数")]
    [SerializeField] private int maxColliders = 16;

    [Header("レベル差の倍率（Lv毎に任意設定可能）")]
    [SerializeField] private List<BodyLevelMultipliers> bodyLevelMultipliers = new List<BodyLevelMultipliers>
    {
        // 例: デフォルトで Lv1-3 をエントリ
        new BodyLevelMultipliers
        {
            bodyLevel = 1,
            lower  = new RelationMultipliers { pointMul = 0.5f, awakenMul = 0.25f }, // 筆 < 身体
            equal  = new RelationMultipliers { pointMul = 1.0f, awakenMul = 1.0f  }, // 筆 = 身体
            higher = new RelationMultipliers { pointMul = 3.0f, awakenMul = 5.0f  }  // 筆 > 身体
        },
        new BodyLevelMultipliers
        {
            bodyLevel = 2,
            lower  = new RelationMultipliers { pointMul = 0.5f, awakenMul = 0.25f },
            equal  = new RelationMultipliers { pointMul = 1.0f, awakenMul = 1.0f  },
            higher = new RelationMultipliers { pointMul = 3.0f, awakenMul = 5.0f  }
        },
        new BodyLevelMultipliers
        {
            bodyLevel = 3,
            lower  = new RelationMultipliers { pointMul = 0.5f, awakenMul = 0.25f },
            equal  = new RelationMultipliers { pointMul = 1.0f, awakenMul = 1.0f  },
            higher = new RelationMultipliers { pointMul = 3.0f, awakenMul = 5.0f  }
        }
    };

    [Header("未定義Lvのフォールバック倍率")]
    [SerializeField] private RelationMultipliers fallbackLower  = new RelationMultipliers { pointMul = 0.5f, awakenMul = 0.25f };
    [SerializeField] private RelationMultipliers fallbackEqual  = new RelationMultipliers { pointMul = 1.0f, awakenMul = 1.0f  };
    [SerializeField] private RelationMultipliers fallbackHigher = new RelationMultipliers { pointMul = 3.0f, awakenMul = 5.0f  };

    [Header("覚醒ゲージ（本クラスで管理）")]
    [Tooltip("触れている間の基本毎秒加算（倍率適用前）")]
    [SerializeField] private float awakenBaseIncreaseRate = 10f;
    [Tooltip("離れている間の毎秒減衰（0なら減衰なし）")]
    [SerializeField] private float awakenBaseDecayRate = 0f;
    [Tooltip("離れてから何秒後に減衰開始")]
    [SerializeField] private float awakenDecayDelay = 0f;
    /// <summary>
    /// The Range attribute only limits inspector editing. In code the gauge stays within 0..100
    /// through Clamp, Min and Max.
    /// </summary>
    [SerializeField, Range(0f, 100f)] private float awakenCurrent = 0f;

    [SerializeField] private UnityEvent onAwakenMax;                 // 覚醒100到達
    [SerializeField] private UnityEvent<float> onAwakenValue100Changed; // 値が変化するたび (0..100)

    [Header("接触状態パーティクル（任意・複数可）")]
    [Tooltip("筆Lv < 身体Lv")]
    [SerializeField] private List<ParticleSystem> particlesLower = new List<ParticleSystem>();
    [Tooltip("筆Lv == 身体Lv")]
    [SerializeField] private List<ParticleSystem> particlesEqual = new List<ParticleSystem>();
    [Tooltip("筆Lv > 身体Lv")]
    [SerializeField] private List<ParticleSystem> particlesHigher = new List<ParticleSystem>();

    [SerializeField] private bool particleClearOnPlay = true;
    [SerializeField] private bool forceActivateParticleObjects = false;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;
    [Tooltip("関係が変わった時のみログ")]
    [SerializeField] private bool logOnRelationChanged = false;

    [Header("外部通知（UnityEvent）")]
    [SerializeField] private UnityEvent<int> onBrushLevelChanged; // 現在の筆Lv
    [SerializeField] private UnityEvent<LevelRelation> onRelationChanged;

    // --- キャッシュ系 ---
    private float[]   basePointRates;     // 各Tag元のpointIncreaseRate（非倍率）
    private int[]     tagBodyLevels;      // 各Tagの身体Lv
    private bool[]    touchedThisFrame;   // 接触フラグ
    private Collider[] hitsBuffer;
    private Dictionary<string,int> manualLevelLookup; // tag -> level（manual方式用）

    /// <summary>
    /// Set to awakenDecayDelay on every contact frame. While it is above zero, decay is held off.
    /// </summary>
    private float awakenDecayTimer;
    /// <summary>
    /// Blocks HandleAwaken from firing onAwakenMax again until ResetAwakenTo clears it.
    /// </summary>
    private bool  awakenMaxTriggered;

    public enum LevelRelation { None, BrushLower, Equal, BrushHigher }
    private LevelRelation currentRelation = LevelRelation.None;

    [System.Serializable]
    public struct RelationMultipliers
    {
        [Tooltip("感度ポイント倍率（pointIncreaseRate に乗算）")]
        public float pointMul;
        [Tooltip("覚醒倍率（awakenBaseIncreaseRate に乗算）")]
        public float awakenMul;
    }

    [System.Serializable]
    public struct BodyLevelMultipliers
    {
        [Range(1,10)] public int bodyLevel;
        public RelationMultipliers lower;
        public RelationMultipliers equal;
        public RelationMultipliers higher;
    }

    [System.Serializable]
    public struct BodyLevelTag
    {
        public string tag;
        [Range(1, 10)] public int level;
    }

    // 外部・他スクリプト参照用（覚醒を直接変更）
    public void ForceSetAwaken(float value01to100)
    {
        // Each call invokes onAwakenValue100Changed, even when the value is unchanged.
        awakenCurrent = Mathf.Clamp(value01to100, 0f, 100f);
        onAwakenValue100Changed?.Invoke(awakenCurrent);
        if (enableDebugLog) Debug.Log($"[BrushLevelCoordinator] Awaken→{awakenCurrent}", this);

        // HandleAwaken checks awakenMaxTriggered before calling TryGameOver, but this path does
        // not, so every call that lands at 100 invokes onAwakenMax.
        if (awakenCurrent >= 100f)
        {
            TryGameOver();
        }
    }

    // 覚醒ゲージを0にリセット＆「覚醒MAX」発火フラグも戻す
    public void ResetAwakenTo(float value01to100 = 0f)
    {
        // Clearing the flag before setting the value lets a reset to 100 fire onAwakenMax
        // immediately.
        awakenMaxTriggered = false;
        ForceSetAwaken(value01to100);
    }

    private void Awake()
    {
        if (!accumulator)
        {
            Debug.LogWarning("[BrushLevelCoordinator] Accumulator参照が未設定です。", this);
        }

        BuildManualLookup();
        // Sizes are clamped to at least 1, so OverlapSphereNonAlloc always gets a usable buffer.
        if (hitsBuffer == null || hitsBuffer.Length != Mathf.Max(1,maxColliders))
            hitsBuffer = new Collider[Mathf.Max(1,maxColliders)];
    }

    private void Start()
    {
        // Runs in Start rather than Awake so the accumulator's own Awake has already run before
        // its configs are read.
        RebuildCaches(log: true);
    }

    private void OnValidate()
    {
        // In edit mode only. Inspector changes made during play do not rebuild the manual lookup.
        if (!Application.isPlaying)
        {
            BuildManualLookup();
            if (maxColliders < 1) maxColliders = 1;
        }
    }

    private void Update()
    {
        if (!accumulator || accumulator.tagConfigs == null) return;

        // キャッシュ整合性
        if (tagBodyLevels == null || basePointRates == null || touchedThisFrame == null ||
            tagBodyLevels.Length != accumulator.tagConfigs.Count)
        {
            RebuildCaches(log: false);
        }

        // 覚醒用に複数のアクセスのためバッファー
        int hitCount = Physics.OverlapSphereNonAlloc(transform.position, detectionRadius, hitsBuffer, targetLayer);

        int brushLv = accumulator.GetCurrentSensitivityLevel();
        // Invoked every frame with the current level, not only when the level changes.
        onBrushLevelChanged?.Invoke(brushLv);

        var configs = accumulator.tagConfigs;

        // 接触判定
        for (int i = 0; i < touchedThisFrame.Length; i++) touchedThisFrame[i] = false;
        {
            for (int c = 0; c < configs.Count; c++)
            {
                var cfg = configs[c];
                if (cfg == null) continue;
                bool touched=false;
                for (int h=0; h<hitCount; h++)
                {
                    var col = hitsBuffer[h];
                    if (col && col.CompareTag(cfg.targetTag)) { touched = true; break; }
                }
                touchedThisFrame[c] = touched;
            }
        }

        // Across all touched tags, one pointMul maximum and one awakenMul maximum are kept
        // independently. Example with brushLv 2 touching tags of body level 1 and 3 under the
        // defaults: the level 1 tag gives BrushHigher with 3.0 and 5.0, the level 3 tag gives
        // BrushLower with 0.5 and 0.25. The result is pointMul 3.0, awakenMul 5.0 and relation
        // BrushHigher.
        bool anyContact          = false;
        // The point multiplier starts at 0 and takes the largest pointMul among touched tags, so
        // a lower multiplier such as the 0.5 for a weaker brush takes effect.
        float highestPointMul    = 0f;
        float highestAwakenMul   = 0f;
        // Relation and body level come from the tag with the largest awakenMul. On a tie, the
        // first tag in order is kept. If every touched tag has awakenMul 0, the relation stays
        // None.
        LevelRelation highestRel = LevelRelation.None;
        int highestReqLv         = 0;

        for (int i = 0; i < configs.Count; i++)
        {
            if (!touchedThisFrame[i]) continue;
            anyContact = true;

            int reqLv = tagBodyLevels[i];
            // Slots left at 0, for example when the config was null during the rebuild, are
            // treated as level 1.
            if (reqLv <= 0) reqLv = 1;

            LevelRelation rel = LevelRelation.Equal;
            if (brushLv < reqLv) rel = LevelRelation.BrushLower;
            else if (brushLv > reqLv) rel = LevelRelation.BrushHigher;

            var mults = GetRelationMultipliers(reqLv, rel);
            if (mults.pointMul > highestPointMul) highestPointMul = mults.pointMul;
            if (mults.awakenMul > highestAwakenMul)
            {
                highestAwakenMul = mults.awakenMul;
                highestRel = rel;
                highestReqLv = reqLv;
            }
        }
        for (int i = 0; i < configs.Count; i++)
        {
            var cfg = configs[i];
            if (cfg == null) continue;
            // Every touched tag gets the same shared maximum multiplier rather than its own.
            // Untouched tags are set back to their cached base rate each frame.
            if (touchedThisFrame[i])
                cfg.pointIncreaseRate = basePointRates[i] * highestPointMul;
            else
                cfg.pointIncreaseRate = basePointRates[i];
        }
        // The gauge and particles are updated after the rates are written, and they use the maxima
        // found above.
        HandleAwaken(anyContact, highestAwakenMul);
        UpdateParticlesAndNotify(highestRel, highestReqLv);
    }

    private void HandleAwaken(bool anyContact, float awakenMul)
    {
        float prevAwaken = awakenCurrent; // 変化検知用

        if (anyContact)
        {
            // An awakenMul of 0 is treated as 1, so contact always raises the gauge. Example: base
            // 10 with mul 5 over a frame of 0.02 s adds 1.0.
            float mul = (awakenMul > 0f) ? awakenMul : 1f;
            float inc = awakenBaseIncreaseRate * mul * Time.deltaTime;
            awakenCurrent = Mathf.Min(100f, awakenCurrent + inc);
            // Restarting the delay on each contact frame means decay begins only after
            // awakenDecayDelay seconds without any contact.
            awakenDecayTimer = awakenDecayDelay;
        }
        else if (awakenBaseDecayRate > 0f && awakenCurrent > 0f)
        {
            // The timer counts down only while decay is enabled and the gauge is above 0. With a
            // decay rate of 0 it stays frozen.
            if (awakenDecayTimer > 0f)
            {
                awakenDecayTimer -= Time.deltaTime;
            }
            else
            {
                awakenCurrent = Mathf.Max(0f, awakenCurrent - awakenBaseDecayRate * Time.deltaTime);
            }
        }

        // Approximately avoids firing the event for float noise when the value is effectively
        // unchanged.
        if (!Mathf.Approximately(prevAwaken, awakenCurrent))
            onAwakenValue100Changed?.Invoke(awakenCurrent);

        // Fires once per climb to 100. After that, dropping below 100 and rising again does not
        // fire until ResetAwakenTo is called.
        if (awakenCurrent >= 100f && !awakenMaxTriggered)
        {
            TryGameOver();
        }
    }

    // 覚醒MAXの時の処理
    private void TryGameOver()
    {
        awakenMaxTriggered = true;
        onAwakenMax?.Invoke();
        if (enableDebugLog) Debug.Log("[BrushLevelCoordinator] 覚醒MAX → GameOver", this);
    }

    private void UpdateParticlesAndNotify(LevelRelation newRel, int touchBodyLv)
    {
        // Particles and onRelationChanged react only to transitions, so sets that stay the same
        // are not restarted every frame.
        if (newRel != currentRelation)
        {
            currentRelation = newRel;
            onRelationChanged?.Invoke(currentRelation);
            if (logOnRelationChanged && enableDebugLog)
                Debug.Log($"[BrushLevelCoordinator] Relation → {currentRelation} (BodyLv {touchBodyLv})", this);

            switch (currentRelation)
            {
                case LevelRelation.BrushLower:
                    PlaySet(particlesLower);
                    StopSet(particlesEqual);
                    StopSet(particlesHigher);
                    break;

                case LevelRelation.Equal:
                    StopSet(particlesLower);
                    PlaySet(particlesEqual);
                    StopSet(particlesHigher);
                    break;

                case LevelRelation.BrushHigher:
                    StopSet(particlesLower);
                    StopSet(particlesEqual);
                    PlaySet(particlesHigher);
                    break;

                // Covers None, which means no contact or no positive awaken multiplier, and stops
                // all three sets.
                default:
                    StopSet(particlesLower);
                    StopSet(particlesEqual);
                    StopSet(particlesHigher);
                    break;
            }
        }
    }

    private void PlaySet(List<ParticleSystem> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; i++)
        {
            var ps = list[i];
            if (!ps) continue;
            // Without this option, a particle system whose object is inactive is still sent Play
            // but shows nothing.
            if (forceActivateParticleObjects && !ps.gameObject.activeInHierarchy)
                ps.gameObject.SetActive(true);
            // Clear runs before the isPlaying check, so a system that is already playing still
            // loses its live particles.
            if (particleClearOnPlay) ps.Clear();
            if (!ps.isPlaying) ps.Play();
        }
    }

    private void StopSet(List<ParticleSystem> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; i++)
        {
            var ps = list[i];
            if (!ps) continue;
            if (ps.isPlaying)
                ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    /// <summary>
    /// Linear search over the list. If the relation has no case in the match, the search continues
    /// to the fallbacks.
    /// </summary>
    private RelationMultipliers GetRelationMultipliers(int bodyLv, LevelRelation rel)
    {
        for (int i = 0; i < bodyLevelMultipliers.Count; i++)
        {
            if (bodyLevelMultipliers[i].bodyLevel == bodyLv)
            {
                switch (rel)
                {
                    case LevelRelation.BrushLower:   return bodyLevelMultipliers[i].lower;
                    case LevelRelation.Equal:        return bodyLevelMultipliers[i].equal;
                    case LevelRelation.BrushHigher:  return bodyLevelMultipliers[i].higher;
                }
            }
        }
        switch (rel)
        {
            case LevelRelation.BrushLower:  return fallbackLower;
            case LevelRelation.Equal:       return fallbackEqual;
            case LevelRelation.BrushHigher: return fallbackHigher;
            // Only reached for None. Update never passes None, because it always sets one of the
            // other three relations.
            default:                        return fallbackEqual;
        }
    }

    // ---------------- Caches & Lookup ----------------

    private void BuildManualLookup()
    {
        // The dictionary is reused and cleared rather than reallocated when OnValidate calls this
        // repeatedly.
        if (manualLevelLookup == null) manualLevelLookup = new Dictionary<string,int>(8);
        else manualLevelLookup.Clear();

        for (int i=0;i<manualBodyLevels.Count;i++)
        {
            var b = manualBodyLevels[i];
            // Entries with a null or empty tag are ignored.
            if(string.IsNullOrEmpty(b.tag)) continue;
            int lv = Mathf.Max(1,b.level);
            // For a duplicate tag the last entry wins, and its level is clamped to at least 1.
            if(manualLevelLookup.ContainsKey(b.tag))
                manualLevelLookup[b.tag] = lv;
            else
                manualLevelLookup.Add(b.tag, lv);
        }
    }

    private void RebuildCaches(bool log)
    {
        // Nulling the arrays makes Update's consistency check retry the rebuild once the
        // accumulator becomes available.
        if (accumulator == null || accumulator.tagConfigs == null)
        {
            basePointRates = null;
            tagBodyLevels = null;
            touchedThisFrame = null;
            return;
        }

        int count = accumulator.tagConfigs.Count;
        // Arrays are reallocated only when the count changes. Otherwise existing slots keep their
        // previous values.
        if (basePointRates == null || basePointRates.Length != count)
            basePointRates = new float[count];
        if (tagBodyLevels == null || tagBodyLevels.Length != count)
            tagBodyLevels = new int[count];
        if (touchedThisFrame == null || touchedThisFrame.Length != count)
            touchedThisFrame = new bool[count];

        for (int i=0;i<count;i++)
        {
            var cfg = accumulator.tagConfigs[i];
            // For a null config, the slots keep their earlier or default values: rate 0 and body
            // level 0.
            if (cfg == null) continue;

            // base
            if (cacheBaseRatesOnStart || basePointRates[i] <= 0f)
                basePointRates[i] = cfg.pointIncreaseRate;

            // body level
            int bodyLv = 1;
            if (useRequiredLevelFromAccumulator)
            {
                bodyLv = Mathf.Max(1, cfg.requiredLevel);
            }
            else
            {
                // A tag missing from the manual lookup, or a config with an empty tag, falls back
                // to body level 1.
                if (manualLevelLookup != null && !string.IsNullOrEmpty(cfg.targetTag) &&
                    manualLevelLookup.TryGetValue(cfg.targetTag, out var lv))
                {
                    bodyLv = Mathf.Max(1, lv);
                }
                else
                {
                    bodyLv = 1; // fallback
                }
            }
            tagBodyLevels[i] = bodyLv;
        }

        // バッファーサイズ調整
        if (hitsBuffer == null || hitsBuffer.Length != Mathf.Max(1,maxColliders))
            hitsBuffer = new Collider[Mathf.Max(1,maxColliders)];

        if (log && enableDebugLog)
            Debug.Log($"[BrushLevelCoordinator] キャッシュ再構築 (tags={count})", this);
    }
}
