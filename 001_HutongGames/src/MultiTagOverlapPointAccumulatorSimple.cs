/*
 * Each frame this component finds colliders in a small sphere around its object. For each
 * configured tag that one of those colliders carries, it raises that tag's points toward the tag's
 * own maximum after an optional start delay, unless the component is paused or the tag is locked.
 * The points of the tags that count toward level are summed, and the highest sum seen is kept. A
 * level is derived from that peak in fixed steps, with an offset that lets the progress gauge
 * restart at zero for each level. Two special tags stay out of that sum, drive their own UI value
 * events, and grant one bonus level once both are full. Level, progress and one-shot threshold
 * events report to listeners, and public methods let other code add or reset points, lock tags,
 * override the current level or grant levels, after Awake has sized the hit buffer and resolved
 * the special tags that Update reads.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

/// <summary>
/// A negative order makes Unity run this component's Awake and Update before scripts at the default
/// order 0, so those scripts read the level and points already updated for the frame.
/// </summary>
[DefaultExecutionOrder(-50)]
public class MultiTagOverlapPointAccumulatorSimple : MonoBehaviour
{
    /// <summary>
    /// Per-tag state: the visible fields are serialized settings, and the hidden fields below are
    /// runtime bookkeeping written by Update and the public tag methods.
    /// </summary>
    [System.Serializable]
    public class TagPointConfig
    {
        [Header("タグ設定")]
        public string targetTag = "Target";

        /// <summary>
        /// FormerlySerializedAs keeps values stored under the old field name when scenes and
        /// prefabs load.
        /// </summary>
        [Tooltip("この部位（タグ）の身体Lv（1/2/3…）※今後の拡張用")]
        [FormerlySerializedAs("requiredLevel")]
        [Range(1, 10)]
        public int bodyLevel = 1;

        /// <summary>
        /// Seconds of continuous contact before points start rising; the wait starts over whenever
        /// contact is lost, the component is paused, or the value reaches its max.
        /// </summary>
        [Tooltip("接触開始から加算開始までの遅延")]
        public float delayBeforeAdding = 0f;
        /// <summary>
        /// Points per second while touching; Update adds rate times Time.deltaTime, so a rate of 10
        /// on a 0.02 s frame adds 0.2.
        /// </summary>
        [Header("加算設定（接触中のみ）")]
        [Tooltip("接触中の毎秒加算量（倍率のベース値）")]
        public float pointIncreaseRate = 10f;

        /// <summary>
        /// A maxPoint of 0 stops Update from ever adding to this tag, because currentPoint can
        /// never be below it.
        /// </summary>
        [Header("ポイント上限")]
        [Min(0f), Tooltip("このタグの最大値（0 以上）。UI 正規化は current / maxPoint で計算")]
        public float maxPoint = 100f;

        /// <summary>
        /// Kept within 0..maxPoint by Awake and by every method here that writes it.
        /// </summary>
        [Header("状態（現在値）")]
        [Min(0f), Tooltip("現在値。実行中は 0..maxPoint にクランプ")]
        public float currentPoint = 0f;

        /// <summary>
        /// Re-armed by ResetPoints, ResetAllPoints, SetMaxPoint when the value ends up below the
        /// new max, and by the point reset on granted levels.
        /// </summary>
        [Tooltip("このタグが maxPoint に到達した時に1回だけ発火")]
        public UnityEvent onMaxPointReached;

        /// <summary>
        /// A locked tag gains points in Update and AddPoint only while allowIncreaseWhenLocked is
        /// true, and it is left out of the level sum while excludeLockedTagsFromLevelCalc is true.
        /// </summary>
        [Header("ロック（ポイント加算そのものを無効化）")]
        [Tooltip("ON でこのタグ自体の加算を止めます（UI更新や他機能は継続）")]
        public bool isLocked = false;

        /// <summary>
        /// Caps this tag's share of the level sum at contributionBaselineAtLock while currentPoint
        /// itself keeps rising; clearing the flag lets the full value count again, which can lift
        /// the sum past its peak at once.
        /// </summary>
        [Header("Lv寄与ロック（増加分のみ抑止）")]
        [Tooltip("ON にすると、ON時点の currentPoint を上限としてLv計算への寄与が増えません（タグ自体の currentPoint は増加）")]
        public bool lockContributionToLevel = false;
        /// <summary>
        /// Set by LockContributionToLevel, and by Awake for tags serialized with the flag on, so a
        /// value stored here in the scene is replaced at start.
        /// </summary>
        [Tooltip("寄与ロックON時点の currentPoint（この値を超える寄与はLv計算に入れない）")]
        [HideInInspector] public float contributionBaselineAtLock = 0f;

        /// <summary>
        /// Counts down from delayBeforeAdding in scaled time; points flow once it is at or below
        /// zero.
        /// </summary>
        [HideInInspector] public float delayTimer = 0f;
        /// <summary>
        /// True while a contact run is in progress; only a change from false to true reloads
        /// delayTimer.
        /// </summary>
        [HideInInspector] public bool isAddingPoints = false;
        /// <summary>
        /// Latch for onMaxPointReached, so the event fires once per fill rather than on every frame
        /// spent at max.
        /// </summary>
        [HideInInspector] public bool hasTriggeredMaxEvent = false;
        /// <summary>
        /// Contact result of the latest Update, written even while paused or locked.
        /// </summary>
        [HideInInspector] public bool isTouching = false;
    }

    [Header("検出設定")]
    [SerializeField] private float detectionRadius = 0.1f;
    /// <summary>
    /// Only colliders on these layers are returned by the sphere query; tags are then matched per
    /// collider.
    /// </summary>
    [SerializeField] private LayerMask targetLayer;

    /// <summary>
    /// Read once in Awake to size the hit buffer. The query stores at most this many hits, so when
    /// more colliders overlap, some tags may go unseen that frame.
    /// </summary>
    [Header("NonAlloc バッファ上限（基本 2 でOK）")]
    [SerializeField] private int maxColliders = 2;

    /// <summary>
    /// Most lookups by name act on the first matching entry, but LockTag, UnlockTag and ResetPoints
    /// change every entry with that name.
    /// </summary>
    [Header("タグごとの設定（配列）")]
    public TagPointConfig[] tagConfigs = new TagPointConfig[0];

    /// <summary>
    /// Peak-sum points per level; every use applies Max(1, ...), so 0 or a negative value acts as
    /// 1.
    /// </summary>
    [Header("感度Lv（筆Lv）")]
    [Tooltip("合計最高到達ポイント / この値 で +1（最低1）")]
    [SerializeField] private int sensitivityLevelStep = 100;

    [Header("筆レベル管理（現在値・初期値・通知）")]
    [SerializeField, Tooltip("ゲーム開始時の初期筆Lv（最低1）")]
    private int startLevel = 1;

    /// <summary>
    /// When true, locked tags keep gaining points in Update and AddPoint; when false, locking stops
    /// their gain.
    /// </summary>
    [SerializeField, Tooltip("ロック中（isLocked）のタグは加算しない")]
    private bool allowIncreaseWhenLocked = false;

    /// <summary>
    /// A value of 0 or less means no cap; ClampLevel applies the cap to every level this class
    /// sets.
    /// </summary>
    [SerializeField, Tooltip("Lv上限（0なら無制限）")]
    private int sensitivityLevelCap = 0;

    /// <summary>
    /// Raised with the new highest level whenever it grows, from Update's automatic path and from
    /// IncreaseLevelBy.
    /// </summary>
    [SerializeField, Tooltip("Lvアップ時（新Lvを引数）")]
    private UnityEvent<int> onLevelUp;

    /// <summary>
    /// While true, Update holds the current level at manualLevel instead of the highest reached
    /// level; the highest level still advances underneath.
    /// </summary>
    [SerializeField, Tooltip("現在Lvの手動上書きを有効化（trueで現在LvはmanualLevelに固定）")]
    private bool manualOverrideLevel = false;

    [SerializeField, Tooltip("manualOverrideLevel=true のときに使用する現在Lv")]
    private int manualLevel = 1;

    /// <summary>
    /// Mirror of currentSensitivityLevel for the Inspector, overwritten whenever the level is set
    /// and on frames with no change.
    /// </summary>
    [SerializeField, Tooltip("Inspectorで確認用の現在Lv（読み取り用目安。スクリプト内で自動更新）")]
    private int inspectorCurrentLevelView = 1;

    // 内部状態
    private int lastLevelUpFrame = -1;              // 重複抑止用
    /// <summary>
    /// Starts far in the past so the first request passes any minLevelUpInterval below 999 seconds;
    /// both stamps are written only by IncreaseLevelBy.
    /// </summary>
    private float lastLevelUpTime = -999f;          // 秒ベースの抑止用
    /// <summary>
    /// Highest level reached through points or granted levels; it drives the current level unless
    /// the manual override is on.
    /// </summary>
    private int highestLevelReached = 1;
    /// <summary>
    /// Starts at 1, so Awake raises onCurrentLevelChanged only when the start level differs from 1.
    /// </summary>
    private int currentSensitivityLevel = 1;

    [SerializeField, Tooltip("現在Lvが変化したときに通知（現在Lvを引数）")]
    private UnityEvent<int> onCurrentLevelChanged;

    /// <summary>
    /// Allocated in Awake and reused by the overlap query each frame, so the query creates no new
    /// array per frame.
    /// </summary>
    private Collider[] hitsBuffer;

    /// <summary>
    /// Peak of the level sum. No method here lowers it, so dropping or resetting tag points never
    /// takes a level back.
    /// </summary>
    private float highestTotalRaw = 0f;
    /// <summary>
    /// The part of the peak already spent on earlier levels; the gauge reads the peak minus this
    /// offset.
    /// </summary>
    private float consumedRawOffset = 0f;
    private int rawOffsetLevel = 1;                 // consumedRawOffset が対応するLv
    /// <summary>
    /// One-shot latch for onBothSpecialTagsMax and its bonus level; only ResetDualMaxGate clears
    /// it.
    /// </summary>
    private bool bothSpecialMaxFired = false;

    /// <summary>
    /// Compared against tag names, so any entry whose name is listed here, or equals a special
    /// tag's name, is left out of the sum.
    /// </summary>
    [Header("Lv計算から除外するタグ（specialTagA/Bは自動で除外）")]
    [SerializeField] private string[] excludedFromLevelCalcTags = new string[0];

    /// <summary>
    /// The names are resolved to array indices in Awake, OnValidate and SetSpecialTags. A name that
    /// no entry carries leaves that side unresolved, which silences its UI events and keeps the
    /// dual-max event from firing.
    /// </summary>
    [Header("UI連携する2つのタグ（ランタイム用）")]
    [SerializeField] private string specialTagA = "SpecialA";
    [SerializeField] private string specialTagB = "SpecialB";

    /// <summary>
    /// Each trigger fires its event once until it is reset; Awake clears all fired flags.
    /// </summary>
    [Header("Lv/Pointしきい値イベント（任意の複数設定）")]
    [SerializeField] private LevelPointTrigger[] levelPointTriggers = new LevelPointTrigger[0];

    [Tooltip("specialTagA の値をUIへ通知（0..maxPointA）")]
    [SerializeField] private UnityEvent<float> onSpecialTagAValue;

    [Tooltip("specialTagA の正規化値をUIへ通知（0..1 = 値 / maxPointA）")]
    [SerializeField] private UnityEvent<float> onSpecialTagANormalized;

    [Tooltip("specialTagB の値をUIへ通知（0..maxPointB）")]
    [SerializeField] private UnityEvent<float> onSpecialTagBValue;

    [Tooltip("specialTagB の正規化値をUIへ通知（0..1 = 値 / maxPointB）")]
    [SerializeField] private UnityEvent<float> onSpecialTagBNormalized;

    /// <summary>
    /// When true, Awake sends a forced progress event even though nothing has changed yet.
    /// </summary>
    [Tooltip("Awake直後にも現在の進捗を通知（UI初期表示のズレ対策）")]
    [SerializeField] private bool emitProgressOnAwake = true;

    [Tooltip("両方のspecialTagがMAX到達時に発火（1回きり）")]
    [SerializeField] private UnityEvent onBothSpecialTagsMax;

    [Header("レベル進捗（UI連携）")]
    [Tooltip("進捗が変化したとき 0..100% を通知")]
    [SerializeField] private UnityEvent<float> onLevelProgress100Changed;

    [Tooltip("進捗が変化したとき 0..1 を通知")]
    [SerializeField] private UnityEvent<float> onLevelProgress01Changed;

    /// <summary>
    /// When true, Update's progress call sends every frame whether or not the value moved.
    /// </summary>
    [Tooltip("毎フレーム通知（基本OFF推奨。ONで変化が無くても通知）")]
    [SerializeField] private bool emitProgressEveryFrame = false;

    /// <summary>
    /// Pausing halts only point growth in Update; the level, UI, trigger and progress steps still
    /// run every frame.
    /// </summary>
    [Header("一時停止")]
    [Tooltip("ONの間、ポイントの加算処理を停止します（接触判定は継続）")]
    [SerializeField] private bool isPaused = false;


    [Header("デバッグ")]
    [Tooltip("デバッグログ（初期OFF）")]
    [SerializeField] private bool enableDebugLog = false;

    [Tooltip("進捗の内部計算値も詳しく出力（必要時のみON）")]
    [SerializeField] private bool debugLogProgressDetail = false;

    /// <summary>
    /// Used by RequestLevelUp; a value below 1 is treated as 1 there.
    /// </summary>
    [Header("デバッグ操作（UnityEvent/コンテキストメニュー）")]
    [Min(1), Tooltip("RequestLevelUp() で増やすデフォルト増分")]
    [SerializeField] private int debugDefaultLevelDelta = 1;

    /// <summary>
    /// Gates only the private context-menu entries, not the public Request methods.
    /// </summary>
    [Tooltip("コンテキストメニュー経由の操作を有効にする（無効でもメニューは表示されますが、処理は即時return）")]
    [SerializeField] private bool enableDebugContextMenu = true;

    /// <summary>
    /// When true, each granted level moves the offset up to the peak, so the gauge shows 0 while
    /// the points stay as they are.
    /// </summary>
    [Header("レベルアップ時の振る舞い")]
    [Tooltip("レベルアップ直後に“筆Lvゲージ（進捗）”を0にリセット（ポイント実値は保持）")]
    [SerializeField] private bool resetProgressToZeroOnLevelUp = true;

    /// <summary>
    /// Locked tags drop out of the sum, but the peak keeps whatever they added before.
    /// </summary>
    [Tooltip("Lv計算でロック中(isLocked)のタグを常に除外する")]
    [SerializeField] private bool excludeLockedTagsFromLevelCalc = true;

    [Tooltip("タグポイントリセット時、ロック中のタグは対象外にする")]
    [SerializeField] private bool excludeLockedTagsFromTagReset = true;

    /// <summary>
    /// Applies to granted levels only; automatic level-ups in Update do not reset points.
    /// </summary>
    [Tooltip("（任意）レベルアップ時に各タグのcurrentPointをリセットする")]
    [SerializeField] private bool alsoResetTagPointsOnLevelUp = false;

    /// <summary>
    /// Compares Time.frameCount with the frame of the last granted level; only IncreaseLevelBy
    /// stamps and checks it.
    /// </summary>
    [Header("重複レベルアップ抑止")]
    [Tooltip("同一フレーム中に複数回のレベルアップ要求があっても1回に抑止")]
    [SerializeField] private bool preventLevelUpDuplicateInSameFrame = true;

    /// <summary>
    /// Measured in unscaled time, so changes to the time scale do not stretch it.
    /// </summary>
    [Tooltip("短時間の連続レベルアップも抑止（秒）。0で無効。Update順のズレ対策などに")]
    [SerializeField] private float minLevelUpInterval = 0f;

    // 差分検知
    private float lastSpecialA = -1f, lastSpecialB = -1f;
    /// <summary>
    /// Resolved indices of the special tags, -1 when unresolved. lastSpecialA and lastSpecialB
    /// start at -1, so the first UI send always passes the change test.
    /// </summary>
    private int specialAIndex = -1, specialBIndex = -1;

    /// <summary>
    /// Negative until the first progress event is sent, which makes that first event go out.
    /// </summary>
    private float lastProgress01 = -1f;

    #region Unity Lifecycle

    /// <summary>
    /// Order matters here: the buffer must exist before Update queries, the indices must be
    /// resolved before the UI send and the level sum read them, and contribution baselines are
    /// taken from the serialized values. Example: startLevel 0 with cap 0 gives Lv1, and startLevel
    /// 8 with cap 5 gives Lv5, which also becomes the level the zero offset belongs to.
    /// </summary>
    private void Awake()
    {
        // A zero-length buffer would make the query report nothing, so at least one slot is kept.
        if (maxColliders < 1) maxColliders = 1;
        hitsBuffer = new Collider[maxColliders];

        int initialLv = Mathf.Max(1, startLevel);
        if (sensitivityLevelCap > 0) initialLv = Mathf.Min(initialLv, sensitivityLevelCap);

        highestLevelReached = initialLv;
        consumedRawOffset = 0f;
        rawOffsetLevel = initialLv;

        ResolveSpecialTagIndices();
        InitializeContributionBaselines();
        ClampAllCurrentToMax();

        // Raises onCurrentLevelChanged only when the start level differs from the initial value of
        // 1.
        SetCurrentLevelInternal(initialLv, true);

        // Forced so the UI gets the special tag values even when they match the defaults.
        SendSpecialTagUIEvents(true);
        // Clears fired flags that may have been serialized as true.
        ResetAllLevelPointTriggers();

        if (emitProgressOnAwake) EmitProgressChangedEvent(true);
    }

    /// <summary>
    /// Edit-time pass that keeps serialized values in their ranges. It returns early in play mode,
    /// so Inspector edits at runtime are not rewritten, and it re-resolves the special tag indices
    /// so the editor state follows the names.
    /// </summary>
    private void OnValidate()
    {
        if (Application.isPlaying) return; // 実行中は最小限に
        if (maxColliders < 1) maxColliders = 1;
        if (startLevel < 1) startLevel = 1;
        if (manualLevel < 1) manualLevel = 1;
        if (sensitivityLevelStep < 1) sensitivityLevelStep = 1;
        if (minLevelUpInterval < 0f) minLevelUpInterval = 0f;
        if (consumedRawOffset < 0f) consumedRawOffset = 0f;

        if (tagConfigs != null)
        {
            for (int i = 0; i < tagConfigs.Length; i++)
            {
                var t = tagConfigs[i];
                if (t == null) continue;
                if (t.maxPoint < 0f) t.maxPoint = 0f;
                if (t.currentPoint < 0f) t.currentPoint = 0f;
                if (t.currentPoint > t.maxPoint) t.currentPoint = t.maxPoint;
            }
        }

        ResolveSpecialTagIndices();

        if (levelPointTriggers != null)
        {
            for (int i = 0; i < levelPointTriggers.Length; i++)
            {
                var t = levelPointTriggers[i];
                if (t == null) continue;
                if (t.triggerLevel < 1) t.triggerLevel = 1;
                if (t.thresholdPoint < 0f) t.thresholdPoint = 0f;
            }
        }
    }

    /// <summary>
    /// Runs the frame in a fixed order: contact and point growth, then the level sum and automatic
    /// levels, then the special tag UI and dual-max bonus, then threshold triggers, and finally the
    /// progress event. Later steps read what earlier ones wrote, so a trigger can fire in the same
    /// frame that the level or points it waits for are reached.
    /// </summary>
    private void Update()
    {
        // 0) 対象オーバーラップ検出（NonAlloc）
        int hitCount = Physics.OverlapSphereNonAlloc(transform.position, detectionRadius, hitsBuffer, targetLayer);

        // 1) 各タグの接触判定→加算（ロック中は加算しない）
        for (int ai = 0; ai < tagConfigs.Length; ai++)
        {
            TagPointConfig cfg = tagConfigs[ai];
            if (cfg == null) continue;

            // A tag counts as touched if any stored hit carries it; an empty targetTag never
            // matches, and null or destroyed entries fail the implicit bool check on col.
            bool rangeContact = false;
            for (int bi = 0; bi < hitCount; bi++)
            {
                Collider col = hitsBuffer[bi];
                if (col && !string.IsNullOrEmpty(cfg.targetTag) && col.CompareTag(cfg.targetTag))
                {
                    rangeContact = true;
                    break;
                }
            }
            // Stored before the pause and lock checks, so isTouching keeps reporting contact while
            // no points are added.
            cfg.isTouching = rangeContact;

            bool wantsToAdd = rangeContact;
            if (cfg.isLocked && !allowIncreaseWhenLocked) wantsToAdd = false;

            // Pausing drops the run flag, so after resuming, the start delay is served again from
            // the beginning.
            if (isPaused)
            {
                cfg.isAddingPoints = false;
                continue;
            }

            float maxClamp = Mathf.Max(0f, cfg.maxPoint);
            // A full value ends the run, so if the max is raised later, the delay is served again
            // before points flow.
            if (wantsToAdd && cfg.currentPoint < maxClamp)
            {
                // Only the first frame of a run reloads the timer; later frames keep counting it
                // down.
                if (!cfg.isAddingPoints)
                {
                    cfg.delayTimer = cfg.delayBeforeAdding;
                    cfg.isAddingPoints = true;
                }

                // The frame that takes the timer to zero or below adds nothing, and adding starts
                // on the next frame; with a delay of 0 the timer is never above zero, so points
                // flow on the first frame of the run.
                if (cfg.delayTimer > 0f)
                {
                    cfg.delayTimer -= Time.deltaTime;
                }
                else
                {
                    // Growth is frame-rate independent and clamped to max: a rate of 10 on a 0.016
                    // s frame adds 0.16.
                    cfg.currentPoint = Mathf.Min(maxClamp, cfg.currentPoint + cfg.pointIncreaseRate * Time.deltaTime);
                    // Fires once per fill; the latch stays set while the value sits at max.
                    if (!cfg.hasTriggeredMaxEvent && cfg.currentPoint >= maxClamp)
                    {
                        cfg.hasTriggeredMaxEvent = true;
                        cfg.onMaxPointReached?.Invoke();
                        DebugLog($"Tag '{cfg.targetTag}' reached MAX ({maxClamp}).");
                    }
                }
            }
            else
            {
                // No contact, a blocking lock or a full value ends the run and sets up the delay
                // for the next one.
                cfg.isAddingPoints = false;
            }
        }

        // 2) Lv用の合計（Raw）を算出（specialは除外、Lv計算専用タグも除外、ロック除外）
        float totalRaw = 0f;
        // Skipped from the sum: the special tags by index, names that are listed as excluded or
        // equal a special tag's name, and locked tags while that option is on.
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t == null) continue;
            if (i == specialAIndex || i == specialBIndex) continue;
            if (IsExcludedFromLevelCalc(t.targetTag)) continue;
            if (excludeLockedTagsFromLevelCalc && t.isLocked) continue;

            // Each value is clamped to 0..maxPoint before summing, so an out-of-range stored value
            // cannot inflate the total.
            float curr = Mathf.Min(Mathf.Max(0f, t.currentPoint), Mathf.Max(0f, t.maxPoint));

            // With the contribution lock on, the tag adds at most its baseline. Example: baseline
            // 40, current 70 and max 100 add 40.
            if (t.lockContributionToLevel)
            {
                float baseClamped = Mathf.Min(t.contributionBaselineAtLock, Mathf.Max(0f, t.maxPoint));
                if (curr > baseClamped) curr = baseClamped;
            }

            totalRaw += curr;
        }

        // Only a new peak is kept, so a falling sum leaves level and progress where they were
        // until the sum climbs back past the old peak. Example: with a peak of 180 and points
        // reset to 0, the first 180 points regained move nothing.
        if (totalRaw > highestTotalRaw) highestTotalRaw = totalRaw;

        int step = Mathf.Max(1, sensitivityLevelStep);
        // Level comes from the peak total, not the live total, so lowering or resetting tag points
        // never lowers the level. The offset is subtracted so progress can restart at zero without
        // discarding the peak. Example: peak 250, offset 0 at Lv1, step 100 gives 1+floor(2.5) = Lv3.
        float effectiveRaw = highestTotalRaw - consumedRawOffset;
        if (effectiveRaw < 0f) effectiveRaw = 0f;
        // Always at least 1, and counted from the level the offset belongs to. With offset 200 at
        // Lv3 and peak 250, effectiveRaw is 50 and this yields Lv3.
        int computedLevel = Mathf.Max(1, rawOffsetLevel + Mathf.FloorToInt(effectiveRaw / step));
        // The cap is applied after the formula, so at the cap the offset stops advancing and the
        // gauge fills to 1 and stays there.
        if (sensitivityLevelCap > 0) computedLevel = Mathf.Min(computedLevel, sensitivityLevelCap);
        // The offset moves by whole steps only, which keeps the remainder as progress toward the
        // next level. Example: offset 0 at Lv1, a peak of 250 and a step of 100 move the offset to
        // 200 at Lv3, leaving 50, which is half a step.
        if (computedLevel > rawOffsetLevel)
        {
            consumedRawOffset += (computedLevel - rawOffsetLevel) * step;
            rawOffsetLevel = computedLevel;
        }

        // 新しい最高Lvに達したら通知（自動UI更新に使用）
        if (computedLevel > highestLevelReached)
        {
            // A jump over several levels in one frame raises onLevelUp once, with the final level.
            highestLevelReached = computedLevel;
            onLevelUp?.Invoke(highestLevelReached);
            DebugLog($"[LevelUp] 筆Lv {highestLevelReached}");
        }

        // 現在Lvの決定（Manual優先）
        int desiredCurrent = manualOverrideLevel ? ClampLevel(manualLevel) : highestLevelReached;
        // onCurrentLevelChanged fires only on an actual change; with the override on, manualLevel
        // is clamped to 1..cap each frame.
        if (desiredCurrent != currentSensitivityLevel)
        {
            SetCurrentLevelInternal(desiredCurrent, true);
        }
        else
        {
            inspectorCurrentLevelView = currentSensitivityLevel;
        }

        // 3) UIイベント
        SendSpecialTagUIEvents(false);

        // Checked after the UI send, so listeners see both full values before the bonus level. The
        // latch is set before the call, so a bonus refused by the guards in IncreaseLevelBy is not
        // requested again until ResetDualMaxGate.
        if (!bothSpecialMaxFired && AreBothSpecialTagsMax())
        {
            bothSpecialMaxFired = true;
            onBothSpecialTagsMax?.Invoke();
            DebugLog("[DualMAX] specialTagA/B が共にMAXに到達");
            IncreaseLevelBy(1);
        }

        // 4) しきい値イベント（Lv条件はOR。ignoreTriggerLevel=ONならLv無視で即評価）
        if (levelPointTriggers != null)
        {
            // Uses the level as it stands after this frame's level steps, including any dual-max
            // bonus.
            int curLv = currentSensitivityLevel;
            for (int i = 0; i < levelPointTriggers.Length; i++)
            {
                var trg = levelPointTriggers[i];
                if (trg == null) continue;
                if (!trg.enabled) continue;
                if (trg.hasFired) continue;

                // A level-bound trigger needs an exact match, so a trigger for Lv3 is passed over
                // if the level goes from 2 straight to 4; ignoreTriggerLevel drops the level
                // condition.
                bool lvCondition = trg.ignoreTriggerLevel || (curLv == trg.triggerLevel);
                if (lvCondition)
                {
                    // Reads the first entry with that name; an unknown name reads as 0, which
                    // already meets a threshold of 0.
                    float cur = GetCurrentPoint(trg.targetTag);
                    if (cur >= trg.thresholdPoint)
                    {
                        trg.hasFired = true;
                        trg.onTriggered?.Invoke();
                        DebugLog($"[Trigger] {(trg.ignoreTriggerLevel ? "(Lv無視) " : "")}Lv{trg.triggerLevel} & '{trg.targetTag}' >= {trg.thresholdPoint} → イベント発火");
                    }
                }
            }
        }

        // 5) 進捗通知
        EmitProgressChangedEvent(false);
    }

    #endregion

    #region Public API（外部から）

    public int GetCurrentSensitivityLevel() => currentSensitivityLevel;
    public int GetHighestLevelReached() => highestLevelReached; // 自動計算での到達最大

    /// <summary>
    /// Reads the same peak and offset as the level formula in Update, so the gauge and the level
    /// move together. Example: peak 250, offset 200 and step 100 give 0.5.
    /// </summary>
    public float GetCurrentSensitivityProgress01()
    {
        int step = Mathf.Max(1, sensitivityLevelStep);
        float effectiveRaw = highestTotalRaw - consumedRawOffset;
        if (effectiveRaw < 0f) effectiveRaw = 0f;
        // Progress is the share of one step, clamped to 0..1. Update moves the offset by whole
        // steps at each automatic level-up, so the gauge restarts per level and stays at 1 only
        // at the level cap.
        float within = (effectiveRaw / step);
        if (within < 0f) within = 0f;
        if (within > 1f) within = 1f;
        return within;
    }

    public float GetCurrentSensitivityProgress100() => GetCurrentSensitivityProgress01() * 100f;

    /// <summary>
    /// Turns the override on and pins the current level without touching the highest level, so
    /// automatic progress keeps counting in the background and shows once the override is cleared.
    /// </summary>
    public void ForceSetCurrentSensitivityLevel(int level)
    {
        manualOverrideLevel = true;
        manualLevel = ClampLevel(level);
        SetCurrentLevelInternal(manualLevel, true);
        EmitProgressChangedEvent(true);
    }

    /// <summary>
    /// Returns the current level to the highest reached level, which may have grown while the
    /// override was on.
    /// </summary>
    public void ClearManualOverrideAndSync()
    {
        manualOverrideLevel = false;
        SetCurrentLevelInternal(highestLevelReached, true);
        EmitProgressChangedEvent(true);
    }

    /// <summary>
    /// Only stores the value; nothing changes until ApplyStartLevelNow runs. Example: 7 with cap 5
    /// stores 5.
    /// </summary>
    public void SetStartLevel(int level)
    {
        startLevel = Mathf.Max(1, level);
        if (sensitivityLevelCap > 0 && startLevel > sensitivityLevelCap)
            startLevel = sensitivityLevelCap;
    }

    /// <summary>
    /// Rewrites the level bookkeeping so the start level holds with an empty gauge: the offset
    /// becomes the raw total that level needs, and the peak is raised to at least that. It can
    /// lower the highest level, and it does not raise onLevelUp.
    /// </summary>
    public void ApplyStartLevelNow()
    {
        int lvTarget = ClampLevel(startLevel);
        highestLevelReached = lvTarget;

        int step = Mathf.Max(1, sensitivityLevelStep);
        // Example: Lv3 with a step of 100 gives a baseline of 200. A peak already at 450 stays,
        // leaving 250 above the offset, so the next Update moves straight to Lv5.
        float baseline = (lvTarget - 1) * step;

        highestTotalRaw = Mathf.Max(highestTotalRaw, baseline);
        consumedRawOffset = baseline;
        rawOffsetLevel = lvTarget;

        SetCurrentLevelInternal(lvTarget, true);
        EmitProgressChangedEvent(true);
        DebugLog($"[Init] StartLevel適用 → Lv={lvTarget} / rawBaseline={baseline}");
    }

    /// <summary>
    /// Spends the whole current peak as offset, so the gauge reads 0 and the next level needs one
    /// more step above that peak. Example: a peak of 250 at Lv3 with a step of 100 means Lv4 needs
    /// a peak of 350.
    /// </summary>
    public void ForceResetLevelProgressToZero()
    {
        consumedRawOffset = highestTotalRaw;
        rawOffsetLevel = highestLevelReached;
        EmitProgressChangedEvent(true);

        if (debugLogProgressDetail)
        {
            int step = Mathf.Max(1, sensitivityLevelStep);
            DebugLog($"[Progress] 手動リセット → 進捗0  (highestTotalRaw={highestTotalRaw}, offset={consumedRawOffset}, step={step})");
        }
        else
        {
            DebugLog("[Progress] 手動リセット → 進捗0");
        }
    }

    #endregion

    #region Public API（タグ操作）

    /// <summary>
    /// Returns the first entry with that name, capped at its max; an unknown name returns 0, so
    /// callers cannot tell it from an empty tag.
    /// </summary>
    public float GetCurrentPoint(string tag)
    {
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t != null && t.targetTag == tag)
                return Mathf.Min(t.currentPoint, Mathf.Max(0f, t.maxPoint));
        }
        return 0f;
    }

    /// <summary>
    /// Negative stored maxima read as 0, and an unknown name also gives 0.
    /// </summary>
    public float GetMaxPoint(string tag)
    {
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t != null && t.targetTag == tag) return Mathf.Max(0f, t.maxPoint);
        }
        return 0f;
    }

    /// <summary>
    /// Changes only the first entry with that name and pulls its value and contribution baseline
    /// down to fit. Raising the max above the value re-arms onMaxPointReached; after lowering, a
    /// value that now equals the max leaves the latch as it was.
    /// </summary>
    public void SetMaxPoint(string tag, float newMax)
    {
        if (newMax < 0f) newMax = 0f;
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t == null || t.targetTag != tag) continue;
            t.maxPoint = newMax;
            if (t.currentPoint > t.maxPoint) t.currentPoint = t.maxPoint;
            if (t.lockContributionToLevel && t.contributionBaselineAtLock > t.maxPoint)
                t.contributionBaselineAtLock = t.maxPoint;
            if (t.currentPoint < t.maxPoint) t.hasTriggeredMaxEvent = false;
            DebugLog($"[MaxPoint] '{tag}' -> {newMax}");
            break;
        }
    }

    /// <summary>
    /// Zeroes every entry with that name and re-arms their max events. The contribution baseline is
    /// only capped to max, not cleared, so a contribution-locked tag counts up to its old baseline
    /// again as it refills; the peak keeps levels and progress unchanged.
    /// </summary>
    public void ResetPoints(string tag)
    {
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t != null && t.targetTag == tag)
            {
                t.currentPoint = 0f;
                t.hasTriggeredMaxEvent = false;
                t.contributionBaselineAtLock = Mathf.Min(t.contributionBaselineAtLock, Mathf.Max(0f, t.maxPoint));
            }
        }
    }

    /// <summary>
    /// Acts on the first entry with that name only, and stops there if that entry is locked.
    /// Negative amounts subtract down to 0, and because the level uses the peak sum, subtracting
    /// never lowers level or progress.
    /// </summary>
    public void AddPoint(string tag, float amount)
    {
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t == null || t.targetTag != tag) continue;
            if (t.isLocked && !allowIncreaseWhenLocked) break;

            float maxClamp = Mathf.Max(0f, t.maxPoint);
            float next = t.currentPoint + amount;
            if (next < 0f) next = 0f;
            if (next > maxClamp) next = maxClamp;
            t.currentPoint = next;

            // Unlike the path in Update, this also fires at a max of 0, because any value then
            // sits at the max.
            if (!t.hasTriggeredMaxEvent && t.currentPoint >= maxClamp)
            {
                t.hasTriggeredMaxEvent = true;
                t.onMaxPointReached?.Invoke();
                DebugLog($"Tag '{t.targetTag}' reached MAX ({maxClamp}).");
            }
            break;
        }
    }

    // ロック（ポイント加算そのものの有効/無効）
    public void LockTag(string tag)
    {
        // Every entry with that name is locked, whereas the contribution-lock methods act on the
        // first one only.
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t != null && t.targetTag == tag) t.isLocked = true;
        }
    }

    public void UnlockTag(string tag)
    {
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t != null && t.targetTag == tag) t.isLocked = false;
        }
    }

    // Lv寄与ロック（増加分のみ抑止）
    public void LockContributionToLevel(string tag)
    {
        // Takes the current value, clamped to max, as the ceiling on this tag's share from now on;
        // locking again later takes a new baseline.
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t != null && t.targetTag == tag)
            {
                t.lockContributionToLevel = true;
                t.contributionBaselineAtLock = Mathf.Min(t.currentPoint, Mathf.Max(0f, t.maxPoint));
                DebugLog($"[ContribLock] {tag} ON (baseline={t.contributionBaselineAtLock})");
                break;
            }
        }
    }

    /// <summary>
    /// Lets the full current value count again; if that lifts the sum past the peak, the next
    /// Update can grant levels at once.
    /// </summary>
    public void UnlockContributionToLevel(string tag)
    {
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t != null && t.targetTag == tag)
            {
                t.lockContributionToLevel = false;
                DebugLog($"[ContribLock] {tag} OFF");
                break;
            }
        }
    }

    /// <summary>
    /// Both branches search again by name and land on the same first entry found here.
    /// </summary>
    public void ToggleContributionLock(string tag)
    {
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t != null && t.targetTag == tag)
            {
                if (t.lockContributionToLevel) UnlockContributionToLevel(tag);
                else LockContributionToLevel(tag);
                break;
            }
        }
    }

    public void UnlockAllTags()
    {
        if (tagConfigs == null) return;
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t != null) t.isLocked = false;
        }
        DebugLog("All tags unlocked.");
    }

    /// <summary>
    /// Baselines are left in place; they are replaced when a lock is next taken.
    /// </summary>
    public void UnlockAllContributionLocks()
    {
        if (tagConfigs == null) return;
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t != null) t.lockContributionToLevel = false;
        }
        DebugLog("All contribution locks released.");
    }

    /// <summary>
    /// Also zeroes the baselines of contribution-locked tags. The peak is kept, so levels stay and
    /// the gauge does not move until the sum passes the old peak.
    /// </summary>
    public void ResetAllPoints()
    {
        if (tagConfigs == null) return;
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t != null)
            {
                t.currentPoint = 0f;
                t.hasTriggeredMaxEvent = false;
                if (t.lockContributionToLevel) t.contributionBaselineAtLock = 0f;
            }
        }
        DebugLog("All tag points reset to zero.");
    }

    #endregion

    #region Runtime Setters

    /// <summary>
    /// Pausing halts only the growth in Update; AddPoint still changes points while paused.
    /// </summary>
    public void SetPaused(bool paused) => isPaused = paused;
    public void TogglePaused() => isPaused = !isPaused;
    public bool IsPaused() => isPaused;

    /// <summary>
    /// Swapping the names also moves tags into or out of the level sum, because special tags are
    /// excluded from it; the UI events are sent at once so displays show the new tags.
    /// </summary>
    public void SetSpecialTags(string tagA, string tagB)
    {
        specialTagA = tagA;
        specialTagB = tagB;
        ResolveSpecialTagIndices();
        SendSpecialTagUIEvents(true);
    }

    /// <summary>
    /// Re-arms the one-shot dual-max event and its bonus level; if both special tags are still
    /// full, both fire again on the next Update.
    /// </summary>
    public void ResetDualMaxGate()
    {
        bothSpecialMaxFired = false;
        DebugLog("[DualMAX] ゲートをリセット");
    }

    /// <summary>
    /// An unresolved tag has a max of 0 here, so it reads as not full, as does a tag whose max is
    /// 0.
    /// </summary>
    public bool AreBothSpecialTagsMax()
    {
        float aCur = GetSpecialTagPointInternal(specialAIndex);
        float bCur = GetSpecialTagPointInternal(specialBIndex);
        float aMax = GetSpecialTagMaxInternal(specialAIndex);
        float bMax = GetSpecialTagMaxInternal(specialBIndex);

        if (aMax <= 0f || bMax <= 0f) return false;
        return (aCur >= aMax) && (bCur >= bMax);
    }

    /// <summary>
    /// Returns -1 when that side is unresolved, so callers can tell a missing tag from an empty
    /// one.
    /// </summary>
    public float GetSpecialTagPoint(bool isA)
    {
        return isA ? GetSpecialTagPointInternal(specialAIndex)
                   : GetSpecialTagPointInternal(specialBIndex);
    }

    #endregion

    #region UnityEvent Friendly Methods / Debug Context Menu

    /// <summary> UnityEvent から呼べる（引数なし）: defaultのLv増加（debugDefaultLevelDelta）</summary>
    public void RequestLevelUp()
    {
        // Goes through IncreaseLevelBy, so the frame and interval guards apply.
        int d = (debugDefaultLevelDelta < 1) ? 1 : debugDefaultLevelDelta;
        IncreaseLevelBy(d);
    }

    /// <summary> UnityEvent から呼べる（引数int）: 任意の増分でLv増加</summary>
    public void RequestLevelUpBy(int delta)
    {
        // Zero or negative deltas become 1, so every call asks for at least one level.
        if (delta < 1) delta = 1;
        IncreaseLevelBy(delta);
    }

    /// <summary> UnityEvent から呼べる: 手動上書きを解除して自動計算に戻す</summary>
    public void RequestClearManualOverride()
    {
        ClearManualOverrideAndSync();
    }

    // ---------- Context Menu (右クリックメニュー) ----------

    [ContextMenu("Debug/Level Up +1")]
    private void Ctx_LevelUp1() { if (enableDebugContextMenu) IncreaseLevelBy(1); }

    /// <summary>
    /// Each of these entries returns at once while enableDebugContextMenu is off; otherwise it
    /// takes the same guarded paths as the public methods.
    /// </summary>
    [ContextMenu("Debug/Level Up +5")]
    private void Ctx_LevelUp5() { if (enableDebugContextMenu) IncreaseLevelBy(5); }

    [ContextMenu("Debug/Level Up +10")]
    private void Ctx_LevelUp10() { if (enableDebugContextMenu) IncreaseLevelBy(10); }

    [ContextMenu("Debug/Clear Manual Override")]
    private void Ctx_ClearManualOverride() { if (enableDebugContextMenu) ClearManualOverrideAndSync(); }

    [ContextMenu("Debug/Reset DualMAX Gate")]
    private void Ctx_ResetDualMax() { if (enableDebugContextMenu) ResetDualMaxGate(); }

    [ContextMenu("Debug/Reset All LevelPointTriggers")]
    private void Ctx_ResetAllTriggers() { if (enableDebugContextMenu) ResetAllLevelPointTriggers(); }

    [ContextMenu("Debug/Dump Level Internals")]
    private void Ctx_Dump() { if (enableDebugContextMenu) DumpLevelInternals(); }

    #endregion

    #region Debug Utils

    /// <summary>
    /// Prefixes the class name and passes this object as the log context, so selecting the log
    /// entry highlights it.
    /// </summary>
    private void DebugLog(string msg)
    {
        if (enableDebugLog) Debug.Log("[MultiTagOverlapPointAccumulatorSimple] " + msg, this);
    }

    /// <summary>
    /// Logs the same peak, offset and progress values the gauge uses, so the level state can be
    /// checked by hand.
    /// </summary>
    private void DumpLevelInternals()
    {
        int step = Mathf.Max(1, sensitivityLevelStep);
        float effectiveRaw = highestTotalRaw - consumedRawOffset;
        if (effectiveRaw < 0f) effectiveRaw = 0f;
        float p01 = (step > 0) ? Mathf.Clamp01(effectiveRaw / step) : 0f;

        DebugLog($"[Dump] curLv={currentSensitivityLevel}, highestLv={highestLevelReached}, " +
                 $"step={step}, highestTotalRaw={highestTotalRaw}, consumedRawOffset={consumedRawOffset}, " +
                 $"effectiveRaw={effectiveRaw}, progress01={p01}, progress100={p01 * 100f}");
    }

    #endregion

    #region Internals

    /// <summary>
    /// Example: 0 becomes 1, and 9 with cap 5 becomes 5; with cap 0 only the lower bound applies.
    /// </summary>
    private int ClampLevel(int level)
    {
        int lv = Mathf.Max(1, level);
        if (sensitivityLevelCap > 0) lv = Mathf.Min(lv, sensitivityLevelCap);
        return lv;
    }

    /// <summary>
    /// Clamps, updates the Inspector mirror, and raises onCurrentLevelChanged only when the level
    /// actually changes and invokeEvent is true.
    /// </summary>
    private void SetCurrentLevelInternal(int newLevel, bool invokeEvent)
    {
        int lv = ClampLevel(newLevel);

        if (currentSensitivityLevel == lv)
        {
            inspectorCurrentLevelView = currentSensitivityLevel;
            return;
        }

        currentSensitivityLevel = lv;
        inspectorCurrentLevelView = currentSensitivityLevel;

        if (invokeEvent) onCurrentLevelChanged?.Invoke(currentSensitivityLevel);
        DebugLog($"[LevelNow] 現在筆Lv {currentSensitivityLevel}（manualOverride={(manualOverrideLevel ? "true" : "false")}）");
    }

    /// <summary> 指定増分でレベルを進める（ハードパス：最高到達Lvを進め、必要なら進捗0／タグリセットも行う） </summary>
    private void IncreaseLevelBy(int delta)
    {
        // Shared path for granted levels: the dual-max bonus, the Request methods and the context
        // menu.
        if (delta <= 0) return;

        // --- 重複レベルアップ抑止（フレーム単位） ---
        if (preventLevelUpDuplicateInSameFrame && Time.frameCount == lastLevelUpFrame)
        {
            // The stamps below are written before the cap check, so a refused request at the cap
            // still blocks another request in the same frame or interval.
            DebugLog("[LevelUpGuard] 同一フレームの重複要求を抑止");
            return;
        }
        // --- 重複レベルアップ抑止（時間単位/任意） ---
        if (minLevelUpInterval > 0f && (Time.unscaledTime - lastLevelUpTime) < minLevelUpInterval)
        {
            DebugLog($"[LevelUpGuard] インターバル({minLevelUpInterval}s)内の重複要求を抑止");
            return;
        }
        lastLevelUpFrame = Time.frameCount;
        lastLevelUpTime = Time.unscaledTime;
        // -------------------------------------------

        int newMaxLv = ClampLevel(highestLevelReached + delta);
        // When the cap leaves no room to grow, the method ends here without events.
        if (newMaxLv <= highestLevelReached) return;

        highestLevelReached = newMaxLv;

        // ★ 表示ゲージ（進捗）だけを0に戻したい場合：実値は触らずオフセットで相殺
        if (resetProgressToZeroOnLevelUp)
        {
            // The offset equals the peak, so the gauge reads 0 and the next level needs one step
            // above the current peak. Example: a peak of 50 at Lv1 granted to Lv2 leaves an offset
            // of 50, so Lv3 comes at a peak of 150.
            consumedRawOffset = highestTotalRaw; // ← 実値は保持、表示上は0から
            rawOffsetLevel = highestLevelReached;
            if (debugLogProgressDetail)
            {
                int step = Mathf.Max(1, sensitivityLevelStep);
                DebugLog($"[Progress] LvUpで進捗0にリセット (newLv={highestLevelReached}, offset={consumedRawOffset}, step={step})");
            }
            else
            {
                DebugLog("[Progress] LvUpで進捗0にリセット");
            }
        }

        // （任意）ポイント自体もリセットしたい場合（※上の表示0と併用可）
        if (alsoResetTagPointsOnLevelUp)
        {
            // Points go to 0 but the peak stays, so this reset does not lower levels.
            for (int i = 0; i < tagConfigs.Length; i++)
            {
                var t = tagConfigs[i];
                if (t == null) continue;
                if (excludeLockedTagsFromTagReset && t.isLocked) continue; // ロック中はスキップ

                t.currentPoint = 0f;
                t.hasTriggeredMaxEvent = false;
                if (t.lockContributionToLevel) t.contributionBaselineAtLock = 0f;
            }
            DebugLog($"[Points] LvUpに伴いタグポイントをリセット（locked除外={(excludeLockedTagsFromTagReset ? "ON" : "OFF")}）");
        }

        // The peak is lifted to the raw total the new level would need, so the formula in Update
        // agrees with a level granted by hand. Example: Lv4 with step 100 and offset 0 at Lv1 needs a
        // baseline of 300.
        int step2 = Mathf.Max(1, sensitivityLevelStep);
        // With the gauge reset on, rawOffsetLevel already equals the new level and the baseline
        // equals the peak, so nothing moves. With it off, offset 0 at Lv1, a peak of 50, a step of
        // 100 and a grant of +1 give a baseline of 100; the peak rises to 100, and the next Update
        // settles at Lv2 with 0 progress.
        float baseline = consumedRawOffset + (highestLevelReached - rawOffsetLevel) * step2;
        if (highestTotalRaw < baseline) highestTotalRaw = baseline;
        if (consumedRawOffset < baseline && resetProgressToZeroOnLevelUp)
            consumedRawOffset = baseline; // ← ここもオフセットで表示リセット相当（実値は保持）

        // 通知
        onLevelUp?.Invoke(highestLevelReached);
        DebugLog($"[LevelUp] → 筆Lv {highestLevelReached}");

        // Under a manual override only the highest level moves; the current level stays pinned.
        if (!manualOverrideLevel)
        {
            SetCurrentLevelInternal(highestLevelReached, true);
        }
        // Forced because the offset or the peak may have moved even when the gauge value is the
        // same.
        EmitProgressChangedEvent(true);
    }


    /// <summary>
    /// Takes the first entry for each name, and A and B can land on the same index if their names
    /// match. Clearing the last sent values makes the next UI send go out even if the values are
    /// unchanged.
    /// </summary>
    private void ResolveSpecialTagIndices()
    {
        specialAIndex = -1;
        specialBIndex = -1;
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t == null) continue;
            if (specialAIndex == -1 && t.targetTag == specialTagA) specialAIndex = i;
            if (specialBIndex == -1 && t.targetTag == specialTagB) specialBIndex = i;
            if (specialAIndex != -1 && specialBIndex != -1) break;
        }
        lastSpecialA = -1f;
        lastSpecialB = -1f;
    }

    /// <summary>
    /// Recomputes baselines from the serialized values, so a lock stored in the scene caps the tag
    /// at the value the game starts with.
    /// </summary>
    private void InitializeContributionBaselines()
    {
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t == null) continue;
            if (t.lockContributionToLevel)
                t.contributionBaselineAtLock = Mathf.Min(t.currentPoint, Mathf.Max(0f, t.maxPoint));
        }
    }

    /// <summary>
    /// Brings serialized values into 0..maxPoint before the first Update; negative maxima become 0.
    /// </summary>
    private void ClampAllCurrentToMax()
    {
        if (tagConfigs == null) return;
        for (int i = 0; i < tagConfigs.Length; i++)
        {
            var t = tagConfigs[i];
            if (t == null) continue;
            if (t.maxPoint < 0f) t.maxPoint = 0f;
            if (t.currentPoint < 0f) t.currentPoint = 0f;
            if (t.currentPoint > t.maxPoint) t.currentPoint = t.maxPoint;
        }
    }

    /// <summary>
    /// Matches by name against the resolved special entries and the excluded list, so a second
    /// entry sharing a special tag's name is also left out.
    /// </summary>
    private bool IsExcludedFromLevelCalc(string tag)
    {
        if (specialAIndex != -1 && tagConfigs[specialAIndex] != null && tagConfigs[specialAIndex].targetTag == tag) return true;
        if (specialBIndex != -1 && tagConfigs[specialBIndex] != null && tagConfigs[specialBIndex].targetTag == tag) return true;

        for (int i = 0; i < excludedFromLevelCalcTags.Length; i++)
            if (excludedFromLevelCalcTags[i] == tag) return true;

        return false;
    }

    /// <summary>
    /// Sends the value and the normalized value for each special tag when forced, or when the value
    /// moved beyond Mathf.Approximately; an unresolved side returns -1 and is skipped. Example: 30
    /// of a max of 120 sends 30 and 0.25, and a max of 0 sends 0 as the normalized value.
    /// </summary>
    private void SendSpecialTagUIEvents(bool forceSend)
    {
        float aCur = GetSpecialTagPointInternal(specialAIndex);
        float aMax = GetSpecialTagMaxInternal(specialAIndex);
        float aNorm = (aMax > 0f) ? (aCur / aMax) : 0f;
        if (aCur >= 0f && (forceSend || !Mathf.Approximately(aCur, lastSpecialA)))
        {
            lastSpecialA = aCur;
            onSpecialTagAValue?.Invoke(aCur);
            onSpecialTagANormalized?.Invoke(aNorm);
        }

        float bCur = GetSpecialTagPointInternal(specialBIndex);
        float bMax = GetSpecialTagMaxInternal(specialBIndex);
        float bNorm = (bMax > 0f) ? (bCur / bMax) : 0f;
        if (bCur >= 0f && (forceSend || !Mathf.Approximately(bCur, lastSpecialB)))
        {
            lastSpecialB = bCur;
            onSpecialTagBValue?.Invoke(bCur);
            onSpecialTagBNormalized?.Invoke(bNorm);
        }
    }

    /// <summary>
    /// Returns -1 as the unresolved marker, while real values are clamped to 0..max, so the two
    /// never collide.
    /// </summary>
    private float GetSpecialTagPointInternal(int index)
    {
        if (index < 0 || index >= tagConfigs.Length) return -1f;
        var t = tagConfigs[index];
        if (t == null) return -1f;
        float maxClamp = Mathf.Max(0f, t.maxPoint);
        return Mathf.Min(Mathf.Max(0f, t.currentPoint), maxClamp);
    }

    /// <summary>
    /// Unresolved entries read as a max of 0, which the callers treat as having no usable max.
    /// </summary>
    private float GetSpecialTagMaxInternal(int index)
    {
        if (index < 0 || index >= tagConfigs.Length) return 0f;
        var t = tagConfigs[index];
        if (t == null) return 0f;
        return Mathf.Max(0f, t.maxPoint);
    }

    /// <summary>
    /// Sends when asked to every frame, when forced, on the first call, or when the 0..1 value
    /// moved; the value sent is kept for the next comparison.
    /// </summary>
    private void EmitProgressChangedEvent(bool forceSend)
    {
        float p01 = GetCurrentSensitivityProgress01();

        bool should =
            emitProgressEveryFrame
            || forceSend
            || lastProgress01 < 0f
            || !Mathf.Approximately(p01, lastProgress01);

        if (should)
        {
            lastProgress01 = p01;
            onLevelProgress01Changed?.Invoke(p01);
            onLevelProgress100Changed?.Invoke(p01 * 100f);
            if (debugLogProgressDetail)
            {
                int step = Mathf.Max(1, sensitivityLevelStep);
                float effectiveRaw = highestTotalRaw - consumedRawOffset;
                if (effectiveRaw < 0f) effectiveRaw = 0f;
                DebugLog($"[ProgressEvent] p01={p01}, p100={p01 * 100f}, step={step}, highestTotalRaw={highestTotalRaw}, consumedRawOffset={consumedRawOffset}, effectiveRaw={effectiveRaw}, curLv={currentSensitivityLevel}");
            }
        }
    }

    /// <summary>
    /// Lets every trigger fire again; those whose conditions still hold fire on the next Update.
    /// </summary>
    public void ResetAllLevelPointTriggers()
    {
        if (levelPointTriggers == null) return;
        for (int i = 0; i < levelPointTriggers.Length; i++)
        {
            var t = levelPointTriggers[i];
            if (t != null) t.hasFired = false;
        }
    }

    /// <summary>
    /// Out-of-range indices and null entries are ignored.
    /// </summary>
    public void ResetLevelPointTriggerByIndex(int index)
    {
        if (levelPointTriggers == null) return;
        if (index < 0 || index >= levelPointTriggers.Length) return;
        var t = levelPointTriggers[index];
        if (t != null) t.hasFired = false;
    }

    /// <summary>
    /// Re-arms every trigger bound to that name and level; the ignoreTriggerLevel flag plays no
    /// part in the match.
    /// </summary>
    public void ResetLevelPointTriggerByTagAndLevel(string tag, int level)
    {
        if (levelPointTriggers == null) return;
        for (int i = 0; i < levelPointTriggers.Length; i++)
        {
            var t = levelPointTriggers[i];
            if (t == null) continue;
            if (t.targetTag == tag && t.triggerLevel == level)
                t.hasFired = false;
        }
    }

    /// <summary>
    /// Runs the same checks as the trigger step in Update, for callers that need the result before
    /// the next frame; triggers already fired stay silent.
    /// </summary>
    public void EvaluateLevelPointTriggersNow()
    {
        if (levelPointTriggers == null) return;
        int curLv = currentSensitivityLevel;
        for (int i = 0; i < levelPointTriggers.Length; i++)
        {
            var trg = levelPointTriggers[i];
            if (trg == null) continue;
            if (!trg.enabled) continue;
            if (trg.hasFired) continue;

            bool lvCondition = trg.ignoreTriggerLevel || (curLv == trg.triggerLevel);
            if (lvCondition)
            {
                float cur = GetCurrentPoint(trg.targetTag);
                if (cur >= trg.thresholdPoint)
                {
                    trg.hasFired = true;
                    trg.onTriggered?.Invoke();
                    DebugLog($"[Trigger-Now] {(trg.ignoreTriggerLevel ? "(Lv無視) " : "")}Lv{trg.triggerLevel} & '{trg.targetTag}' >= {trg.thresholdPoint} → イベント発火");
                }
            }
        }
    }

    // ★ ignoreTriggerLevel を 実行時にON/OFF・トグルするためのAPI
    public void SetTriggerIgnoreLevelByIndex(int index, bool ignore)
    {
        // Out-of-range indices and null entries are ignored; the change affects later evaluations,
        // not triggers that have already fired.
        if (levelPointTriggers == null) return;
        if (index < 0 || index >= levelPointTriggers.Length) return;
        var t = levelPointTriggers[index];
        if (t == null) return;
        t.ignoreTriggerLevel = ignore;
        DebugLog($"[TriggerFlag] index={index} ignoreTriggerLevel={(ignore ? "ON" : "OFF")}");
    }

    public void ToggleTriggerIgnoreLevelByIndex(int index)
    {
        if (levelPointTriggers == null) return;
        if (index < 0 || index >= levelPointTriggers.Length) return;
        var t = levelPointTriggers[index];
        if (t == null) return;
        t.ignoreTriggerLevel = !t.ignoreTriggerLevel;
        DebugLog($"[TriggerFlag] index={index} ignoreTriggerLevel TOGGLE -> {(t.ignoreTriggerLevel ? "ON" : "OFF")}");
    }

    /// <summary>
    /// Applies to every trigger with that name, whatever its level.
    /// </summary>
    public void SetTriggersIgnoreLevelByTag(string tag, bool ignore)
    {
        if (levelPointTriggers == null) return;
        for (int i = 0; i < levelPointTriggers.Length; i++)
        {
            var t = levelPointTriggers[i];
            if (t == null) continue;
            if (t.targetTag == tag) t.ignoreTriggerLevel = ignore;
        }
        DebugLog($"[TriggerFlagByTag] tag='{tag}' ignoreTriggerLevel={(ignore ? "ON" : "OFF")}");
    }

    public void SetTriggerIgnoreLevelByTagAndLevel(string tag, int level, bool ignore)
    {
        if (levelPointTriggers == null) return;
        for (int i = 0; i < levelPointTriggers.Length; i++)
        {
            var t = levelPointTriggers[i];
            if (t == null) continue;
            if (t.targetTag == tag && t.triggerLevel == level) t.ignoreTriggerLevel = ignore;
        }
        DebugLog($"[TriggerFlagByTagLv] tag='{tag}' level={level} ignoreTriggerLevel={(ignore ? "ON" : "OFF")}");
    }

    #endregion

    /// <summary>
    /// One-shot condition on a tag's value, optionally bound to an exact current level, evaluated
    /// by Update and EvaluateLevelPointTriggersNow.
    /// </summary>
    [System.Serializable]
    private class LevelPointTrigger
    {
        /// <summary>
        /// Disabled triggers are skipped entirely; the default is off, so a new entry does nothing
        /// until it is enabled.
        /// </summary>
        [Header("この条件が満たされた時、一度だけイベントを発火します")]
        public bool enabled = false;

        /// <summary>
        /// Compared for equality with the current level, not as a minimum.
        /// </summary>
        [Min(1), Tooltip("この筆Lv（感度Lv）になったときのみチェック（ignoreTriggerLevel=ONなら無視）")]
        public int triggerLevel = 3;

        /// <summary>
        /// Looked up with GetCurrentPoint, so the first entry with this name is read, and an
        /// unknown name reads as 0.
        /// </summary>
        [Tooltip("対象のタグ名（tagConfigs[]内で一致するもの）")]
        public string targetTag = "Target";

        /// <summary>
        /// Met at equality: a threshold of 50 fires at a value of exactly 50.
        /// </summary>
        [Min(0f), Tooltip("currentPoint がこの値以上になったら発火（>=）")]
        public float thresholdPoint = 50f;

        [Header("Lv条件を無視する（ON=現在Lvに関係なく発火判定）")]
        public bool ignoreTriggerLevel = false;

        /// <summary>
        /// Set when the event fires and cleared only by the reset methods, so each trigger fires
        /// once per reset.
        /// </summary>
        [HideInInspector] public bool hasFired = false;

        [Tooltip("条件成立時に一度だけ発火")]
        public UnityEvent onTriggered;
    }
}
