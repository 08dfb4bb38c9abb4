/*
 * Sets the allowed hand type on a group of Autohand Grabbables at once. Awake resolves the group,
 * preferring every Grabbable found on this object and its children (inactive ones included) over
 * the Inspector array, and then applies defaultHandType. The public setters are meant for
 * UnityEvent wiring and all funnel into ApplyHandType, which records the value, writes it to each
 * target and raises OnHandTypeChanged.
 */
using UnityEngine;
using UnityEngine.Events;
using Autohand;

/// <summary>
/// Grabbable の HandType をトグル/明示指定で切り替えるヘルパー。
/// - Inspector の UnityEvent に「SetBoth」「SetLeftOnly」「SetRightOnly」または
///   「SetHandTypeByInt(0|1|2)」を割り当てるだけで切替可能。
/// - 起動時に初期値（Both）を自動適用。
/// </summary>
public class GrabbableHandTypeSwitcher : MonoBehaviour
{
    // =========================================================
    // Inspector（SerializeField）
    // =========================================================

    [Header("対象 Grabbable 設定")]
    [Tooltip("HandType を切り替える対象。空でも OK（子から自動収集可）")]
    [SerializeField] private Grabbable[] targets;

    [Tooltip("起動時に子階層から Grabbable を自動収集します")]
    [SerializeField] private bool autoCollectFromChildren = true;

    [Header("初期設定")]
    [Tooltip("起動時に適用される HandType")]
    [SerializeField] private HandType defaultHandType = HandType.both;

    /// <summary>
    /// Written by every ApplyHandType call, even when there are no targets; this code never reads
    /// it back.
    /// </summary>
    [Header("現在の状態（表示用）")]
    [Tooltip("現在適用されている HandType（実行時確認用）")]
    [SerializeField] private HandType currentHandType = HandType.both;

    [Header("デバッグ")]
    [Tooltip("処理時にログを出力（初期OFF推奨）")]
    [SerializeField] private bool enableDebugLog = false;

    [Header("イベント（任意）")]
    [Tooltip("HandType が切り替わった時に通知（最後に適用した値を送出）")]
    public UnityEvent<HandType> OnHandTypeChanged;

    // =========================================================
    // 内部
    // =========================================================
    private Grabbable[] _cachedTargets;

    private void Awake()
    {
        // ターゲット解決
        _cachedTargets = targets;
        // When the hierarchy yields any Grabbable, the Inspector array is replaced entirely, not
        // merged. When it yields none, the Inspector array is kept.
        if (autoCollectFromChildren)
        {
            var found = GetComponentsInChildren<Grabbable>(true);
            if (found != null && found.Length > 0)
            {
                _cachedTargets = found;
            }
        }

        // This is only a warning, shown only when logging is on; the ApplyHandType call below
        // still records the default.
        if (_cachedTargets == null || _cachedTargets.Length == 0)
        {
            if (enableDebugLog) Debug.LogWarning($"{nameof(GrabbableHandTypeSwitcher)}: 対象の Grabbable が見つかりませんでした。", this);
        }

        // 初期適用
        ApplyHandType(defaultHandType);
    }

    // =========================================================
    // 公開API（UnityEvent から呼べます）
    // =========================================================

    /// <summary>HandType を both に。</summary>
    public void SetBoth()
    {
        ApplyHandType(HandType.both);
    }

    /// <summary>HandType を left に。</summary>
    public void SetLeftOnly()
    {
        ApplyHandType(HandType.left);
    }

    /// <summary>HandType を right に。</summary>
    public void SetRightOnly()
    {
        ApplyHandType(HandType.right);
    }

    /// <summary>引数（HandType）で直接指定。Inspector の UnityEvent の Dynamic で HandType を選べます。</summary>
    public void SetHandType(HandType type)
    {
        ApplyHandType(type);
    }

    /// <summary>
    /// 整数指定の安全ルート。0=both, 1=left, 2=right。
    /// Inspector の UnityEvent から int を渡したい場合はこちら。
    /// </summary>
    public void SetHandTypeByInt(int value)
    {
        // Out-of-range input is clamped rather than rejected: -3 becomes 0 (both) and 7 becomes 2
        // (right).
        if (value < 0) value = 0;
        if (value > 2) value = 2;

        HandType ht = HandType.both;
        if (value == 1) ht = HandType.left;
        else if (value == 2) ht = HandType.right;

        ApplyHandType(ht);
    }

    // =========================================================
    // 本体処理
    // =========================================================

    private void ApplyHandType(HandType type)
    {
        currentHandType = type;

        // With no targets the method returns before raising OnHandTypeChanged, so listeners hear
        // nothing even though currentHandType has changed.
        if (_cachedTargets == null || _cachedTargets.Length == 0)
        {
            return;
        }

        // The event fires once per call, after all targets are updated, carrying the applied value
        // whether or not it differs from the previous one.
        for (int i = 0; i < _cachedTargets.Length; i++)
        {
            var g = _cachedTargets[i];
            // Skips empty slots and destroyed objects, which compare equal to null in Unity.
            if (g == null) continue;

            // Autohand の Grabbable に handType プロパティがある前提
            g.handType = type;

            if (enableDebugLog)
            {
                Debug.Log($"{nameof(GrabbableHandTypeSwitcher)}: {g.name} handType = {type}", g);
            }
        }

        // 外部に状態通知
        OnHandTypeChanged?.Invoke(type);
    }
}
