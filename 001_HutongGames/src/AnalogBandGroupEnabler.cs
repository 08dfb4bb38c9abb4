/*
 * Keeps at most one of the listed behaviours enabled at a time, and switches the group by index,
 * by a wrapping next or previous search, or by reference. Every switch ends in SetExclusiveActive
 * or DeactivateAll. These enable or disable each non-null target, record the chosen index and
 * name, refresh the optional label and raise the UnityEvents. Awake sets the starting state
 * through TryGetValidTargetIndex, so a bad start index falls back to the first non-null entry.
 * When callResetOnDisable is set, an AnalogBandInputSystem_Simple target has ResetAllStates called
 * before it is turned off.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
using TMPro;

public class AnalogBandGroupEnabler : MonoBehaviour
{
    [Header("対象（同一グループで排他ON制御）")]
    [Tooltip("排他ON制御の対象。null は無視されます。順番は任意。")]
    public MonoBehaviour[] targets;

    [Header("起動時の初期ONインデックス")]
    [Tooltip("Awake時にこのインデックスをONにし、それ以外はすべてOFFにします。範囲外やnullなら先頭の有効要素を自動選択。")]
    public int startActiveIndex = 0;

    [Header("無効化時の後始末（任意）")]
    [Tooltip("OFFにする対象が AnalogBandInputSystem_Simple の場合、OFF直前に ResetAllStates() を呼びます。")]
    public bool callResetOnDisable = true;

    [Header("状態表示（任意）")]
    [Tooltip("現在ONの対象名を表示（未割り当てなら何もしません）。")]
    public TMP_Text statusLabel;

    [Header("デバッグ（Inspectorに表示）")]
    [Tooltip("必要時のみON。ログは最小限。")]
    public bool enableDebugLogs = false;

    [Header("イベント（外部からも発火可能）")]
    public UnityEvent onAnyActivated;
    public UnityEvent onAllDeactivated;
    [Tooltip("ONになった要素のインデックスを通知")]
    public IntEvent onActivatedIndex;
    [Tooltip("ONになった要素の名前を通知")]
    public StringEvent onActivatedName;

    // 実行時状態
    [SerializeField, Tooltip("現在ONになっているインデックス（ランタイム確認用）。外部編集は想定していません。")]
    private int currentActiveIndex = -1;
    [SerializeField, Tooltip("現在ONになっている要素名（ランタイム確認用）。")]
    private string currentActiveName = "(none)";

    // ==== ライフサイクル =====================================================

    private void Awake()
    {
        // An invalid start index is corrected here rather than leaving the targets as the scene
        // had them.
        InitializeExclusive(startActiveIndex);
    }

    // ==== 公開API ============================================================

    // インデックス指定で1つだけON（範囲外/未設定の場合は安全にOFFへ）
    public void ActivateIndex(int index)
    {
        // TryGetValidTargetIndex may rewrite index: with targets [null, A, B], ActivateIndex(0)
        // turns on index 1, and only a group with no non-null entry ends in DeactivateAll.
        if (!TryGetValidTargetIndex(ref index))
        {
            DeactivateAll();
            return;
        }
        SetExclusiveActive(index);
    }

    // 次のターゲットを探して（末尾からは先頭へ戻る）ON
    public void ActivateNext()
    {
        int count = (targets != null) ? targets.Length : 0;
        if (count == 0) { DeactivateAll(); return; }

        // With nothing on, start becomes 0, so the search begins at index 1 and checks index 0
        // last; with 4 targets and index 3 active, step 1 gives (3+1)%4 = 0.
        int start = Mathf.Max(0, currentActiveIndex);
        // Trying count steps visits every slot once, the current one last, so a lone valid target
        // is activated again.
        for (int step = 1; step <= count; step++)
        {
            int idx = (start + step) % count;
            if (IsValidTarget(idx)) { SetExclusiveActive(idx); return; }
        }
        DeactivateAll(); // すべて無効だった場合は全消灯
    }

    // 直前のターゲットを探して（先頭からは末尾へ戻る）ON
    public void ActivatePrev()
    {
        int count = (targets != null) ? targets.Length : 0;
        if (count == 0) { DeactivateAll(); return; }

        int start = (currentActiveIndex >= 0) ? currentActiveIndex : 0;
        for (int step = 1; step <= count; step++)
        {
            // Adding count keeps the operand non-negative because step never exceeds count: from
            // index 0 with 4 targets, step 1 gives (0-1+4)%4 = 3.
            int idx = ((start - step) + count) % count;
            if (IsValidTarget(idx)) { SetExclusiveActive(idx); return; }
        }
        DeactivateAll();
    }

    // 参照指定でON
    public void ActivateByReference(MonoBehaviour target)
    {
        int idx = IndexOfTarget(target);
        // An unknown or null reference leaves the current state untouched, whereas ActivateIndex
        // falls back to DeactivateAll.
        if (idx >= 0) SetExclusiveActive(idx);
    }

    // 全OFF（ほとんど使わない想定だが便利用）
    public void DeactivateAll()
    {
        int count = (targets != null) ? targets.Length : 0;
        for (int i = 0; i < count; i++)
        {
            var mb = targets[i];
            if (mb == null) continue;
            // The previously active target is reset and disabled as well, since every non-null
            // entry is handled the same way.
            CallResetIfNeeded(mb);
            mb.enabled = false;
        }

        currentActiveIndex = -1;
        currentActiveName = "(none)";
        RefreshLabel();

        Logf("[ALL] OFF (none active)");
        // Fires even when nothing was on before, so listeners are notified on every call.
        onAllDeactivated?.Invoke();
    }

    // ランタイムで手動同期したい時などに呼ぶ
    public void EnforceExclusivity()
    {
        // Keeps the lowest-index enabled target and disables the rest, no matter which target was
        // enabled most recently.
        int firstEnabled = FindFirstEnabledIndex();
        if (firstEnabled >= 0)
        {
            SetExclusiveActive(firstEnabled);
            return;
        }
        // どれもONでなければ整合だけ取って終了
        DeactivateAll();
    }

    // Debugログの切り替え
    public void SetDebugLogs(bool on)
    {
        enableDebugLogs = on;
    }

    // 現在のON情報参照
    public int GetActiveIndex() => currentActiveIndex;
    public string GetActiveName() => currentActiveName;

    // ==== 内部処理 ===========================================================

    // 起動時の初期状態を決める
    private void InitializeExclusive(int preferIndex)
    {
        int idx = preferIndex;
        if (!TryGetValidTargetIndex(ref idx))
        {
            // 有効な要素がない場合は全消灯
            DeactivateAll();
            return;
        }
        SetExclusiveActive(idx);
    }

    private void SetExclusiveActive(int indexToEnable)
    {
        int count = (targets != null) ? targets.Length : 0;

        for (int i = 0; i < count; i++)
        {
            var mb = targets[i];
            if (mb == null) continue;

            // Only the chosen target skips CallResetIfNeeded, so selecting the index that is
            // already active does not reset it.
            bool shouldEnable = (i == indexToEnable);

            if (shouldEnable)
            {
                mb.enabled = true;
            }
            else
            {
                // Runs on every switch for each non-chosen target, including ones that are already
                // disabled, and always before the enabled flag is cleared.
                CallResetIfNeeded(mb);
                mb.enabled = false;
            }
        }

        currentActiveIndex = indexToEnable;
        currentActiveName = SafeTargetName(indexToEnable);
        RefreshLabel();

        Logf("[SET] Active[", indexToEnable, "] ", currentActiveName);

        // Fires on every call, even when the same index is chosen again, in the order: plain
        // event, index, then name.
        onAnyActivated?.Invoke();
        onActivatedIndex?.Invoke(indexToEnable);
        onActivatedName?.Invoke(currentActiveName);
    }

    // 指定indexが無効なら、前方検索で有効な要素を探す
    private bool TryGetValidTargetIndex(ref int index)
    {
        int count = (targets != null) ? targets.Length : 0;
        if (count == 0) return false;

        // A valid index passes unchanged; otherwise the search starts again from 0. For example,
        // startActiveIndex 5 with targets [null, A, B] yields 1.
        if (index < 0 || index >= count || !IsValidTarget(index))
        {
            // 正順で探す（必要なら末尾スタートの方が自然な場合もあり）
            for (int i = 0; i < count; i++)
            {
                if (IsValidTarget(i))
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }
        return true;
    }

    private bool IsValidTarget(int index)
    {
        return targets != null && index >= 0 && index < targets.Length && targets[index] != null;
    }

    private int IndexOfTarget(MonoBehaviour target)
    {
        if (targets == null || target == null) return -1;
        int count = targets.Length;
        for (int i = 0; i < count; i++)
        {
            if (targets[i] == target) return i;
        }
        return -1;
    }

    // 最初の有効な（enabled=true）ターゲットのインデックス
    private int FindFirstEnabledIndex()
    {
        int count = (targets != null) ? targets.Length : 0;
        for (int i = 0; i < count; i++)
        {
            var mb = targets[i];
            if (mb != null && mb.enabled) return i;
        }
        return -1;
    }

    private string SafeTargetName(int index)
    {
        if (!IsValidTarget(index)) return "(none)";
        var mb = targets[index];
        return (mb != null) ? mb.name : "(none)";
    }

    private void RefreshLabel()
    {
        if (statusLabel != null)
        {
            // Tests the index rather than the name, so the label reads (none) whenever nothing is
            // active.
            statusLabel.text = (currentActiveIndex >= 0) ? currentActiveName : "(none)";
        }
    }

    private void CallResetIfNeeded(MonoBehaviour mb)
    {
        if (!callResetOnDisable || mb == null) return;
        if (mb is AnalogBandInputSystem_Simple sys)
        {
            sys.ResetAllStates(true);
        }
    }

    // =========================
    // Logf オーバーロード（string + Object 連結によるCS0019を回避）
    // =========================
    private void Logf(object a)
    {
        // Each overload joins its arguments' ToString results, with null adding nothing, and
        // builds the string only when debug logging is on.
        if (!enableDebugLogs) return;
        Debug.Log("[AnalogBandGroupEnabler] " + (a?.ToString()), this);
    }
    private void Logf(object a, object b)
    {
        if (!enableDebugLogs) return;
        Debug.Log("[AnalogBandGroupEnabler] " + (a?.ToString()) + (b?.ToString()), this);
    }
    private void Logf(object a, object b, object c)
    {
        if (!enableDebugLogs) return;
        Debug.Log("[AnalogBandGroupEnabler] " + (a?.ToString()) + (b?.ToString()) + (c?.ToString()), this);
    }
    private void Logf(object a, object b, object c, object d)
    {
        if (!enableDebugLogs) return;
        Debug.Log("[AnalogBandGroupEnabler] " + (a?.ToString()) + (b?.ToString()) + (c?.ToString()) + (d?.ToString()), this);
    }

    // ==== イベント用ラッパー =================================================

    [Serializable] public class IntEvent : UnityEvent<int> { }
    /// <summary>
    /// These non-generic Serializable subclasses give onActivatedIndex and onActivatedName a
    /// concrete type that the Inspector can show and save.
    /// </summary>
    [Serializable] public class StringEvent : UnityEvent<string> { }
}
