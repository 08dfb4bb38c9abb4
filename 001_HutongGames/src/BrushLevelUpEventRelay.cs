/*
 * Watches the accumulator's sensitivity level every frame and raises UnityEvents when it rises. It
 * raises one event for each level climbed, including any levels skipped in a single frame, plus
 * the events of entries whose configured level matches. OnEnable takes a baseline through
 * CacheCurrentLevel, so the level present at enable fires nothing unless fireOnInitialLevel is
 * set. Update then compares against _lastKnownLevel and hands any rise to FireRange. A drop is
 * neither reported nor stored, so after a drop nothing fires until the level passes the highest
 * value already seen. FireLevelOnce pushes one chosen level through the same dispatch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 感度レベルが上がったタイミング（各レベルアップ）と、
/// 感度レベルが「特定のレベル値」に変わったタイミング（設定した value の瞬間）で
/// UnityEvent を発火する中継。
/// </summary>
/// <remarks>
/// 【挙動/方針】
/// - 起動直後や未初期化の間はイベント発火しません（操作直後の多重発火防止）。
/// - 「各レベルアップ」は現在レベルが前回より上がった場合に、差分で中間レベルも通知します
///   例）2 → 4 の場合：3 と 4 が順に通知されます。
/// - 「特定のレベル値」は、抽選の末尾 value または controller 側のポップアップ到達値に合わせて設定してください。
/// - 必要に応じて Inspector から任意に Invoke する公開APIも用意しています。
/// </remarks>
public class BrushLevelUpEventRelay : MonoBehaviour
{
    #region Serialized Fields

    [Header("参照（必須）")]
    [SerializeField] private MultiTagOverlapPointAccumulatorSimple accumulator;

    [Header("初期化")]
    [Tooltip("起動/有効化直後（初回検知したレベル）でもイベントを発火する")]
    [SerializeField] private bool fireOnInitialLevel = false;

    [Header("イベント：毎回のレベルアップ")]
    [Tooltip("レベルが上がるたびに（1段ずつ／複数同時上昇も中間含め）到達レベルを引数で通知")]
    [SerializeField] private UnityEvent<int> onEveryLevelUp;

    [Header("イベント：特定レベル到達")]
    [SerializeField] private List<SpecificLevelEvent> specificLevelEvents = new List<SpecificLevelEvent>();

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    #endregion

    #region Unity Lifecycle

    private void Awake()
    {
        if (!accumulator && enableDebugLog)
        {
            Debug.LogWarning("[BrushLevelUpEventRelay] accumulator が未設定です。", this);
        }
    }

    private void OnEnable()
    {
        // 最初に現在レベルをキャッシュ（初期レベルでの誤発火防止）
        CacheCurrentLevel();

        if (fireOnInitialLevel && accumulator)
        {
            // Runs after the baseline is cached, so this single-level range fires the current
            // level once. onEveryLevelUp receives it even though no rise happened; a reported 0 or
            // below is sent as 1.
            int current = Mathf.Max(1, accumulator.GetCurrentSensitivityLevel());
            FireRange(current, current);
        }
    }

    private void Update()
    {
        if (!accumulator)
            return;

        int current = accumulator.GetCurrentSensitivityLevel();

        // 未初期化時は現在値を採用し、イベント発火は行わない
        if (!_initialized)
        {
            // This branch is reached only after CacheCurrentLevel ran without an accumulator. The
            // raw value is adopted without the clamp to 1, and this frame fires nothing.
            _initialized = true;
            _lastKnownLevel = current;
            return;
        }

        // 上昇検知（中間レベルを含めて発火）
        if (current > _lastKnownLevel)
        {
            // The range starts one above the baseline, so going from 2 to 4 fires 3 and then 4 in
            // order. The baseline moves only after all of them have been dispatched.
            FireRange(_lastKnownLevel + 1, current);
            _lastKnownLevel = current;
        }
    }

    #endregion

    #region Public APIs

    /// <summary>
    /// 現在レベルを再キャッシュ（シーン再構築など前後で基準をリセットしたい時に呼ぶ）
    /// </summary>
    public void CacheCurrentLevel()
    {
        if (!accumulator)
        {
            _initialized = false;
            _lastKnownLevel = -1;
            return;
        }

        // Clamped to 1, while Update compares unclamped values. If the accumulator reports 0, the
        // baseline stays 1, and the first event comes when the level reaches 2.
        _lastKnownLevel = Mathf.Max(1, accumulator.GetCurrentSensitivityLevel());
        _initialized = true;
    }


    /// <summary>
    /// 各 Specific イベントの fired フラグを初期化します（playOnce=true対策）
    /// </summary>
    public void ResetSpecificOnceFlags()
    {
        // Null entries are skipped. Clearing fired lets playOnce entries fire again the next time
        // their level is reached.
        for (int i = 0; i < specificLevelEvents.Count; i++)
        {
            var entry = specificLevelEvents[i];
            if (entry != null)
            {
                // playOnce=true の項目が二度と再生されない事象への対策
                entry.fired = false;
            }
        }

        if (enableDebugLog)
        {
            Debug.Log("[BrushLevelUpEventRelay] specificLevelEvents の fired フラグをリセットしました。", this);
        }
    }

    /// <summary>
    /// Inspector から任意に叩ける確定イベント発火（例：テストやデバッグ用）。
    /// specific 側の playOnce/fired の扱いはそのまま適用されます。
    /// </summary>
    public void FireLevelOnce(int level)
    {
        // Values below 1 are raised to 1, so FireLevelOnce(0) behaves like FireLevelOnce(1).
        if (level < 1)
            level = 1;

        // 毎回イベント
        if (onEveryLevelUp != null)
            onEveryLevelUp.Invoke(level);

        // Specific
        for (int i = 0; i < specificLevelEvents.Count; i++)
        {
            var entry = specificLevelEvents[i];
            if (entry == null) continue;

            if (entry.level != level) continue;
            // Same gating as FireRange, but without the per-entry debug log.
            if (entry.playOnce && entry.fired) continue;

            if (entry.onReached != null)
                entry.onReached.Invoke();

            // fired is set for non-playOnce entries too; it is read only together with playOnce.
            entry.fired = true;
        }

        if (enableDebugLog)
        {
            Debug.Log($"[BrushLevelUpEventRelay] FireLevelOnce: {level}", this);
        }
    }


    #endregion

    #region Private Helpers

    /// <summary>
    /// from..to を含むレベル範囲に対して、毎回イベントを通知し、
    /// Specific の一致エントリについてもイベントを通知します。
    /// 複数増加時は中間も含めて順に通知します。
    /// </summary>
    private void FireRange(int fromLevelInclusive, int toLevelInclusive)
    {
        // A reversed range, such as from 5 to 4, fires nothing.
        if (toLevelInclusive < fromLevelInclusive)
            return;

        for (int level = fromLevelInclusive; level <= toLevelInclusive; level++)
        {
            // 毎回発火
            if (onEveryLevelUp != null)
                onEveryLevelUp.Invoke(level);

            // 特定レベル発火
            for (int i = 0; i < specificLevelEvents.Count; i++)
            {
                // Several entries may share one level; each matching one is invoked in list order.
                var entry = specificLevelEvents[i];
                if (entry == null) continue;
                if (entry.level != level) continue;

                // 「一度だけ発火する（ON）」のとき発火済みならスキップ
                if (entry.playOnce && entry.fired) continue;

                if (enableDebugLog)
                    Debug.Log($"[BrushLevelUpEventRelay] Level {level} reached → invoke specific", this);

                if (entry.onReached != null)
                    entry.onReached.Invoke();

                // Marked only after its invoke, so a playOnce entry at a level that is never
                // reached stays armed.
                entry.fired = true;
            }

            if (enableDebugLog)
                Debug.Log($"[BrushLevelUpEventRelay] LevelUp fired: {level}", this);
        }
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// An inspector-configured level hook. fired records whether onReached has run, and it is
    /// consulted only when playOnce is true.
    /// </summary>
    [Serializable]
    public class SpecificLevelEvent
    {
        [Tooltip("このレベルに到達したときに発火（例：2, 3, 5 ...）")]
        public int level = 2;

        [Tooltip("一度だけ発火する（ON）／到達のたびに発火（OFF）")]
        public bool playOnce = true;

        [Tooltip("到達時に実行する処理（複数登録可）")]
        public UnityEvent onReached;

        [HideInInspector] public bool fired = false; // 内部管理用
    }

    #endregion

    #region Internal State

    private bool _initialized;
    /// <summary>
    /// -1 marks that no baseline has been taken yet; otherwise it holds the highest level already
    /// dispatched.
    /// </summary>
    private int _lastKnownLevel = -1;

    #endregion
}
