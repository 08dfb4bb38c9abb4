/*
 * Steps through a list of event groups, each a sequence of UnityEvents that one coroutine invokes
 * with per-event waits. TriggerNextGroup runs the group at currentGroupIndex and then advances the
 * index, TriggerCurrentGroup reruns it in place, and TriggerGroupByIndex jumps to a given group.
 * Only one group runs at a time: a non-null runningCoroutine marks a run, and busyMode decides
 * whether a trigger during a run is dropped or stops the run first. An optional TMP label shows
 * the current index and group name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class UnityEventGroupCycler : MonoBehaviour
{
    [Serializable]
    public class TimedUnityEvent
    {
        [Tooltip("わかりやすい表示名（任意）")]
        public string name;

        [Tooltip("このイベントを実行するまでの待機秒数（0以上）")]
        public float delaySeconds = 0f;

        [Tooltip("実行対象のUnityEvent")]
        public UnityEvent action;

        /// <summary>
        /// Only checks that the UnityEvent object exists, so an event with no listeners still
        /// counts as executable.
        /// </summary>
        public bool IsExecutable() => action != null;
    }

    [Serializable]
    public class EventGroup
    {
        [Tooltip("グループのわかりやすい名前（任意）")]
        public string groupName = "Group";

        [Tooltip("このグループで順番に実行されるイベント列")]
        public List<TimedUnityEvent> events = new List<TimedUnityEvent>();

        public bool HasAnyExecutable()
        {
            if (events == null) return false;
            for (int i = 0; i < events.Count; i++)
            {
                var e = events[i];
                if (e != null && e.IsExecutable()) return true;
            }
            return false;
        }
    }

    public enum BusyTriggerMode
    {
        IgnoreIfRunning,
        InterruptAndAdvance
    }

    [Header("実行グループ一覧（任意数）")]
    [Tooltip("インスペクター上で任意の数のグループを追加し、各グループにイベントを登録してください。")]
    [SerializeField]
    private List<EventGroup> groups = new List<EventGroup>();

    [Tooltip("最後のグループ実行後に先頭へ戻る場合はON。OFFの場合は末尾で停止します。")]
    [SerializeField]
    private bool loopAtEnd = true;

    [Tooltip("実行中に再トリガーされた際の動作")]
    [SerializeField]
    private BusyTriggerMode busyMode = BusyTriggerMode.IgnoreIfRunning;

    [Tooltip("OnDisable時に現在インデックスと実行状態をリセットします。")]
    [SerializeField]
    private bool resetOnDisable = true;

    [Header("デバッグ（Inspectorで切り替え可能）")]
    [SerializeField]
    private bool enableDebugLog = false;

    [SerializeField]
    private string debugLogPrefix = "[UnityEventGroupCycler] ";

    [Header("任意：現在グループ名を表示するTextMeshProUGUI")]
    [SerializeField]
    private TMP_Text currentGroupLabel;

    [SerializeField]
    [Tooltip("現在のグループ番号（0始まり）。インスペクターから確認用。")]
    private int currentGroupIndex = 0;

    /// <summary>
    /// Null while idle; set when a run starts and cleared when the run ends or is stopped.
    /// </summary>
    private Coroutine runningCoroutine;

    /// <summary>
    /// groupFinished lets StartCurrentGroup detect a run that completed before StartCoroutine
    /// returned; runningGroupIndex records which group the current run belongs to.
    /// </summary>
    private bool groupFinished;
    private int runningGroupIndex;

    private void OnEnable()
    {
        RefreshLabel();
    }

    private void OnDisable()
    {
        if (resetOnDisable)
        {
            StopAllRunning();
            currentGroupIndex = 0;
            RefreshLabel();
        }
    }

    #region Public API

    public void TriggerNextGroup()
    {
        if (!HasAnyGroup())
        {
            Log("グループが未設定です。処理を中断します。");
            return;
        }

        if (runningCoroutine != null)
        {
            if (busyMode == BusyTriggerMode.IgnoreIfRunning)
            {
                Log("実行中のためトリガーを無視しました。");
                return;
            }
            else if (busyMode == BusyTriggerMode.InterruptAndAdvance)
            {
                Log("実行中を停止し、次のグループへ割り込み開始します。");
                // Example with three groups: TriggerNextGroup starts group 0 and moves the index
                // to 1, and an interrupting trigger then sees 1 differ from 0, starts group 1 and
                // moves to 2. If TriggerCurrentGroup had started group 1, it moves to 2 first and
                // leaves the index there.
                StopAllRunning();
                // TriggerNextGroup has already moved the index past the group it started, so that
                // index starts below as is; an index still on the running group moves forward first.
                if (currentGroupIndex == runningGroupIndex)
                {
                    AdvanceIndex();
                    StartCurrentGroup();
                    return;
                }
            }
        }

        // 実行中でない場合は今のインデックスから開始し、実行後に進める
        StartCurrentGroup();
        // Advancing after the start means an empty group, which StartCurrentGroup declines to run,
        // is still passed over.
        AdvanceIndex();
    }

    /// <summary>
    /// 現在のグループのみ実行します。
    /// 注意: 現在インデックスを変更しません（進めたい場合は TriggerNextGroup）。
    /// 既存実行がある場合は busyMode に従います。
    /// </summary>
    public void TriggerCurrentGroup()
    {
        if (!HasAnyGroup())
        {
            Log("グループが未設定です。処理を中断します。");
            return;
        }

        if (runningCoroutine != null)
        {
            if (busyMode == BusyTriggerMode.IgnoreIfRunning)
            {
                Log("実行中のためトリガーを無視しました。");
                return;
            }

            // Stopping mid-group leaves that group's earlier events already fired; the rerun
            // starts again from its first event.
            Log("実行中を停止し、現在グループを再実行します。");
            StopAllRunning();
        }

        // 現在のインデックスのみ実行（インデックスは変えない）
        StartCurrentGroup();
    }

    /// <summary>
    /// 指定インデックスを現在のグループにして、そのグループを実行します。
    /// </summary>
    public void TriggerGroupByIndex(int index)
    {
        if (!HasAnyGroup())
        {
            Log("グループが未設定です。処理を中断します。");
            return;
        }

        if (index < 0 || index >= groups.Count)
        {
            Log($"指定インデックスが範囲外です: {index}");
            return;
        }

        if (runningCoroutine != null)
        {
            if (busyMode == BusyTriggerMode.IgnoreIfRunning)
            {
                Log("実行中のためトリガーを無視しました。");
                return;
            }
            else
            {
                StopAllRunning();
            }
        }

        // Once this run ends, a TriggerNextGroup call starts this same group again before
        // advancing.
        currentGroupIndex = index;
        RefreshLabel();

        // 指定グループを実行
        StartCurrentGroup();
    }

    public void ResetToFirstGroup()
    {
        StopAllRunning();
        currentGroupIndex = 0;
        RefreshLabel();
        Log("グループインデックスを0にリセットしました。");
    }

    public void SetLoopAtEnd(bool enable)
    {
        loopAtEnd = enable;
        Log($"Loop設定: {(loopAtEnd ? "ON" : "OFF")}");
    }

    public void StopExecution()
    {
        StopAllRunning();
        Log("実行を停止しました。");
    }

    #endregion

    #region Internal

    private bool HasAnyGroup()
    {
        return groups != null && groups.Count > 0;
    }

    private void StartCurrentGroup()
    {
        if (!HasAnyGroup()) return;

        // 範囲チェック
        int safeIndex = Mathf.Clamp(currentGroupIndex, 0, groups.Count - 1);
        // Clamping guards an index left out of range, for example after the list shrinks: index 5
        // with three groups runs group 2, while currentGroupIndex itself keeps 5.
        var group = groups[safeIndex];

        if (group == null || group.events == null || group.events.Count == 0 || !group.HasAnyExecutable())
        {
            Log($"グループ{safeIndex} が空、または実行可能なイベントがありません。");
            return;
        }

        Log($"グループ開始: [{safeIndex}] {group.groupName}");
        groupFinished = false;
        runningGroupIndex = safeIndex;
        Coroutine started = StartCoroutine(RunGroupCoroutine(group, safeIndex));
        // With all waits zero or less, the coroutine runs to its end inside StartCoroutine, sets
        // groupFinished and nulls the handle. Without this check the returned handle would be
        // stored, and the next trigger would treat a finished run as busy.
        if (!groupFinished) runningCoroutine = started;
    }

    private IEnumerator RunGroupCoroutine(EventGroup group, int groupIndex)
    {
        for (int i = 0; i < group.events.Count; i++)
        {
            var timed = group.events[i];
            if (timed == null || !timed.IsExecutable()) continue;

            float wait = timed.delaySeconds;
            // Each wait counts from the previous event, not from the group start: delays 1, 0, 2
            // fire at 1 s, 1 s and 3 s; a wait of zero or less fires in the same frame.
            if (wait > 0f)
                yield return new WaitForSeconds(wait);

            try
            {
                timed.action.Invoke();
                if (enableDebugLog)
                {
                    Debug.Log($"{debugLogPrefix}Invoke: Group[{groupIndex}] '{group.groupName}' / Event[{i}] '{timed.name}' " +
                              $"(delay:{wait:0.###}s)");
                }
            }
            catch (SystemException ex)
            {
                // Only SystemException-derived exceptions are caught; after one, the loop moves on
                // to the next event.
                Debug.LogWarning($"{debugLogPrefix}Invoke中に例外: Group[{groupIndex}] Event[{i}] '{timed?.name}'. {ex}");
            }
        }

        Log($"グループ完了: [{groupIndex}] {group.groupName}");
        groupFinished = true;
        runningCoroutine = null;
    }

    private void AdvanceIndex()
    {
        if (!HasAnyGroup()) return;

        int next = currentGroupIndex + 1;
        if (next >= groups.Count)
        {
            // Past the end with three groups, index 2 goes to 0 when looping, or stays at 2 so
            // that further triggers rerun the last group.
            currentGroupIndex = loopAtEnd ? 0 : (groups.Count - 1);
        }
        else
        {
            currentGroupIndex = next;
        }
        RefreshLabel();
    }

    private void StopAllRunning()
    {
        if (runningCoroutine != null)
        {
            StopCoroutine(runningCoroutine);
            runningCoroutine = null;
        }
    }

    private void RefreshLabel()
    {
        if (currentGroupLabel == null || !HasAnyGroup()) return;
        int safeIndex = Mathf.Clamp(currentGroupIndex, 0, groups.Count - 1);
        // A null group entry is labelled by its number instead of a name.
        string name = groups[safeIndex] != null ? groups[safeIndex].groupName : $"Group {safeIndex}";
        currentGroupLabel.text = $"Current Group: [{safeIndex}] {name}";
    }

    private void Log(string message)
    {
        if (!enableDebugLog) return;
        Debug.Log($"{debugLogPrefix}{message}");
    }

    #endregion
}
