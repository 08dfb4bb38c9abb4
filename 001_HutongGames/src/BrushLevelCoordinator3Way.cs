/*
 * Drives an awakening gauge that runs from 0 to 100, plus three sets of particle systems, from the
 * per-tag contact state held by an accumulator component. Each Update reads every tag config's
 * isTouching and caches which tags count as contact. It then clamps the accumulator's current
 * level to maxBrushLevel and raises level-change events and gauge-reduction bonuses. Next it
 * compares that level with each touched tag's body level to choose a relation for the particles.
 * The gauge rises at a fixed rate while anything is touched, falls after a delay otherwise, and
 * can be pulled down gradually by a slow-decay budget; reaching 100 latches a game-over event that
 * may lock every tag. UI listeners get throttled value notifications, and the particle sets switch
 * only when the chosen relation changes, with a guard that can defer playback on the first frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;   // UnityEvent<int>

/// <summary>
/// Runs after scripts that have a lower execution order, including those left at the default of 0,
/// so within a frame this Update sees whatever state those scripts set earlier.
/// </summary>
[DefaultExecutionOrder(50)]
public class BrushLevelCoordinator3Way : MonoBehaviour
{
    [Header("筆レベル上限設定")]
    [SerializeField, Tooltip("筆レベルの最大値")]
    private int maxBrushLevel = 10;
    [Header("=== 仕様ルール（自動適用） ===")]
    [Header("・覚醒: 接触中なら一律速度で増加")]
    [Space(10)]
    [Header("参照（必須）")]
    [SerializeField] private MultiTagOverlapPointAccumulatorSimple accumulator;

    /// <summary>
    /// A bundle of gauge tuning values that ApplyAwakenTemplateByIndex copies into the live fields.
    /// Negative values become 0 there and in OnValidate. The name is read only by
    /// ApplyAwakenTemplateByName and by the log.
    /// </summary>
    [Serializable]
    public struct AwakenTemplate
    {
        public string name;
        public float baseIncreaseRate;
        public float baseDecayRate;
        public float decayDelay;
        public float notifyThreshold;
        public float minNotifyInterval;
    }

    /// <summary>
    /// Compares the brush level with one tag's body level. The numeric values match the ints
    /// accepted by SetManualOverrideRelation, and None means no particle set plays.
    /// RelationPriority ranks the values in the same order as their numbers.
    /// </summary>
    public enum LevelRelation { None = 0, BrushLower = 1, Equal = 2, BrushHigher = 3 }

    [Header("覚醒ゲージ：基本設定")]
    [SerializeField, Tooltip("接触中に1秒間に増加するゲージ量（固定速度）")]
    private float awakenBaseIncreaseRate = 10f;

    [SerializeField]
    private float awakenBaseDecayRate = 0f;

    /// <summary>
    /// Seconds of grace after the last increasing frame before natural decay starts. Every
    /// increasing frame reloads this value into awakenDecayTimer.
    /// </summary>
    [SerializeField] private float awakenDecayDelay = 0f;

    [SerializeField, Range(0, 100)]
    private float awakenCurrent = 0f;

    [Tooltip("筆レベルMAXに到達したときに発火するイベント群")]
    [SerializeField] private UnityEvent onMaxBrushLevelReached;

    // 筆レベルがUPしたときにゲージを減らす量
    [Header("進行ボーナス設定（同時発火防止）")]
    [SerializeField]
    [Tooltip("筆レベルが上がった時に下げる覚醒ゲージ量")]
    private float awakenDecreaseOnLevelUp;

    [SerializeField]
    [Tooltip("筆レベルがMAXに達した時に下げる覚醒ゲージ量")]
    private float awakenDecreaseOnMaxLevel = 30f;

    [Header("覚醒ゲージ：スロー減少設定")]
    [SerializeField, Tooltip("ゆっくり減少させる合計量")]
    private float slowDecayAmount = 10f;

    [SerializeField, Tooltip("減少にかける秒数")]
    private float slowDecayDuration = 2f;

    /// <summary>
    /// Invoked by TryGameOver, which runs once each time the awakenMaxTriggered latch is set.
    /// </summary>
    [SerializeField] private UnityEvent onAwakenMax;

    [SerializeField, Tooltip("ゲージを減らす際にスロー減少（アニメーション）を使用するか")]
    private bool useSlowDecayForBonus = true;

    [Header("覚醒ゲージ：目標値指定のスロー減少設定")]
    [SerializeField, Range(0, 100), Tooltip("減少先の目標値（UnityEvent呼び出し用）")]
    private float slowDecayTargetValue = 0f;

    [SerializeField, Tooltip("目標値に到達するまでの秒数（UnityEvent呼び出し用）")]
    private float slowDecayTargetDuration = 2f;

    [SerializeField]
    [Tooltip("筆レベルがMAXに達した時に覚醒ゲージを完全にリセット(0)するか")]
    private bool resetAwakenOnMaxLevel = false;

    [Header("UI通知の変化しきい値")]
    [SerializeField] private float awakenNotifyThreshold = 0.1f;
    /// <summary>
    /// Receives the raw gauge value in 0..100, not a normalized 0..1 value.
    /// </summary>
    [SerializeField] public UnityEvent<float> onAwakenValue100Changed;

    /// <summary>
    /// Minimum unscaled seconds between non-edge notifications. A value of 0 turns this throttling
    /// off.
    /// </summary>
    [SerializeField] private float minUiNotifyInterval = 0f;
    // 最終通知値（重複通知抑止用）
    private float lastNotifiedAwaken = -999f;
    private float lastUiNotifyTime = -999f;

    [Header("覚醒テンプレート（任意個）")]
    [SerializeField] private List<AwakenTemplate> awakenTemplates = new List<AwakenTemplate>();

    [SerializeField, Tooltip("起動時にこのインデックスのテンプレを適用。-1で未適用")]
    private int defaultAwakenTemplateIndex = -1;

    [SerializeField] private UnityEvent<int> onAwakenTemplateApplied;

    // 最近適用したテンプレ（参照用）
    [SerializeField] private int currentAwakenTemplateIndex = -1;
    [Header("GameOver：全タグを自動ロックする")]
    [SerializeField] private bool freezeAllOnGameOver = true;

    [Header("一時停止")]
    [SerializeField, Tooltip("ONの間、覚醒ゲージの増減処理（増加・自然減少・スロー減少すべて）を停止します")]
    private bool isPaused = false;
    [Header("Lv上限でも接触中ならパーティクルを再生する")]
    [SerializeField, Tooltip("ONにすると、筆Lvが上限でも接触が続く限りパーティクルは再生されます")]
    private bool keepParticlesActiveAtMaxLevel = true;
    [Header("パーティクル（触れている間のみ再生）")]
    [SerializeField] private List<ParticleSystem> particlesLower = new List<ParticleSystem>();
    [SerializeField] private List<ParticleSystem> particlesEqual = new List<ParticleSystem>();
    [SerializeField] private List<ParticleSystem> particlesHigher = new List<ParticleSystem>();
    /// <summary>
    /// When on, PlaySetLog clears every system in the list before its Play check, including systems
    /// that are already playing.
    /// </summary>
    [SerializeField] private bool particleClearOnPlay = true;
    [Header("パーティクル動作制御")]
    [SerializeField] private bool stopAllParticlesOnStart = true;
    /// <summary>
    /// While firstFramePassed is false, PlaySetLog returns without playing and UpdateParticles
    /// defers the change through pendingParticleApply.
    /// </summary>
    [SerializeField] private bool preventAutoPlayOnFirstFrame = true;

    [SerializeField, Tooltip("Awakenがこの値以上なら『接触みなし』としてパーティクルを出す（0以下で無効）")]
    private float awakenAsContactThreshold = 0f;
    /// <summary>
    /// Set when a relation change is blocked on the first frame. It is consumed on a later frame
    /// once firstFramePassed is true, even if the relation has not changed again.
    /// </summary>
    private bool pendingParticleApply = false;

    [SerializeField, Tooltip("PlayOnAwakeを無視して常にPlay()する")]
    private bool ignorePlayOnAwakeAndAlwaysPlay = true;
    [Header("パーティクル再適用制御")]
    [SerializeField, Tooltip("初回ブロック時、次フレームで自動適用")]
    private bool autoRetryParticleApplyAfterFirstFrame = true;
    [SerializeField]
    private bool forceActivateParticleObjects = false;
    [Header("フォールバック（パーティクル用）")]
    [SerializeField, Tooltip("倍率用の『ロック除外後の接触 included』が0件でも、rawの isTouching を採用してパーティクルを出す")]
    private bool useRawTouchForParticlesWhenNoIncluded = true;
    [SerializeField, Tooltip("raw の isTouching が1件でもあればパーティクルを出す（OFFなら無効）")]
    private bool anyRawTouchTriggersParticles = true;

    [Header("テスト用：手動オーバーライド（UnityEventから切替可）")]
    [SerializeField] private bool manualOverrideParticles = false;
    [SerializeField] private LevelRelation manualOverrideRelation = LevelRelation.Equal; // ← 固定: 再生

    [Header("パーティクル・デバッグログ")]
    [SerializeField, Tooltip("Off: 無効 / Basic: 状態遷移と理由 / Verbose: 接触詳細 / PerParticle: 各PSの再生結果まで出力")]
    private ParticleLogLevel particleLogLevel = ParticleLogLevel.Off;

    [SerializeField, Tooltip("1フレームの詳細ログ上限（スパム防止）")]
    private int particleLogMaxItems = 12;

    public enum ParticleLogLevel { Off, Basic, Verbose, PerParticle }
    [Header("デバッグ（一般）")]
    [SerializeField] private bool enableDebugLog;

    /// <summary>
    /// Starts at -1, so the first Update always counts as a level change but never as a level-up.
    /// </summary>
    private int lastBrushLevel = -1;

    public MultiTagOverlapPointAccumulatorSimple Accumulator => accumulator;

    /// <summary>
    /// True only on frames in which HandleAwaken added to the gauge.
    /// </summary>
    public bool IsIncreasing { get; private set; }
    public float GetCurrentAwaken100() { return Mathf.Clamp(awakenCurrent, 0f, 100f); }

    [Header("外部通知（UnityEvent）")]
    [SerializeField] private UnityEvent<int> onBrushLevelChanged;
    /// <summary>
    /// Receives the particle relation, including None. It fires on every change, even when the
    /// first-frame guard delays playback.
    /// </summary>
    [SerializeField] private UnityEvent<LevelRelation> onRelationChanged;

    // 増加加算（Additive）
    public void AddAwakenDirect(float delta)
    {
        if (delta == 0f) return;
        awakenCurrent = Mathf.Clamp(awakenCurrent + delta, 0f, 100f);
        TryNotifyAwakenUI(false);
        if (awakenCurrent >= 100f && !awakenMaxTriggered)
        {
            TryGameOver();
        }
    }

    /// <summary>
    /// Sizes both arrays to the tag count and reallocates only when the length differs, so existing
    /// flags survive otherwise. Body levels below 1 are cached as 1; for example, 0 becomes 1. Null
    /// configs leave their entry untouched, which is 0 in a fresh array.
    /// </summary>
    public void RebuildCaches(bool log)
    {
        if (accumulator == null || accumulator.tagConfigs == null)
        {
            bodyLevels = null;
            touchedThisFrame = null;
        }
        else
        {
            int n = accumulator.tagConfigs.Length;
            if (bodyLevels == null || bodyLevels.Length != n) bodyLevels = new int[n];
            if (touchedThisFrame == null || touchedThisFrame.Length != n) touchedThisFrame = new bool[n];
            for (int i = 0; i < n; i++)
            {
                var cfg = accumulator.tagConfigs[i];
                if (cfg == null) continue;
                bodyLevels[i] = cfg.bodyLevel < 1 ? 1 : cfg.bodyLevel;
            }
        }
        if (log && enableDebugLog)
            Debug.Log($"[BrushLevelCoordinator3Way] RebuildCaches: tags={(accumulator ? accumulator.tagConfigs.Length : 0)}", this);
    }

    /// <summary>
    /// Notifies the UI with force, bypassing threshold and interval. At 100 it calls TryGameOver
    /// without checking the latch, so onAwakenMax can fire again.
    /// </summary>
    public void ForceSetAwaken(float value01to100)
    {
        awakenCurrent = Mathf.Clamp(value01to100, 0f, 100f);
        TryNotifyAwakenUI(true);
        if (awakenCurrent >= 100f) TryGameOver();
    }

    /// <summary>
    /// Clears the latch before setting the value, so passing 100 triggers game over again. Any
    /// unfinished slow-decay budget is dropped.
    /// </summary>
    public void ResetAwakenTo(float value01to100 = 0f)
    {
        awakenMaxTriggered = false;           // ←再度 GameOver させたいならリセット
        slowDecayRemainingAmount = 0f;        // ←スロー減少などもクリア
        ForceSetAwaken(value01to100);         // ←続けて値設定（内部で通知）
    }

    public void StartSlowDecay()
    {
        StartSlowDecay(slowDecayAmount, slowDecayDuration);
    }
    // 引数付きの実体
    public void StartSlowDecay(float amount, float duration)
    {
        if (amount <= 0f) return;
        if (duration <= 0f)
        {
            // 即時に通常加算（Inspector引数ありの場合はこちらに来る可能性あり）
            AddAwakenDirect(-amount);
            return;
        }

        slowDecayRemainingAmount = amount;
        slowDecayRatePerSecond = amount / duration;

        if (enableDebugLog)
            Debug.Log($"[BrushLevelCoordinator3Way] StartSlowDecay: amount={amount}, duration={duration}", this);
    }

    // 内部共通で呼ぶヘルパー
    private void ApplyAwakenBonus(float amount)
    {
        if (amount <= 0f) return;

        if (enableDebugLog)
            Debug.Log($"[BrushLevelCoordinator3Way] ApplyAwakenBonus: decreasing awaken by {amount}", this);

        if (useSlowDecayForBonus)
        {
            // ★ 1秒かけてゆっくり減少
            StartSlowDecay(amount, 1f);
        }
        else
        {
            // ★ 設定に応じて即時（Instant）でも実行できるように残しておく
            AddAwakenDirect(-amount);
        }
    }

    public void StartSlowDecayToTarget()
    {
        StartSlowDecayToTarget(slowDecayTargetValue, slowDecayTargetDuration);
    }

    /// <summary>
    /// The amount is fixed from the gauge value at call time. For example, current 80 and target 30
    /// give 50 units, which over 2 seconds is 25 per second. Any increase during the decay
    /// therefore leaves the gauge above the target once the budget runs out.
    /// </summary>
    public void StartSlowDecayToTarget(float targetValue, float duration)
    {
        targetValue = Mathf.Clamp(targetValue, 0f, 100f);

        // すでに目標値以下ならなにもしない
        if (awakenCurrent <= targetValue)
        {
            if (enableDebugLog)
                Debug.Log($"[BrushLevelCoordinator3Way] StartSlowDecayToTarget: current({awakenCurrent}) is already <= target({targetValue}). Ignored.", this);
            return;
        }

        // 目標値までの差分を計算してスロー減少を開始
        float amount = awakenCurrent - targetValue;
        if (enableDebugLog)
            Debug.Log($"[BrushLevelCoordinator3Way] StartSlowDecayToTarget: target={targetValue}, calculatedAmount={amount}, duration={duration}", this);

        StartSlowDecay(amount, duration);
    }

    /// <summary>
    /// Writes isLocked = false on every config directly and clears the game-over latch, so the next
    /// time the gauge reaches 100 the event fires again. The gauge value is left as it is.
    /// </summary>
    public void UnfreezeAllTags()
    {
        if (accumulator == null || accumulator.tagConfigs == null) return;
        foreach (var cfg in accumulator.tagConfigs)
        {
            if (cfg == null) continue;
            cfg.isLocked = false; // ← 必ず lock解除
        }

        // ゲームオーバー状態のリセット
        awakenMaxTriggered = false;

        if (enableDebugLog)
            Debug.Log("[BrushLevelCoordinator3Way] UnfreezeAllTags: all tags unlocked.", this);
    }

    /// <summary>
    /// Update, HandleAwaken and UpdateParticles all read this flag.
    /// </summary>
    public void SetPaused(bool paused)
    {
        isPaused = paused;
    }

    public void TogglePaused()
    {
        isPaused = !isPaused;
    }

    public bool IsPaused()
    {
        return isPaused;
    }

    /// <summary>
    /// Caches are built before any particle work, the particles are stopped before the first Update
    /// can play them, and the default template is applied last so it overrides the inspector rates.
    /// </summary>
    private void Start()
    {
        RebuildCaches(log: true);
        if (stopAllParticlesOnStart)
        {
            // 安全のためここでも止めてから待機状態に（Awakeでも可）
            StopAndClearSet(particlesLower, clear: true);
            StopAndClearSet(particlesEqual, clear: true);
            StopAndClearSet(particlesHigher, clear: true);
            if (enableDebugLog)
                Debug.Log("[BrushLevelCoordinator3Way] StopAllParticlesOnStart executed.", this);
        }
        if (defaultAwakenTemplateIndex >= 0)
        {
            ApplyAwakenTemplateByIndex(defaultAwakenTemplateIndex);
        }
    }

    /// <summary>
    /// Runs in the editor whenever inspector values change. Caches are rebuilt only outside Play
    /// mode, and negative tuning values are raised to 0.
    /// </summary>
    private void OnValidate()
    {
        if (!Application.isPlaying) RebuildCaches(false);
        if (awakenNotifyThreshold < 0f) awakenNotifyThreshold = 0f;
        if (minUiNotifyInterval < 0f) minUiNotifyInterval = 0f;
        if (awakenAsContactThreshold < 0f) awakenAsContactThreshold = 0f;
        // ★ テンプレート値の軽いバリデーション（負値を0に丸め）
        for (int i = 0; i < awakenTemplates.Count; i++)
        {
            // The list indexer returns a copy of the struct, so the edited copy has to be written
            // back below.
            var t = awakenTemplates[i];
            if (t.baseIncreaseRate < 0f) t.baseIncreaseRate = 0f;
            if (t.baseDecayRate < 0f) t.baseDecayRate = 0f;
            if (t.decayDelay < 0f) t.decayDelay = 0f;
            if (t.notifyThreshold < 0f) t.notifyThreshold = 0f;
            if (t.minNotifyInterval < 0f) t.minNotifyInterval = 0f;
            awakenTemplates[i] = t;
        }
    }

    // ===== 内部キャッシュ =====
    private int[] bodyLevels;
    /// <summary>
    /// Per-tag inclusion flags, rewritten at the start of every Update.
    /// </summary>
    private bool[] touchedThisFrame;
    /// <summary>
    /// Counts down the decay grace period and is reloaded on each increasing frame.
    /// </summary>
    private float awakenDecayTimer;

    // 覚醒MAXで1回だけUnityEventを撃つためのラッチ
    private bool awakenMaxTriggered = false;

    // スロー減少関連
    private float slowDecayRemainingAmount;
    private float slowDecayRatePerSecond;

    // 前回のレベル関係（通知用）
    private LevelRelation currentRelation;

    // 初回フレーム判定（保護用）
    private bool firstFramePassed = false;

    // ===== ログ用 =====
    private int dbgTouchedCount = 0;   // rawの isTouching（lockedでもtrueなら含む）
    private int dbgIncludedCount = 0; // 倍率に使う有効接触（touchedThisFrame[index]==true）
    private int dbgLockedTouchCount = 0;   // raw として touching かつ locked のタグ数
    private System.Text.StringBuilder dbgSB;
    /// <summary>
    /// Fixed at five slots; GetTransformPath stops collecting names once it has five.
    /// </summary>
    private readonly string[] dbgPathBuf = new string[5]; // 最大 5 階層まで

    /// <summary>
    /// The order matters: contact flags, then level and bonuses, then the relation, particle
    /// selection and fallbacks, then the gauge, then the particles. firstFramePassed is set last,
    /// so on the first frame UpdateParticles still sees it as false.
    /// </summary>
    private void Update()
    {
        if (accumulator == null || accumulator.tagConfigs == null)
        {
            firstFramePassed = true; return;
        }
        // Rebuilds when the accumulator's tag count has changed since the last cache.
        if (bodyLevels == null || bodyLevels.Length != accumulator.tagConfigs.Length)
            RebuildCaches(false);

        var cfgs = accumulator.tagConfigs;

        // ここで“倍率に使う接触（touchedThisFrame）”を更新（★無効フレームは必ず false にする）
        dbgTouchedCount = 0;
        dbgIncludedCount = 0;
        dbgLockedTouchCount = 0;

        for (int i = 0; i < cfgs.Length; i++)
        {
            var cfg = cfgs[i];
            // A null config never counts as included.
            if (cfg == null)
            {
                if (touchedThisFrame != null && i < touchedThisFrame.Length) touchedThisFrame[i] = false;
                continue;
            }

            // raw 接触（Accumulatorが“実際に有効として受け取った”か）
            bool raw = cfg.isTouching;
            if (raw) dbgTouchedCount++;

            bool include = false;

            if (raw) include = true;

            if (touchedThisFrame != null && i < touchedThisFrame.Length)
            {
                touchedThisFrame[i] = include;
                if (include) dbgIncludedCount++;
            }
        }

        // 筆レベル更新（イベントはレベル変化時のみ）
        int lv = accumulator.GetCurrentSensitivityLevel();

        // 安全のため、DisplayLevelが大きくなりすぎてもmaxにクランプ
        if (lv > maxBrushLevel) lv = maxBrushLevel;

        if (lv != lastBrushLevel)
        {
            // ← 変化方向を記録（UP判定に使用）
            bool isLevelUp = (lastBrushLevel >= 0) && (lv > lastBrushLevel);

            lastBrushLevel = lv;
            onBrushLevelChanged?.Invoke(lv);

            // ====== 同時発火防止の本丸 ======
            if (lv >= maxBrushLevel)
            {
                // 筆レベル最大到達時の呼び出し
                onMaxBrushLevelReached?.Invoke();

                // 最大レベル到達＋その変化が“UP”なら、ここでだけボーナスを適用
                if (isLevelUp)
                {
                    if (resetAwakenOnMaxLevel)
                    {
                        // 完全リセットモード
                        ResetAwakenTo(0f);
                    }
                    else if (awakenDecreaseOnMaxLevel > 0f)
                    {
                        // 通常のゲージ減少モード
                        ApplyAwakenBonus(awakenDecreaseOnMaxLevel);
                    }
                }
            }
            else
            {
                // 最大レベルでない通常のレベルアップボーナス
                if (isLevelUp && awakenDecreaseOnLevelUp > 0f)
                {
                    ApplyAwakenBonus(awakenDecreaseOnLevelUp);
                }
            }
        }

        // 関係値の決定（接触ありの強いほう優先）
        bool anyContact = false;
        LevelRelation domRel = LevelRelation.Equal;

        for (int i = 0; i < cfgs.Length; i++)
        {
            if (touchedThisFrame == null || i >= touchedThisFrame.Length || !touchedThisFrame[i]) continue;
            anyContact = true;
            int bodyLv = (bodyLevels != null && i < bodyLevels.Length) ? bodyLevels[i] : 1;

            LevelRelation r =
                (lv < bodyLv) ? LevelRelation.BrushLower :
                (lv > bodyLv) ? LevelRelation.BrushHigher :
                                LevelRelation.Equal;

            if (RelationPriority(r) > RelationPriority(domRel)) domRel = r;
        }
        // Gives the same result as the loop above, since both read the same inclusion flags.
        anyContact = (dbgIncludedCount > 0);

        // パーティクル用の接触判定（倍率用の接触のうち、ロックされていないタグから選択）
        bool anyContactForParticle = false;
        LevelRelation relForParticle = LevelRelation.Equal;
        float bestParticlePri = -1f;

        for (int i = 0; i < cfgs.Length; i++)
        {
            if (touchedThisFrame == null || i >= touchedThisFrame.Length || !touchedThisFrame[i]) continue;
            var cfg = cfgs[i];
            if (cfg != null && cfg.isLocked) continue;

            anyContactForParticle = true;

            int bodyLv = (bodyLevels != null && i < bodyLevels.Length) ? bodyLevels[i] : 1;
            LevelRelation rEach = (lv < bodyLv) ? LevelRelation.BrushLower :
                             (lv > bodyLv) ? LevelRelation.BrushHigher : LevelRelation.Equal;

            int p = RelationPriority(rEach);
            // The strict comparison keeps the first tag found when priorities tie.
            if (p > bestParticlePri)
            {
                bestParticlePri = p;
                relForParticle = rEach;
            }
        }

        // lastBrushLevel equals lv by this point. This branch replaces the unlocked selection
        // entirely with one drawn from raw touches, locked tags included.
        if (keepParticlesActiveAtMaxLevel && lastBrushLevel >= maxBrushLevel)
        {
            // 筆Lv上限時は raw の isTouching から選び直す（ロック中でも再生）
            anyContactForParticle = false;
            float maxLvBestPri = -1f;

            for (int i = 0; i < cfgs.Length; i++)
            {
                var cfg = cfgs[i];
                if (cfg == null) continue;
                if (!cfg.isTouching) continue;

                anyContactForParticle = true;

                int bodyLv = (bodyLevels != null && i < bodyLevels.Length) ? bodyLevels[i] : 1;
                LevelRelation rEach = (lv < bodyLv) ? LevelRelation.BrushLower :
                                 (lv > bodyLv) ? LevelRelation.BrushHigher : LevelRelation.Equal;

                int p = RelationPriority(rEach);
                if (p > maxLvBestPri)
                {
                    maxLvBestPri = p;
                    relForParticle = rEach;
                }
            }
        }
        else
        {
            // --- 接触が1件も拾えなかった場合のフォールバック（倍率と独立に再生するトグル） ---
            if (!anyContactForParticle && useRawTouchForParticlesWhenNoIncluded)
            {
                float bestPri = -1f;
                bool found = false;

                for (int i = 0; i < cfgs.Length; i++)
                {
                    var cfg = cfgs[i];
                    if (cfg == null) continue;
                    if (!cfg.isTouching) continue;

                    found = true;
                    anyContactForParticle = true;

                    int bodyLv = (bodyLevels != null && i < bodyLevels.Length) ? bodyLevels[i] : 1;
                    LevelRelation rEach = (lv < bodyLv) ? LevelRelation.BrushLower :
                                     (lv > bodyLv) ? LevelRelation.BrushHigher : LevelRelation.Equal;

                    int p = RelationPriority(rEach);
                    if (p > bestPri)
                    {
                        bestPri = p;
                        relForParticle = rEach;
                    }

                    // “本当に含めても良い”設計なら、rawの1件でOK
                    if (!anyRawTouchTriggersParticles)
                    {
                        anyContactForParticle = false;
                        found = false;
                        break;
                    }
                }

                if ((int)particleLogLevel >= (int)ParticleLogLevel.Basic && found)
                {
                    Debug.Log($"[PLC3Way-FIX] RawTouch fallback adopted for particles.", this);
                }
            }

            // --- “Awakenそのものを接触みなし”するフォールバック ---
            if (!anyContactForParticle && awakenAsContactThreshold > 0f && awakenCurrent >= awakenAsContactThreshold)
            {
                anyContactForParticle = true;
                relForParticle = LevelRelation.Equal;

                if ((int)particleLogLevel >= (int)ParticleLogLevel.Basic)
                {
                    Debug.Log($"[PLC3Way-FIX] Awaken-as-contact fallback adopted (thr={awakenAsContactThreshold}).", this);
                }
            }
        }

        // 手動オーバーライド
        if (manualOverrideParticles)
        {
            anyContactForParticle = (manualOverrideRelation != LevelRelation.None);
            relForParticle = manualOverrideRelation;
        }

        if ((int)particleLogLevel >= (int)ParticleLogLevel.Basic)
        {
            // The two multiplier fields are logged as the fixed values 1 and 0.
            PLogFrameSummary(lv, anyContact, 1f, 0f, domRel);
            if ((int)particleLogLevel >= (int)ParticleLogLevel.Verbose)
                PLogContactsDetail(lv);
        }

        // 覚醒は従来通り倍率側で駆動
        HandleAwaken(anyContact);
        // Returning here leaves firstFramePassed unchanged, so the first-frame guard stays active
        // until an unpaused frame completes.
        if (isPaused)
        {
            // 一時停止中はパーティクルを停止（ここではManualOverrideも無視して強制停止）
            UpdateParticles(false, LevelRelation.None);
            return;
        }
        // A paused accumulator suppresses particles but does not affect the gauge.
        bool particlesAnyContact = anyContactForParticle && !accumulator.IsPaused();

        UpdateParticles(particlesAnyContact, particlesAnyContact ? relForParticle : LevelRelation.None);

        firstFramePassed = true;
    }

    /// <summary>
    /// Returns 0 for None, so any real relation outranks it.
    /// </summary>
    private int RelationPriority(LevelRelation r)
    {
        // 接触がある場合の支配関係：BrushHigher > Equal > BrushLower
        switch (r)
        {
            case LevelRelation.BrushHigher: return 3;
            case LevelRelation.Equal: return 2;
            case LevelRelation.BrushLower: return 1;
            default: return 0;
        }
    }

    /// <summary>
    /// Steps in order: slow decay, pause exit, fixed increase, natural decay, UI notification, then
    /// the game-over or unlock check.
    /// </summary>
    private void HandleAwaken(bool anyContact)
    {
        // まずスロー減少を適用（時間経過で減る）
        if (slowDecayRemainingAmount > 0f)
        {
            // For example, a rate of 5 with a deltaTime of 0.02 removes 0.1 per frame. The last
            // chunk is capped at what remains, so the total never exceeds the budget.
            float decChunk = slowDecayRatePerSecond * Time.deltaTime;
            if (decChunk > slowDecayRemainingAmount) decChunk = slowDecayRemainingAmount;

            float afterDec = awakenCurrent - decChunk;
            awakenCurrent = (afterDec <= 0f) ? 0f : afterDec;
            slowDecayRemainingAmount -= decChunk;
        }
        if (isPaused)
        {
            // 念のためUI更新だけ行っておく（通知）
            TryNotifyAwakenUI(false);
            return;
        }

        bool wasIncrearing = false;
        IsIncreasing = false;

        // ===============================
        // ① 常時接触だろうが「一律増加」
        //     ・倍率（DisplayMultiplier）は増加速度に使わない
        // ===============================
        if (anyContact && !isPaused)
        {
            // ★唯一の増加速度：固定 × dt（倍率・デバフ・ブーストは反映しない）
            float baseFixed = awakenBaseIncreaseRate * Time.deltaTime;
            awakenCurrent = Mathf.Min(awakenCurrent + baseFixed, 100f);
            wasIncrearing = true;
        }

        if (wasIncrearing)
        {
            IsIncreasing = true;
            awakenDecayTimer = awakenDecayDelay; // 途切れ時の猶予は維持（※増加停止ではない）

            // --- 筆レベルMaxならゲージを強制的に100にする ---
            if (lastBrushLevel >= maxBrushLevel)
            {
                awakenCurrent = 100f;
            }
        }
        else if (awakenBaseDecayRate > 0f && awakenCurrent > 0f)
        {
            if (awakenDecayTimer > 0f) awakenDecayTimer -= Time.deltaTime;
            else
            {
                // 自然減少も基礎値のみ
                float decRate = awakenBaseDecayRate * Time.deltaTime;
                awakenCurrent = Mathf.Max(awakenCurrent - decRate, 0f);
            }
        }

        // UI通知、GameOver判定
        TryNotifyAwakenUI(false);

        if (awakenCurrent >= 100f)
        {
            if (!awakenMaxTriggered)
            {
                TryGameOver();
            }
        }
        else if (awakenCurrent < 99.5f && awakenMaxTriggered)
        {
            awakenMaxTriggered = false;

            // GameOver中(ロック中)に覚醒ゲージが下がったら、すぐにロックを解除する
            if (freezeAllOnGameOver && accumulator != null)
            {
                accumulator.UnlockAllTags();
                if (enableDebugLog)
                    Debug.Log("[PLC3Way] Awaken dropped: All tags unlocked for reuse.");
            }
        }
    }

    /// <summary>
    /// Sets the latch before invoking listeners, so a listener that calls AddAwakenDirect cannot
    /// re-enter here through that path.
    /// </summary>
    private void TryGameOver()
    {
        awakenMaxTriggered = true;
        onAwakenMax?.Invoke();
        if (freezeAllOnGameOver && !keepParticlesActiveAtMaxLevel && accumulator != null && accumulator.tagConfigs != null)
        {
            foreach (var cfg in accumulator.tagConfigs)
            {
                if (cfg == null) continue;
                cfg.isLocked = true;
            }
        }

        if (enableDebugLog)
            Debug.Log($"[BrushLevelCoordinator3Way] 覚醒MAX → GameOver（Freeze={(freezeAllOnGameOver&&!keepParticlesActiveAtMaxLevel ? "ON" : "OFF(KeepParticles)")}）", this);
    }

    /// <summary>
    /// Sends the current gauge when forced or never sent, otherwise only when it moved far enough
    /// or hit an edge. For example, with a threshold of 0.1, going from 42.0 to 42.05 is skipped
    /// while 42.0 to 42.3 is sent. A send held back by the interval leaves lastNotifiedAwaken
    /// unchanged, so the difference keeps growing until a later send.
    /// </summary>
    private void TryNotifyAwakenUI(bool force)
    {
        if (onAwakenValue100Changed == null) return;

        // 初期 or 強制
        if (force || lastNotifiedAwaken < -900f)
        {
            onAwakenValue100Changed.Invoke(awakenCurrent);
            lastNotifiedAwaken = awakenCurrent;
            lastUiNotifyTime = Time.unscaledTime;
            return;
        }

        float delta = Mathf.Abs(awakenCurrent - lastNotifiedAwaken);
        // The clamps write exactly 0 or 100, so these exact comparisons match the values at the
        // ends of the range.
        bool isEdge = (awakenCurrent == 0f || awakenCurrent == 100f);

        // 通知しきい値（未設定なら 0 で常時通知に近い挙動）
        float thr = (awakenNotifyThreshold < 0f) ? 0f : awakenNotifyThreshold;

        // しきい値を超えた ＝ 1度は通知する
        // ＋ 0/100端に達したらしきい値無視で必ず通知
        if (delta >= thr || isEdge)
        {
            // 端でない通常通知は最小インターバルで間引き
            if (!isEdge && minUiNotifyInterval > 0f)
            {
                float now = Time.unscaledTime;
                if (lastUiNotifyTime > -900f && (now - lastUiNotifyTime) < minUiNotifyInterval)
                    return; // まだ送らない（値は lastNotifiedAwaken を更新しない＝次に再評価）
            }

            onAwakenValue100Changed.Invoke(awakenCurrent);
            lastNotifiedAwaken = awakenCurrent;
            lastUiNotifyTime = Time.unscaledTime;
        }
    }

    /// <summary>
    /// Applies a particle set only when the resolved relation differs from currentRelation, or once
    /// when a deferred first-frame apply is waiting.
    /// </summary>
    private void UpdateParticles(bool anyContact, LevelRelation rel)
    {
        if (isPaused)
        {
            anyContact = false; // パーティクルは停止させる
            rel = LevelRelation.None;
        }
        LevelRelation newState = anyContact ? rel : LevelRelation.None;
        bool changed = (newState != currentRelation);

        // Only a non-None state is blocked, so stopping is never delayed.
        bool firstBlocked = preventAutoPlayOnFirstFrame && !firstFramePassed && newState != LevelRelation.None;

        if (changed)
        {
            if ((int)particleLogLevel >= (int)ParticleLogLevel.Basic)
                Debug.Log($"[PLC3Way] RELATION {currentRelation} -> {newState}" + (firstBlocked ? " (blocked@first)" : ""), this);

            // Updated even when blocked, so the next frame sees no change; pendingParticleApply
            // carries the deferred apply forward.
            currentRelation = newState;
            onRelationChanged?.Invoke(currentRelation);

            if (firstBlocked)
            {
                // ★ここで止める＝初回フレームは停止維持。後続のPlay()は下のブロックで拾う
                if (autoRetryParticleApplyAfterFirstFrame)
                {
                    pendingParticleApply = true;
                    if ((int)particleLogLevel >= (int)ParticleLogLevel.Basic)
                        Debug.Log($"[PLC3Way] PENDING_APPLY set (first-frame block).", this);
                }
                return;
            }

            ApplyParticleStateFor(currentRelation);
            pendingParticleApply = false;
            return;
        }

        // 状態変化していないが、保留中で、今は初回フレーム保護が終わっていれば一度だけ適用
        if (pendingParticleApply && firstFramePassed)
        {
            if ((int)particleLogLevel >= (int)ParticleLogLevel.Basic)
                Debug.Log($"[PLC3Way] PENDING_APPLY consumed → apply current state: {currentRelation}", this);

            ApplyParticleStateFor(currentRelation);
            pendingParticleApply = false;
        }
    }

    /// <summary>
    /// Exactly one list plays for a real relation; None and any other value stop all three lists.
    /// </summary>
    private void ApplyParticleStateFor(LevelRelation state)
    {
        switch (state)
        {
            case LevelRelation.BrushLower:
                PlaySetLog(particlesLower, "LOWER");
                StopSetLog(particlesEqual, "EQUAL");
                StopSetLog(particlesHigher, "HIGHER");
                break;
            case LevelRelation.Equal:
                StopSetLog(particlesLower, "LOWER");
                PlaySetLog(particlesEqual, "EQUAL");
                StopSetLog(particlesHigher, "HIGHER");
                break;
            case LevelRelation.BrushHigher:
                StopSetLog(particlesLower, "LOWER");
                StopSetLog(particlesEqual, "EQUAL");
                PlaySetLog(particlesHigher, "HIGHER");
                break;
            default:
                StopSetLog(particlesLower, "LOWER");
                StopSetLog(particlesEqual, "EQUAL");
                StopSetLog(particlesHigher, "HIGHER");
                break;
        }
    }

    /// <summary>
    /// The first-frame check here is a second guard, independent of the one in UpdateParticles.
    /// </summary>
    private void PlaySetLog(List<ParticleSystem> list, string label)
    {
        if (list == null) return;

        if ((int)particleLogLevel >= (int)ParticleLogLevel.Basic)
            Debug.Log($"[PLC3Way] PLAYSET {label} count={list.Count}" +
                      ((preventAutoPlayOnFirstFrame && !firstFramePassed) ? " (blocked by preventAutoPlayOnFirstFrame)" : ""), this);

        if (preventAutoPlayOnFirstFrame && !firstFramePassed) return;

        int logged = 0;
        for (int i = 0; i < list.Count; i++)
        {
            var ps = list[i];
            if (!ps) continue;

            bool before = (int)particleLogLevel >= (int)ParticleLogLevel.PerParticle ? ps.isPlaying : false;
            // 非アクティブなら有効化（包含元が SetActive(false) の事故防止）
            if (forceActivateParticleObjects && !ps.gameObject.activeInHierarchy)
                ps.gameObject.SetActive(true);
            // Clearのみ
            if (particleClearOnPlay) ps.Clear(true);

            // ★ PlayOnAwakeに関係なく Play() を呼ぶモード
            if (ignorePlayOnAwakeAndAlwaysPlay)
            {
                // Play is skipped for systems already playing, so repeated calls do not restart
                // them.
                if (!ps.isPlaying) ps.Play(true); // withChildren=true
            }
            else
            {
                // 保護（初期フレームで生まれたシステムは PlayOnAwake=false で止めておく）
                if (ps.main.playOnAwake && !ps.isPlaying) ps.Play(true);
                else if ((int)particleLogLevel >= (int)ParticleLogLevel.PerParticle && logged < particleLogMaxItems)
                {
                    Debug.Log($"[PLC3Way]  SKIP Play() (playOnAwake=false) ps='{ps.name}'", ps);
                    logged++;
                }
            }
            bool after = ps.isPlaying;

            if ((int)particleLogLevel >= (int)ParticleLogLevel.PerParticle && logged < particleLogMaxItems)
            {
                Debug.Log($"[PLC3Way]   ps='{ps.name}' before={(before ? "Playing" : "Stopped")} -> after={(after ? "Playing" : "Stopped")} path={GetTransformPath(ps.transform)}", ps);
                logged++;
            }
        }
    }

    /// <summary>
    /// StopEmitting lets the particles already emitted finish their lifetimes, unlike the immediate
    /// clear in StopAndClearSet.
    /// </summary>
    private void StopSetLog(List<ParticleSystem> list, string label)
    {
        if (list == null) return;

        if ((int)particleLogLevel >= (int)ParticleLogLevel.Basic)
            Debug.Log($"[PLC3Way] STOPSET {label} count={list.Count}", this);

        int logged = 0;
        for (int i = 0; i < list.Count; i++)
        {
            var ps = list[i];
            if (!ps) continue;

            bool before = (int)particleLogLevel >= (int)ParticleLogLevel.PerParticle ? ps.isPlaying : false;
            if (ps.isPlaying)
                ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);

            bool after = ps.isPlaying;

            if ((int)particleLogLevel >= (int)ParticleLogLevel.PerParticle && logged < particleLogMaxItems)
            {
                Debug.Log($"[PLC3Way]   ps='{ps.name}' before={(before ? "Playing" : "Stopped")} -> after={(after ? "Playing" : "Stopped")} path={GetTransformPath(ps.transform)}", ps);
                logged++;
            }
        }
    }

    // 深すぎる階層でもOKだが、ログ用途なので浅いほうが読みやすい
    private string GetTransformPath(Transform t)
    {
        if (t == null) return "(null)";
        int count = 0;
        for (Transform cur = t; cur != null && count < 5; cur = cur.parent)
        {
            dbgPathBuf[count++] = cur.name;
        }
        dbgSB ??= new System.Text.StringBuilder(128);
        dbgSB.Length = 0;
        for (int i = count - 1; i >= 0; i--)
        {
            if (i != count - 1) dbgSB.Append('/');
            dbgSB.Append(dbgPathBuf[i]);
        }
        return dbgSB.ToString();
    }
    /// <summary>
    /// Used from Start: StopEmittingAndClear removes particles immediately, and the optional Clear
    /// repeats that for the child systems.
    /// </summary>
    private void StopAndClearSet(List<ParticleSystem> list, bool clear)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; i++)
        {
            var ps = list[i];
            if (!ps) continue;
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            if (clear) ps.Clear(true);
        }
    }

    /// <summary>
    /// Copies five tuning values without touching the gauge or the running timers; a decay timer
    /// already counting keeps its old value until the next increasing frame.
    /// </summary>
    public void ApplyAwakenTemplateByIndex(int index)
    {
        if (awakenTemplates == null) return;
        if (index < 0 || index >= awakenTemplates.Count)
        {
            if (enableDebugLog) Debug.Log($"[BrushLevelCoordinator3Way] ApplyAwakenTemplateByIndex: index out of range -> {index}", this);
            return;
        }

        var t = awakenTemplates[index];

        // 値を適用
        awakenBaseIncreaseRate = (t.baseIncreaseRate < 0f) ? 0f : t.baseIncreaseRate;
        awakenBaseDecayRate = (t.baseDecayRate < 0f) ? 0f : t.baseDecayRate;
        awakenDecayDelay = (t.decayDelay < 0f) ? 0f : t.decayDelay;
        awakenNotifyThreshold = (t.notifyThreshold < 0f) ? 0f : t.notifyThreshold;
        minUiNotifyInterval = (t.minNotifyInterval < 0f) ? 0f : t.minNotifyInterval;

        currentAwakenTemplateIndex = index;

        // 通知
        onAwakenTemplateApplied?.Invoke(index);

        if (enableDebugLog)
            Debug.Log($"[BrushLevelCoordinator3Way] ApplyAwakenTemplateByIndex: #{index} ('{t.name}') applied.", this);
    }

    /// <summary>
    /// The first matching name wins, so later templates with the same name are never reached.
    /// </summary>
    public void ApplyAwakenTemplateByName(string templateName)
    {
        if (awakenTemplates == null || string.IsNullOrEmpty(templateName)) return;

        for (int i = 0; i < awakenTemplates.Count; i++)
        {
            if (awakenTemplates[i].name == templateName)
            {
                ApplyAwakenTemplateByIndex(i);
                return;
            }
        }

        if (enableDebugLog)
            Debug.Log($"[BrushLevelCoordinator3Way] ApplyAwakenTemplateByName: not found -> '{templateName}'", this);
    }

    /// <summary>
    /// Wraps from the last template back to 0.
    /// </summary>
    public void ApplyNextAwakenTemplate()
    {
        if (awakenTemplates == null || awakenTemplates.Count == 0) return;

        int idx = currentAwakenTemplateIndex + 1;
        if (idx >= awakenTemplates.Count) idx = 0;
        ApplyAwakenTemplateByIndex(idx);
    }

    /// <summary>
    /// Wraps from index 0, or from -1, to the last template.
    /// </summary>
    public void ApplyPrevAwakenTemplate()
    {
        if (awakenTemplates == null || awakenTemplates.Count == 0) return;

        int idx = currentAwakenTemplateIndex - 1;
        if (idx < 0) idx = awakenTemplates.Count - 1;
        ApplyAwakenTemplateByIndex(idx);
    }

    public int GetCurrentAwakenTemplateIndex()
    {
        return currentAwakenTemplateIndex;
    }
    public void SetManualOverrideParticles(bool enable)
    {
        manualOverrideParticles = enable;
    }

    /// <summary>
    /// Out-of-range values are clamped; for example, 7 becomes BrushHigher and -2 becomes None.
    /// </summary>
    public void SetManualOverrideRelation(int rel)
    {
        // 0=None,1=BrushLower,2=Equal,3=BrushHigher
        if (rel < 0) rel = 0; else if (rel > 3) rel = 3;
        manualOverrideRelation = (LevelRelation)rel;
    }

    /// <summary>
    /// Leaves the override on, so every later Update keeps choosing Equal until
    /// ReleaseManualOverride. The immediate call is still subject to pause and to the first-frame
    /// guard.
    /// </summary>
    public void ForcePlayEqualOnce()
    {
        manualOverrideParticles = true;
        manualOverrideRelation = LevelRelation.Equal;
        UpdateParticles(true, LevelRelation.Equal);
    }

    public void ReleaseManualOverride()
    {
        manualOverrideParticles = false;
    }

    private void PLogFrameSummary(int brushLv, bool anyContact, float maxPointMul, float maxAwakenMul, LevelRelation domRel)
    {
        if ((int)particleLogLevel < (int)ParticleLogLevel.Basic) return;
        Debug.Log($"[PLC3Way] FRAME brushLv={brushLv} contact(total={dbgTouchedCount}, included={dbgIncludedCount}, locked={dbgLockedTouchCount}) pointMul={maxPointMul} awakenMul={maxAwakenMul} rel={(anyContact ? domRel.ToString() : "None")}", this);
    }

    /// <summary>
    /// Lists only tags that are touching, included or locked, and stops at particleLogMaxItems
    /// entries, appending " ..." when it does.
    /// </summary>
    private void PLogContactsDetail(int brushLv)
    {
        if ((int)particleLogLevel < (int)ParticleLogLevel.Verbose) return;
        var cfgs = accumulator.tagConfigs;
        if (cfgs == null) return;
        dbgSB = dbgSB ?? new System.Text.StringBuilder(256);
        dbgSB.Length = 0;
        dbgSB.Append("[PLC3Way] CONTACTS detail: brushLv=").Append(brushLv);
        int shown = 0;
        for (int i = 0; i < cfgs.Length; i++)
        {
            if (shown >= particleLogMaxItems)
            {
                dbgSB.Append(" ...");
                break;
            }
            var cfg = cfgs[i];
            if (cfg == null) continue;
            bool include = touchedThisFrame != null && i < touchedThisFrame.Length && touchedThisFrame[i];
            if (!cfg.isTouching && !include && !cfg.isLocked) continue;

            dbgSB.Append("\n  [").Append(i).Append("] tag=").Append(cfg.targetTag)
                 .Append(" bodyLv=").Append(bodyLevels != null && i < bodyLevels.Length ? bodyLevels[i] : 1)
                 .Append(" touching=").Append(cfg.isTouching ? "T" : "F")
                 .Append(" locked=").Append(cfg.isLocked ? "T" : "F")
                 .Append(" included=").Append(include ? "T" : "F");
            shown++;
        }
        Debug.Log(dbgSB.ToString(), this);
    }
}
