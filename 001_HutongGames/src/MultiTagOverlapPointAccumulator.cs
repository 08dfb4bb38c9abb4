/*
 * Each frame, this component finds the colliders on a chosen layer that overlap a small sphere at
 * this object. It matches them by tag to per-tag configs, and each config's 0..100 point gauge
 * fills while touched (after a delay) and may decay otherwise. Update runs in a fixed order:
 * enter/exit events, then per-tag penalty, add and decay, then contact particles, the sensitivity
 * level, total thresholds, the display percentage and, last, the separate awaken gauge. The sum of
 * all tag points feeds a level that never goes down, one-shot threshold events, and a smoothed
 * display value that cannot fall below the highest threshold crossed. Public methods read values,
 * add points, lock tags and reset gauges; the reset methods write the same fields that Update
 * reads on the next frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MultiTagOverlapPointAccumulator : MonoBehaviour
{
    [Header("判定設定")]
    [SerializeField] private float detectionRadius = 0.1f;
    [SerializeField] private LayerMask targetLayer;

    [Header("タグごとのポイント設定（= タグ感度ゲージ）")]
    [SerializeField] public List<TagPointConfig> tagConfigs = new List<TagPointConfig>();

    [Header("接触中にONにするパーティクル（任意）")]
    public List<ParticleSystem> contactParticles = new List<ParticleSystem>();

    [Header("接触パーティクル安定化")]
    [SerializeField, Tooltip("接触が切れてもこの秒数だけONを維持する")]
    private float contactParticleHoldTime = 0.1f;
    [SerializeField, Tooltip("未再生→再生の直前に Clear(true) して確実に吐かせる")]
    private bool particleClearOnPlay = true;

    [Tooltip("タグがロック中でも加算処理を許可する（ONでLockを無視）")]
    [SerializeField] private bool allowIncreaseWhenLocked = false;
    [SerializeField, Tooltip("パーティクルのGameObjectが非アクティブでも強制的に有効化して再生する")]
    private bool forceActivateParticleObjects = false;

    [Header("接触・離脱イベント（全体）")]
    [SerializeField] private UnityEvent onAnyTagEnter;
    [SerializeField] private UnityEvent onAnyTagExit;

    [Header("覚醒ゲージ（どのタグに触れていても加算）")]
    [SerializeField] private bool awakenGaugeEnabled = true;
    [SerializeField, Tooltip("触れているときの毎秒加算量")] private float awakenIncreaseRate = 10f;
    [SerializeField, Tooltip("離れている間の毎秒減衰量（0 なら減衰なし）")] private float awakenDecayRate = 5f;
    [SerializeField, Tooltip("離れてから何秒後に覚醒の減衰を開始するか")] private float awakenDecayDelay = 0f;
    [SerializeField, Tooltip("タグ側が100に達していても覚醒ゲージは加算するか")] private bool awakenIgnoreTagMax = true;
    [SerializeField, Tooltip("ロックされたタグ（isLocked）に触れていても覚醒ゲージは加算するか")] private bool awakenCountLocked = false;
    [SerializeField] private bool awakenEnableDebugLog = true;

    [Header("覚醒ゲージの状態")]
    [SerializeField, Range(0f, 100f)] private float awakenCurrent = 0f;
    [SerializeField] private UnityEvent onAwakenMax;
    [SerializeField, Tooltip("覚醒ゲージ(0..100)の変化をUIへ通知")]
    private UnityEvent<float> onAwakenValue100Changed;

    // 内部用
    private bool awakenMaxTriggered = false;
    private float awakenDecayTimer = 0f;
    /// <summary>
    /// Last value sent to onAwakenValue100Changed; it starts at -1, outside the gauge range, so the
    /// first HandleAwakenGauge call always notifies.
    /// </summary>
    private float awakenPrev = -1f;

    [Header("覚醒ゲージの段階SE（上方向）")]
    [SerializeField] private AudioSource awakenSESource;
    [SerializeField] private List<AwakenStageSE> awakenStages = new List<AwakenStageSE>();

    [Header("全体感度ゲージ（表示用設定）")]
    [SerializeField, Tooltip("全体感度の最大値。0以下なら自動（タグ数×100）")]
    private float totalSensitivityMaxOverride = 0f;

    [SerializeField, Tooltip("表示用の全体感度（生の総和に追従。下降時は減衰）")]
    private float totalSensitivityDisplay = 0f;

    [SerializeField, Tooltip("上昇時の追従速度（ポイント/秒）。0で即追従")]
    private float totalSensitivityRiseSpeed = 60f;

    [SerializeField, Tooltip("毎秒減衰量（表示用）。0で減衰なし")]
    private float totalSensitivityDecayRate = 5f;

    [SerializeField, Tooltip("離れてから何秒後に全体感度の減衰を開始するか（表示用）")]
    private float totalSensitivityDecayDelay = 0f;

    [SerializeField, Tooltip("正方向で閾値を超えたら display の下限値（フロア）として保持する")]
    private bool floorAtHighestCrossedThreshold = true;

    [SerializeField, Tooltip("全体感度(0..100%)をUIへ通知")]
    private UnityEvent<float> onTotalSensitivity100Changed;

    // 内部用
    private float totalSensitivityFloor = 0f;
    private float totalSensDecayTimer = 0f;
    /// <summary>
    /// Raw total from the previous frame, used to detect upward threshold crossings.
    /// </summary>
    private float prevTotalPoints = 0f;

    [Header("感度ゲージLV（非減衰：一度上がると下がらない）")]
    [SerializeField, Tooltip("何ポイントごとにLv+1か（例：100）")]
    private int sensitivityLevelStep = 100;

    [SerializeField, Tooltip("Lvの上限（0なら無制限）")]
    private int sensitivityLevelCap = 0;

    [SerializeField, Tooltip("現在の感度Lv（読み取り専用表示用）")]
    private int currentSensitivityLevel = 1;

    [SerializeField, Tooltip("過去最高Lv（保存用に別管理したい場合に確認できる）")]
    private int highestLevelReached = 1;

    [SerializeField, Tooltip("Lvが上がったときに発火（新Lvを引数）")]
    private UnityEvent<int> onLevelUp;

    [Header("デバッグ設定")]
    [SerializeField] private bool enableDebugLog = true;

    private HashSet<Collider> previousFrameHits = new HashSet<Collider>();

    /// <summary>
    /// Only ever increases; ResetPoints and decay lower the current total but never this value, so
    /// the level cannot fall.
    /// </summary>
    private float highestTotalRaw = 0f; // “正方向への到達”は全タグ合計の過去最高で見る

    // contactParticles が現在ONかどうか、および接触解除後の保持タイマー
    private bool isAnyTargetInside = false;
    /// <summary>
    /// Counts down after the last contact frame; contact particles stop only once it reaches 0.
    /// </summary>
    private float contactHoldTimer = 0f;

    [Header("全体感度ゲージの閾値イベント（ここが一番下）")]
    [SerializeField] private List<TotalPointThresholdEvent> totalPointThresholds = new List<TotalPointThresholdEvent>();

    private void Update()
    {
        // The array feeds the per-tag touch tests and HandleAwakenGauge, while the HashSet copy
        // gives fast membership checks for the enter/exit comparison with the previous frame.
        Collider[] hits = Physics.OverlapSphere(transform.position, detectionRadius, targetLayer);
        var currentFrameHits = new HashSet<Collider>(hits);

        // Enter/Exit 判定
        foreach (var hit in currentFrameHits)
        {
            // Fires once per newly overlapping collider, so two relevant colliders arriving in the
            // same frame invoke onAnyTagEnter twice; colliders whose only matching configs are
            // locked are ignored unless allowIncreaseWhenLocked is set.
            if (!previousFrameHits.Contains(hit) && IsRelevantTag(hit))
            {
                onAnyTagEnter?.Invoke();
                DebugLog($"[Enter] {hit.name} (Tag: {hit.tag})");
            }
        }
        foreach (var hit in previousFrameHits)
        {
            // The Unity bool conversion skips colliders destroyed since last frame, so no exit
            // event is raised for them.
            if (hit && !currentFrameHits.Contains(hit) && IsRelevantTag(hit))
            {
                onAnyTagExit?.Invoke();
                DebugLog($"[Exit] {hit.name} (Tag: {hit.tag})");
            }
        }
        // The new set replaces the old one, so next frame compares against exactly this frame's
        // hits.
        previousFrameHits = currentFrameHits;

        // ---- 全タグの接触を OR 連結（contactParticles 用） ----
        bool anyContactForParticles = false;

        // A tag counts as touched when any hit has that tag; configs sharing a tag are each
        // updated on their own.
        foreach (var config in tagConfigs)
        {
            bool isTouchingNow = false;
            foreach (var hit in hits)
            {
                if (hit.CompareTag(config.targetTag))
                {
                    isTouchingNow = true;
                    break;
                }
            }

            config.isTouching = isTouchingNow; // このタグ単位の接触状態として保持

            // 全タグの OR 判定（contactParticles 用）
            if (isTouchingNow) anyContactForParticles = true;

            // The cooldown runs down every frame whether or not the tag is touched; a slightly
            // negative value counts as expired.
            if (config.penaltyTimer > 0f)
                config.penaltyTimer -= Time.deltaTime;

            bool lockedNow = config.isLocked && !allowIncreaseWhenLocked;

            // 接触開始を検出
            bool justStartedTouching = (!config.wasTouching && isTouchingNow);

            // レベルペナルティ対象か判定（このタグに必要なLvより現在Lvが低い条件）
            bool isUnderLevelNow = currentSensitivityLevel < Mathf.Max(1, config.requiredLevel); // ★最低Lv1

            // ★ペナルティ判定（接触開始の瞬間に発火）
            if (isTouchingNow && config.enablePenaltyIfBelowLevel && isUnderLevelNow && justStartedTouching)
            {
                // Because of justStartedTouching, a penalty is tried only on the frame contact
                // begins, and staying in contact never repeats it. Re-entering within
                // penaltyCooldownSec is rejected inside TryApplyPenalty; for example, with a 1 s
                // cooldown, leaving and returning after 0.5 s gives no penalty.
                TryApplyPenalty(config);
                // Lv不足中はポイント加算しない
                config.isAddingPoints = false;

                // ※連続ペナルティは config.penaltyTimer（penaltyCooldownSec）で抑制
            }

            // ポイント加算処理（Lv条件／ロック条件を満たす場合のみ）
            if (isTouchingNow && !isUnderLevelNow && !lockedNow && config.currentPoint < 100f)
            {
                // Adding restarts after any non-adding frame, so each new contact or unlock waits
                // delayBeforeAdding again. Example: delay 1 s and rate 10/s give about 5 points
                // after 1.5 s of contact.
                if (!config.isAddingPoints)
                {
                    config.delayTimer = config.delayBeforeAdding;
                    config.isAddingPoints = true;
                }

                if (config.delayTimer > 0f)
                {
                    config.delayTimer -= Time.deltaTime;
                }
                else
                {
                    // The delay countdown frame adds nothing; addition starts on the next frame
                    // after delayTimer reaches 0 or below.
                    config.currentPoint = Mathf.Clamp(config.currentPoint + config.pointIncreaseRate * Time.deltaTime, 0f, 100f);
                }

                // Refreshed on every adding frame, so decay only starts delayBeforeDecay seconds
                // after the last adding frame.
                config.decayDelayTimer = config.delayBeforeDecay;

                // Fires once per config until ResetPoints clears the flag; decaying below 100 does
                // not re-arm it.
                if (config.currentPoint >= 100f && !config.hasTriggeredMaxEvent)
                {
                    config.hasTriggeredMaxEvent = true;
                    config.onMaxPointReached?.Invoke();
                    DebugLog($"Tag '{config.targetTag}' reached max point.");
                }
            }
            else
            {
                // 非アクティブ化（ロック中・Lv不足中・非接触）→ 加算停止、条件付き減衰
                config.isAddingPoints = false;

                // A tag at 100 falls into this branch even while touched, because the add branch
                // requires currentPoint < 100. With decay enabled it then counts down the decay
                // delay and decays, and adding resumes only after a fresh delayBeforeAdding.
                if (config.enableDecay && config.pointDecayRate > 0f)
                {
                    if (config.decayDelayTimer > 0f)
                    {
                        config.decayDelayTimer -= Time.deltaTime;
                    }
                    else
                    {
                        config.currentPoint = Mathf.Clamp(config.currentPoint - config.pointDecayRate * Time.deltaTime, 0f, 100f);
                    }
                }
            }

            // 次フレーム用に保存
            config.wasTouching = isTouchingNow;
        }

        // ★最後に一回だけ、まとめてparticlesを制御（全タグOR）
        HandleContactParticles(anyContactForParticles);

        // ---------- ここから下は「非減衰の感度Lv」計算 ----------
        // 現在の合計（生）
        float totalNow = 0f;
        // The raw total ranges from 0 to tagConfigs.Count × 100.
        foreach (var config in tagConfigs)
            totalNow += config.currentPoint;

        // 非減衰ロジック：過去最高値を更新したらLvは増えるのみ
        if (totalNow > highestTotalRaw)
            highestTotalRaw = totalNow;

        // Level is floor(highest / step) + 1, never below 1. Example: step 100 with highest 250
        // gives 250/100 = 2.5, floored to 2, plus 1 = Lv 3.
        int newLevel = Mathf.Max(1, Mathf.FloorToInt(highestTotalRaw / Mathf.Max(1, sensitivityLevelStep)) + 1);
        if (sensitivityLevelCap > 0)
            newLevel = Mathf.Min(newLevel, sensitivityLevelCap);

        // A jump of several levels in one frame fires onLevelUp once with the final level; a cap
        // of 0 leaves the level unlimited.
        if (newLevel > highestLevelReached)
        {
            highestLevelReached = newLevel;
            onLevelUp?.Invoke(highestLevelReached);
            DebugLog($"[LevelUp] 感度Lv {highestLevelReached}");
        }
        currentSensitivityLevel = highestLevelReached; // 常に“過去最高”=非減衰

        // totalPointThresholds に定義した閾値のイベント処理
        foreach (var th in totalPointThresholds)
        {
            // 一度発火したらリセットまでは再発火しない想定
            if (!th.triggered && !th.waiting)
            {
                // 正方向の上抜け判定（前フレの合計 < 閾値 <= 今の合計）
                if (prevTotalPoints < th.threshold && totalNow >= th.threshold)
                {
                    // A threshold fires at most once until ResetAllThresholdFlags. waiting stops
                    // the crossing from scheduling a second coroutine while the delay runs.
                    if (th.invokeDelay > 0f)
                    {
                        // ディレイ付きの場合は「waiting」→ コルーチンで発火
                        th.waiting = true;
                        // The floor below is raised now, at crossing time, not when the delayed
                        // event fires.
                        StartCoroutine(InvokeThresholdEventDelayed(th));
                        DebugLog($"[Threshold] 合計 {totalNow:F1} が {th.threshold} を上抜け → {th.invokeDelay}s 後に発火予定");
                    }
                    else
                    {
                        // ディレイなしの場合は即時発火
                        th.triggered = true;
                        th.onReached?.Invoke();
                        DebugLog($"[Threshold] 合計 {totalNow:F1} が {th.threshold} を上抜け → 即時発火");
                    }

                    // 正方向に超えた閾値を「フロア」として保持（過去最高に応じて表示下限を上げる運用）
                    if (floorAtHighestCrossedThreshold && th.threshold > totalSensitivityFloor)
                        totalSensitivityFloor = th.threshold;
                }
            }
        }

        // 表示用 “全体感度（0..100%）”
        // 先に display を合計値へ追従させる
        if (totalSensitivityDisplay < totalNow)
        {
            // Example: at 60 points/s and a 1/60 s frame, display rises 1 point per frame toward
            // the raw total.
            if (totalSensitivityRiseSpeed > 0f)
                totalSensitivityDisplay = Mathf.MoveTowards(totalSensitivityDisplay, totalNow, totalSensitivityRiseSpeed * Time.deltaTime);
            else
                totalSensitivityDisplay = totalNow;

            // Kept full while display is below the raw total, so decay waits
            // totalSensitivityDecayDelay after display was last under the raw total.
            totalSensDecayTimer = totalSensitivityDecayDelay;
        }
        else if (totalSensitivityDisplay > totalNow)
        {
            // Display only falls toward the raw total, never below it, and the floor applied next
            // can lift it back up.
            if (totalSensDecayTimer > 0f)
                totalSensDecayTimer -= Time.deltaTime;
            else if (totalSensitivityDecayRate > 0f)
                totalSensitivityDisplay = Mathf.Max(totalNow, totalSensitivityDisplay - totalSensitivityDecayRate * Time.deltaTime);
        }

        // ★次に floor を適用
        if (floorAtHighestCrossedThreshold && totalSensitivityDisplay < totalSensitivityFloor)
            totalSensitivityDisplay = totalSensitivityFloor;

        // 表示最大
        float totalSensitivityMax = (totalSensitivityMaxOverride > 0f)
            ? totalSensitivityMaxOverride
            : Mathf.Max(1, tagConfigs.Count * 100f);

        // 0..100%
        float total100 = Mathf.Clamp((totalSensitivityDisplay / totalSensitivityMax) * 100f, 0f, 100f);
        // The percentage is display divided by the maximum, times 100. Example: two tags (max 200)
        // with display 50 gives 25%. It is sent every frame even when unchanged.
        onTotalSensitivity100Changed?.Invoke(total100);

        // 次フレーム比較用
        prevTotalPoints = totalNow;

        // Runs after the tag loop, so it sees this frame's currentPoint; a tag that just hit 100
        // already stops awaken growth when awakenIgnoreTagMax is false.
        HandleAwakenGauge(hits);
    }

    /// <summary>
    /// ペナルティ適用：
    /// - ペナルティ用パーティクルを任意で再生
    /// - 指定タグの感度（currentPoint）を加減（±ともOK）
    /// - awakenCurrent（覚醒）を加減（±ともOK）
    /// - onPenalty を発火
    /// - ペナルティクールダウン開始
    /// </summary>
    private void TryApplyPenalty(TagPointConfig cfg)
    {
        // Update checks this too, but the repeat keeps the method's rule intact if it is called
        // from elsewhere.
        if (!cfg.enablePenaltyIfBelowLevel) return;

        // クールダウン中は何もしない
        if (cfg.penaltyTimer > 0f) return;

        // 1) ペナルティ用パーティクルを再生
        if (cfg.penaltyParticles != null)
        {
            foreach (var ps in cfg.penaltyParticles)
            {
                if (!ps) continue;
                // Penalty particles are activated whether or not forceActivateParticleObjects is
                // set.
                if (!ps.gameObject.activeInHierarchy)
                    ps.gameObject.SetActive(true);          // 念のためアクティブ化
                // Clearing children before Play restarts each effect from an empty state.
                ps.Clear(true);
                ps.Play(true);
            }
        }

        // 2) 加減対象タグの決定（未指定なら“このタグ”自身）
        string affectTag = string.IsNullOrEmpty(cfg.penaltyTargetTag) ? cfg.targetTag : cfg.penaltyTargetTag;

        // 3) タグ感度（currentPoint）を加減
        var target = FindConfigByTag(affectTag);
        // When no config has affectTag, the tag points are left alone but the awaken change, event
        // and cooldown still apply. Example: delta -10 on 5 points clamps to 0.
        if (target != null)
        {
            target.currentPoint = Mathf.Clamp(target.currentPoint + cfg.penaltyTagPointDelta, 0f, 100f);

            // 加算で100に到達したら MAX イベントを発火
            if (cfg.penaltyTagPointDelta > 0f && target.currentPoint >= 100f && !target.hasTriggeredMaxEvent)
            {
                target.hasTriggeredMaxEvent = true;
                target.onMaxPointReached?.Invoke();
            }
        }

        // 4) 覚醒ゲージ（awakenCurrent）を加減
        if (cfg.penaltyAwakenDelta != 0f)
        {
            // Lowering awaken here does not reset stage played flags or awakenMaxTriggered.
            awakenCurrent = Mathf.Clamp(awakenCurrent + cfg.penaltyAwakenDelta, 0f, 100f);
            onAwakenValue100Changed?.Invoke(awakenCurrent); // UI通知
        }

        // 5) イベント通知
        cfg.onPenalty?.Invoke();

        // 6) クールダウン開始
        cfg.penaltyTimer = Mathf.Max(0f, cfg.penaltyCooldownSec);

        // The +0;-0;0 format shows a sign on positive and negative values and prints zero as 0,
        // rounded to whole numbers.
        DebugLog($"[Penalty] Tag '{cfg.targetTag}' Lv不足 → Tag:{affectTag}{cfg.penaltyTagPointDelta:+0;-0;0}, Awaken{cfg.penaltyAwakenDelta:+0;-0;0}");
    }

    /// <summary>
    /// 覚醒ゲージの加算/減衰＆段階SE（上方向）＆MAXイベントを処理
    /// </summary>
    private void HandleAwakenGauge(Collider[] hits)
    {
        // When disabled, awakenCurrent changes only through penalties or ResetAwakenGauge.
        if (!awakenGaugeEnabled) return;

        // 「何でも触れているか」
        bool anyTouching = false;

        // Stops at the first hit whose tag matches a config that passes the lock and max rules; a
        // hit matching only excluded configs does not count.
        foreach (var h in hits)
        {
            foreach (var cfg in tagConfigs)
            {
                if (!h) continue;
                if (!h.CompareTag(cfg.targetTag)) continue;

                // ロック扱い
                if (cfg.isLocked && !awakenCountLocked) continue;

                // タグが100でも加算するかどうか
                if (!awakenIgnoreTagMax && cfg.currentPoint >= 100f) continue;

                anyTouching = true;
                break;
            }
            if (anyTouching) break;
        }

        float prevVal = awakenCurrent;

        // 加算/減衰
        if (anyTouching)
        {
            // Rising while in contact resets the decay delay, so decay starts awakenDecayDelay
            // seconds after the last counted contact.
            if (awakenCurrent < 100f)
                awakenCurrent = Mathf.Min(100f, awakenCurrent + awakenIncreaseRate * Time.deltaTime);

            awakenDecayTimer = awakenDecayDelay;
        }
        else if (awakenDecayRate > 0f && awakenCurrent > 0f)
        {
            if (awakenDecayTimer > 0f)
            {
                awakenDecayTimer -= Time.deltaTime;
            }
            else
            {
                awakenCurrent = Mathf.Max(0f, awakenCurrent - awakenDecayRate * Time.deltaTime);
            }
        }

        // UI通知
        if (!Mathf.Approximately(awakenPrev, awakenCurrent))
        {
            // Mathf.Approximately suppresses notifications for changes too small to matter, such
            // as a gauge resting at 0 or 100.
            awakenPrev = awakenCurrent;
            onAwakenValue100Changed?.Invoke(awakenCurrent);
        }

        // 段階SE（上昇時のみ）
        if (awakenCurrent > prevVal && awakenStages != null && awakenStages.Count > 0)
        {
            for (int i = 0; i < awakenStages.Count; i++)
            {
                var s = awakenStages[i];
                // A stage plays only on the frame the value crosses it upward. Example: threshold
                // 25, 24.9 → 25.1 plays it. Several stages crossed in one frame all fire in list
                // order.
                if (prevVal < s.threshold && awakenCurrent >= s.threshold)
                {
                    // once または cooldown を満たせば再生
                    bool canPlay =
                        (s.playOnce && !s.played) ||
                        (!s.playOnce && (Time.time - s.lastPlayedTime) >= s.cooldownSec);

                    if (canPlay)
                    {
                        if (awakenSESource && s.clip)
                            awakenSESource.PlayOneShot(s.clip);

                        s.onStageReached?.Invoke();

                        s.played = true;
                        s.lastPlayedTime = Time.time;

                        if (awakenEnableDebugLog)
                            Debug.Log($"[Awaken] 段階 {s.threshold}% 再生（once={s.playOnce}, cd={s.cooldownSec}s）", this);
                    }
                }
            }
        }

        // MAXイベント
        if (awakenCurrent >= 100f && !awakenMaxTriggered)
        {
            awakenMaxTriggered = true;
            onAwakenMax?.Invoke();
            if (awakenEnableDebugLog) Debug.Log("[Awaken] 覚醒ゲージMAX", this);
        }
    }

    /// <summary>
    /// 接触状態に応じて contactParticles をON/OFF
    /// </summary>
    private void HandleContactParticles(bool anyContactForParticles)
    {
        // Contact counts touches on any configured tag, including locked ones.
        if (contactParticles == null || contactParticles.Count == 0)
            return;

        if (anyContactForParticles)
        {
            // 接触中は必ずONにして保持
            contactHoldTimer = contactParticleHoldTime;
            // Called every contact frame, but only systems that are not playing are started.
            StartContactParticles();
            isAnyTargetInside = true;
            return;
        }

        // 接触が外れた場合：保持時間を消化中はON維持（ちらつき防止）
        if (contactHoldTimer > 0f)
        {
            contactHoldTimer -= Time.deltaTime;
            return;
        }

        // 保持が終わったタイミングで確実にOFF
        if (isAnyTargetInside)
        {
            // isAnyTargetInside makes Stop run once per contact period instead of every frame.
            StopContactParticles();
            isAnyTargetInside = false;
        }
    }

    private void StartContactParticles()
    {
        if (contactParticles == null) return;

        foreach (var ps in contactParticles)
        {
            if (!ps) continue;

            // ここは forceActivateParticleObjects の挙動を維持
            if (forceActivateParticleObjects && !ps.gameObject.activeInHierarchy)
                ps.gameObject.SetActive(true);

            // The isPlaying check keeps repeated calls from restarting an effect that is already
            // running.
            if (!ps.isPlaying)
            {
                if (particleClearOnPlay) ps.Clear(true);
                ps.Play(true);
            }
        }
    }

    private void StopContactParticles()
    {
        if (contactParticles == null) return;

        foreach (var ps in contactParticles)
        {
            if (!ps) continue;
            // StopEmitting halts new particles but lets live ones finish.
            if (ps.isPlaying)
                ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    /// <summary>
    /// Linear search that returns the first config with exactly this tag; a null or empty tag
    /// returns null.
    /// </summary>
    private TagPointConfig FindConfigByTag(string tag)
    {
        if (string.IsNullOrEmpty(tag)) return null;
        for (int i = 0; i < tagConfigs.Count; i++)
        {
            if (tagConfigs[i].targetTag == tag)
                return tagConfigs[i];
        }
        return null;
    }

    private System.Collections.IEnumerator InvokeThresholdEventDelayed(TotalPointThresholdEvent th)
    {
        // WaitForSeconds uses scaled time, so the delay stretches with Time.timeScale.
        yield return new WaitForSeconds(th.invokeDelay);
        th.triggered = true;
        th.waiting = false;
        th.onReached?.Invoke();
        DebugLog($"[Threshold] {th.threshold} のディレイ({th.invokeDelay}s)終了→発火");
    }

    /// <summary>
    /// Returns true when any config with the hit's tag is unlocked or locks are ignored, so one
    /// unlocked duplicate makes the tag relevant.
    /// </summary>
    private bool IsRelevantTag(Collider hit)
    {
        foreach (var config in tagConfigs)
        {
            if (hit.CompareTag(config.targetTag))
            {
                if (!config.isLocked)
                    return true;

                if (allowIncreaseWhenLocked)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Unknown tags return 0, the same as an empty gauge.
    /// </summary>
    public float GetCurrentPoint(string tag)
    {
        var cfg = FindConfigByTag(tag);
        return cfg != null ? cfg.currentPoint : 0f;
    }

    // 全タグの currentPoint の合計（生）
    public float GetTotalSensitivityRaw()
    {
        // The same sum Update computes as totalNow, read at call time.
        float sum = 0f;
        foreach (var cfg in tagConfigs)
            sum += cfg.currentPoint;
        return sum;
    }

    // 表示用（下降時は減衰した値）を 0..100% のパーセントで返す
    public float GetTotalSensitivityDisplayPercent()
    {
        // Same maximum rule as in Update, so this matches the value last reported to
        // onTotalSensitivity100Changed except for changes since that frame.
        float max = (totalSensitivityMaxOverride > 0f)
            ? totalSensitivityMaxOverride
            : Mathf.Max(1, tagConfigs.Count * 100f);

        return Mathf.Clamp((totalSensitivityDisplay / max) * 100f, 0f, 100f);
    }

    // 現在Lv（非減衰でも“最大到達Lv”まで上がる）
    public int GetCurrentSensitivityLevel() => currentSensitivityLevel;

    // 最高到達Lv（以前の値と同じだが再掲）
    public int GetHighestLevelReached() => highestLevelReached;

    public float GetAwaken()
    {
        return awakenCurrent;
    }

    public void ResetAwakenGauge(float toValue = 0f)
    {
        awakenCurrent = Mathf.Clamp(toValue, 0f, 100f);
        // Besides the notification sent below, -1 makes the next HandleAwakenGauge notify again.
        awakenPrev = -1f; // UI 変化通知を必ず飛ばす
        awakenMaxTriggered = false;

        // SE: 段階の再生済みフラグと最終再生時刻を初期化
        for (int i = 0; i < awakenStages.Count; i++)
        {
            var s = awakenStages[i];
            // once の場合は現在値が段階以上なら再生済み扱い、それ以外は未再生に戻す
            s.played = s.playOnce && awakenCurrent >= s.threshold;
            // Clearing the last play time lets cooldown stages play on their next crossing.
            if (!s.playOnce) s.lastPlayedTime = -999f;
        }

        if (awakenEnableDebugLog)
            Debug.Log($"[Awaken] リセット → {awakenCurrent}", this);

        // UI へ通知
        onAwakenValue100Changed?.Invoke(awakenCurrent);
    }

    public void ResetTotalSensitivityDisplay(bool resetFloor = true)
    {
        // Display snaps to the raw total with no rise or decay.
        totalSensitivityDisplay = GetTotalSensitivityRaw();
        // Setting the previous total to the current one means thresholds already below it are not
        // seen as new crossings next frame.
        prevTotalPoints = totalSensitivityDisplay;
        totalSensDecayTimer = totalSensitivityDecayDelay;
        if (resetFloor) totalSensitivityFloor = 0f;
    }

    // もし totalPointThresholds を初期化したい用途で使いたい場合の補助メソッド
    public void ResetAllThresholdFlags()
    {
        // Clears both flags, so every threshold can fire again on its next upward crossing.
        foreach (var th in totalPointThresholds)
        {
            th.triggered = false;
            th.waiting = false;
        }
        if (floorAtHighestCrossedThreshold) totalSensitivityFloor = 0f; // ゲーム内の「もう一回」や次インスタンス時にも使える！
    }

    /// <summary>
    /// Only the gauge and its max flag change; highestTotalRaw and the level stay as they were.
    /// </summary>
    public void ResetPoints(string tag)
    {
        var cfg = FindConfigByTag(tag);
        if (cfg != null)
        {
            cfg.currentPoint = 0f;
            cfg.hasTriggeredMaxEvent = false;
        }
    }

    /// <summary>
    /// A negative amount is allowed and clamped at 0, but the lock check rejects it like a positive
    /// one.
    /// </summary>
    public void AddPoint(string tag, float amount)
    {
        var cfg = FindConfigByTag(tag);
        if (cfg == null) return;
        if (cfg.isLocked && !allowIncreaseWhenLocked) return;

        cfg.currentPoint = Mathf.Clamp(cfg.currentPoint + amount, 0f, 100f);

        if (cfg.currentPoint >= 100f && !cfg.hasTriggeredMaxEvent)
        {
            cfg.hasTriggeredMaxEvent = true;
            cfg.onMaxPointReached?.Invoke();
            DebugLog($"Tag '{cfg.targetTag}' reached max point.");
        }
    }

    /// <summary>
    /// The decay branch is skipped from then on, so the gauge holds its value while untouched.
    /// </summary>
    public void DisableDecayByTag(string tag)
    {
        var cfg = FindConfigByTag(tag);
        if (cfg != null) cfg.enableDecay = false;
    }

    /// <summary>
    /// Blocks adding (unless allowIncreaseWhenLocked), enter/exit events and, by default, awaken
    /// growth; penalties and contact particles still follow touches.
    /// </summary>
    public void LockTag(string tag)
    {
        var cfg = FindConfigByTag(tag);
        if (cfg != null) cfg.isLocked = true;
    }

    public void UnlockTag(string tag)
    {
        var cfg = FindConfigByTag(tag);
        if (cfg != null) cfg.isLocked = false;
    }

    /// <summary>
    /// Prefixes the class name and passes this component as context, so selecting the log entry in
    /// the Console highlights it.
    /// </summary>
    private void DebugLog(string message)
    {
        if (enableDebugLog)
        {
            Debug.Log($"[MultiTagOverlapPointAccumulator] {message}", this);
        }
    }

    // -------------------------
    // 設定クラスだよ～
    // -------------------------
    [System.Serializable]
    public class TagPointConfig
    {
        /// <summary>
        /// Matched against each hit with CompareTag.
        /// </summary>
        public string targetTag = "Target";

        [Header("加算設定")]
        public float pointIncreaseRate = 10f;
        /// <summary>
        /// Seconds of contact before adding starts; counted again after every break in adding.
        /// </summary>
        public float delayBeforeAdding = 1f;

        [Header("減衰設定（毎秒）")]
        public bool enableDecay = false;
        public float pointDecayRate = 5f;
        [Tooltip("離れてから何秒後に減衰を開始するか")]
        public float delayBeforeDecay = 0f;

        [Header("状態（= タグ感度ゲージ 0..100）")]
        [Range(0f, 100f)] public float currentPoint = 0f;
        /// <summary>
        /// Invoked when the gauge reaches 100 by touch, penalty or AddPoint, once until
        /// ResetPoints.
        /// </summary>
        public UnityEvent onMaxPointReached;

        // 非表示：内部用（既存の挙動を保持）
        [HideInInspector] public float delayTimer = 0f;
        /// <summary>
        /// False on any frame without adding; the next adding frame re-arms delayTimer.
        /// </summary>
        [HideInInspector] public bool isAddingPoints = false;
        [HideInInspector] public bool hasTriggeredMaxEvent = false;
        [HideInInspector] public float decayDelayTimer = 0f;

        [Header("レベル制御")]
        [Tooltip("このエリアの要求感度Lv（未満で接触するとペナルティ）")]
        public int requiredLevel = 1;

        [Tooltip("Lv不足で接触したときペナルティを適用する")]
        public bool enablePenaltyIfBelowLevel = true;

        [Tooltip("同接触で次のペナルティまでのクールダウン（秒）")]
        public float penaltyCooldownSec = 1.0f;

        [Tooltip("Lv不足接触で鳴らすパーティクル（任意）")]
        public List<ParticleSystem> penaltyParticles = new List<ParticleSystem>();

        [Tooltip("Lv不足接触で発火するイベント")]
        public UnityEvent onPenalty;

        // 非表示：ペナルティ内部タイマー
        [HideInInspector] public float penaltyTimer = 0f;
        /// <summary>
        /// Compared with this frame's touch to find the first frame of contact.
        /// </summary>
        [HideInInspector] public bool wasTouching = false; // 前フレの接触状態
        [HideInInspector] public bool isTouching = false;  // 今フレの接触状態（毎フレ更新）

        [Tooltip("ペナルティで加減する対象タグ（空なら“このタグ”）")]
        public string penaltyTargetTag = "";

        [Tooltip("ペナルティ時にタグ感度を加減（±可）")]
        public float penaltyTagPointDelta = -10f;

        [Tooltip("ペナルティ時に覚醒ゲージを加減（±可）")]
        public float penaltyAwakenDelta = -10f;

        [Header("ロック（ポイント加算/パーティクル無効化）")]
        public bool isLocked = false;
    }
    // -------------------------
    // 全体感度ゲージ用の「閾値イベント」
    // -------------------------
    [System.Serializable]
    public class TotalPointThresholdEvent
    {
        /// <summary>
        /// Compared with the raw point sum across all tags, not the display value or percentage.
        /// </summary>
        [Tooltip("正方向にこの閾値を初めて超えた時に発火")]
        public float threshold = 100f;

        [Tooltip("イベント発火までのディレイ（秒）")]
        public float invokeDelay = 0f;

        public UnityEvent onReached;

        // 非表示：内部用
        [HideInInspector] public bool triggered = false;
        /// <summary>
        /// True only while the delay coroutine is pending.
        /// </summary>
        [HideInInspector] public bool waiting = false; // ディレイ中
    }

    // -------------------------
    // 覚醒用：段階SEの設定クラスだよ～
    // -------------------------
    [System.Serializable]
    public class AwakenStageSE
    {
        // 発火する％しきい値（例：25/50/75）
        [Range(0f, 100f)]
        public float threshold = 25f;

        // 再生するAudioClip
        public AudioClip clip;

        // 多重発火を抑止する設定
        [Header("多重発火対策")]
        [Tooltip("一度だけ再生する（trueのとき cooldown は無視）")]
        public bool playOnce = true;

        /// <summary>
        /// Compared with Time.time since the last play, in seconds.
        /// </summary>
        [Tooltip("再生後、次に鳴らせるまでのクールダウン（秒）。playOnce=false の時のみ有効")]
        public float cooldownSec = 0f;

        // 非表示：発火済みフラグ/最終再生時刻（内部管理）
        [HideInInspector] public bool played = false;
        /// <summary>
        /// Far in the past, so the first crossing passes any cooldown.
        /// </summary>
        [HideInInspector] public float lastPlayedTime = -999f;

        // 外部イベント（任意）
        public UnityEvent onStageReached;
    }
}
