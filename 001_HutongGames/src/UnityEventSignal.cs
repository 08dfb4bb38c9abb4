/*
 * Tracks named signals, each with its own UnityEvent, and fires onAllTriggered once every listed
 * signal is marked. SetTriggered finds an entry by ID, checks its enabled, repeat and optional
 * ordering rules, marks it, invokes its event and then tests the all-met condition. Ordering
 * relies on a shared index into the list that advances by one per accepted signal. ResetTriggers
 * clears the marks, that index and the once-only flag, and Inspector context-menu entries fire,
 * list or reset signals.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class UnityEventSignal : MonoBehaviour
{
    [Header("▶ トリガー信号（個別＋全体イベント）")]
    public List<SignalItem> triggerSignals = new();

    [System.Serializable]
    public class SignalItem
    {
        [Tooltip("この信号の識別ID（他スクリプトからこれで呼び出す）")]
        public string triggerId;

        [Tooltip("この信号が発火された時に個別に実行されるイベント")]
        public UnityEvent onTriggered;

        [Tooltip("trueなら何度でもトリガー可能。falseなら一度だけ発火")]
        public bool canRepeat = false;

        [HideInInspector]
        public bool isTriggered = false;

        [Tooltip("このトリガーを有効にするかどうか（falseなら無視される）")]
        public bool isEnabled = true;
    }

    [Header("▶ 順序制御")]
    [Tooltip("trueの場合、指定された順番でのみ発火が有効になります")]
    public bool requireOrderedTrigger = false;

    [Header("▶ 全ての信号が成立した時に呼ばれるイベント")]
    public UnityEvent onAllTriggered;

    [Tooltip("trueの場合、一度だけしか onAllTriggered を呼ばない")]
    public bool triggerAllEventOnlyOnce = false;

    [Header("▶ デバッグログ出力（初期OFF）")]
    public bool enableDebugLog = false;

    /// <summary>
    /// Index of the only entry accepted next in ordered mode; it is advanced only when
    /// requireOrderedTrigger is true.
    /// </summary>
    private int currentTriggerIndex = 0;
    private bool hasFiredAllTriggered = false;

    public void SetTriggered(string triggerId)
    {
        string caller = GetCallerInfo();

        for (int i = 0; i < triggerSignals.Count; i++)
        {
            var item = triggerSignals[i];

            // Only the first entry with this ID is handled, because every branch returns, so later
            // duplicates are never reached.
            if (item.triggerId == triggerId)
            {
                if (!item.isEnabled)
                {
                    if (enableDebugLog)
                        Debug.LogWarning($"[UnityEventSignal] Trigger '{triggerId}' は無効化されています\n呼び出し元: {caller}");
                    return;
                }

                if (!item.canRepeat && item.isTriggered)
                {
                    if (enableDebugLog)
                        Debug.Log($"[UnityEventSignal] Trigger '{triggerId}' は再発火不可です\n呼び出し元: {caller}");
                    return;
                }

                // With entries A, B, C and index 0, calling B is rejected until A fires and the
                // index becomes 1.
                if (requireOrderedTrigger && i != currentTriggerIndex)
                {
                    if (enableDebugLog)
                        Debug.LogWarning($"[UnityEventSignal] Trigger '{triggerId}' は順序が正しくありません（期待: {triggerSignals[currentTriggerIndex].triggerId}）\n呼び出し元: {caller}");
                    return;
                }

                item.isTriggered = true;

                if (enableDebugLog)
                    Debug.Log($"[UnityEventSignal] Triggered: {triggerId}\n呼び出し元: {caller}");

                item.onTriggered?.Invoke();

                if (requireOrderedTrigger)
                    currentTriggerIndex++;

                // Runs after the entry's own event, so onAllTriggered always comes last.
                TryInvokeAllTriggered();
                return;
            }
        }

        if (enableDebugLog)
            Debug.LogWarning($"[UnityEventSignal] Trigger ID '{triggerId}' が見つかりませんでした\n呼び出し元: {caller}");
    }

    public void TryInvokeAllTriggered()
    {
        if (AllTriggersMet())
        {
            // With triggerAllEventOnlyOnce false, every accepted signal after all are met fires
            // onAllTriggered again, for example when a canRepeat entry fires.
            if (triggerAllEventOnlyOnce && hasFiredAllTriggered)
                return;

            hasFiredAllTriggered = true;

            if (enableDebugLog)
                Debug.Log("[UnityEventSignal] 全トリガー条件成立 → onAllTriggered 実行");

            onAllTriggered?.Invoke();
        }
    }

    /// <summary>
    /// Needed before non-repeatable signals can fire again and before ordered mode can restart at
    /// the first entry.
    /// </summary>
    public void ResetTriggers()
    {
        foreach (var item in triggerSignals)
            item.isTriggered = false;

        currentTriggerIndex = 0;
        hasFiredAllTriggered = false;

        if (enableDebugLog)
            Debug.Log("[UnityEventSignal] トリガーと状態をすべてリセットしました");
    }

    /// <summary>
    /// isEnabled is not consulted, so a disabled entry that was never triggered keeps this false;
    /// an empty list counts as met.
    /// </summary>
    public bool AllTriggersMet()
    {
        foreach (var item in triggerSignals)
        {
            if (!item.isTriggered) {
                return false;
            }
        }
        return true;
    }

    private string GetCallerInfo()
    {
        // Skipping two frames (this method and SetTriggered) leaves frame 0 as whoever called
        // SetTriggered.
        var stackTrace = new System.Diagnostics.StackTrace(2, true);
        var caller = stackTrace.GetFrame(0).GetMethod();
        return $"{caller.DeclaringType.FullName}.{caller.Name}()";
    }

    // --- インスペクター右クリック専用テスト用関数 ---

    [ContextMenu("Debug/Trigger All Signals")]
    private void ContextTriggerAll()
    {
        // Goes through SetTriggered, so the same repeat, ordering and logging rules apply, in list
        // order.
        foreach (var item in triggerSignals)
        {
            if (item.isEnabled)
                SetTriggered(item.triggerId);
        }
    }

    [ContextMenu("Debug/Log Trigger Status")]
    private void ContextLogStatus()
    {
        for (int i = 0; i < triggerSignals.Count; i++)
        {
            var item = triggerSignals[i];
            Debug.Log($"[UnityEventSignal] [{i}] {item.triggerId} - isTriggered: {item.isTriggered}");
        }
        Debug.Log($"[UnityEventSignal] AllTriggersMet: {AllTriggersMet()}");
    }

    [ContextMenu("Debug/Reset Triggers")]
    private void ContextReset()
    {
        ResetTriggers();
    }
}
