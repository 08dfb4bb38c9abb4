/*
 * Holds any number of labelled event lists and, when InvokeGrab or InvokeRelease is called, runs
 * the grab or release UnityEvents of the single list selected by _activeIndex. Awake picks the
 * starting list from defaultActiveIndex. SetActiveListByIndex, SetActiveListByLabel, NextList and
 * PrevList change it later, and each one refreshes the optional TMP label through
 * UpdateActiveLabelUI. HasValidActive guards every invocation, so an empty array, an out-of-range
 * index or a null entry only logs a warning and does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// GrabReleaseUnityEventListRouter
/// - Grab（つかみ）／Release（離し）のときに実行するUnityEventを、
///   ラベル付きで複数のイベントリストを持てるようにしたルーター。
/// - InvokeGrab() / InvokeRelease() を外部から呼び出すと、
///   現在アクティブなリストのイベントを順番に実行します。
/// - 任意で、アクティブなリスト名をTextMeshProに表示できます。
/// </summary>
public class GrabReleaseUnityEventListRouter : MonoBehaviour
{
    // ========== 型定義 ==========

    [System.Serializable]
    public class EventList
    {
        /// <summary>
        /// Each element is its own UnityEvent, and null elements are skipped when the list is
        /// invoked.
        /// </summary>
        [Tooltip("Grab(つかみ)時に実行したいUnityEventを並べます。上から順に実行されます。")]
        public UnityEvent[] onGrabEvents;

        [Tooltip("Release(離し)時に実行したいUnityEventを並べます。上から順に実行されます。")]
        public UnityEvent[] onReleaseEvents;

        [TextArea(1, 4)]
        [Tooltip("メモ（用途や注意点など）")]
        public string note;

        /// <summary>
        /// SetActiveListByLabel matches this exactly and case-sensitively; when it is empty,
        /// GetLabelSafe shows "Index" plus the position instead, for example "Index2".
        /// </summary>
        [Tooltip("リストのラベル名（例：A / B / Quest3_Mode など）")]
        public string label = "Default";
    }

    // ========== インスペクター設定 ==========

    [Header("■ イベントリスト設定（A/B/C... 任意個）")]
    [Tooltip("ここに複数のUnityEventリストを作成します。")]
    public EventList[] eventLists;

    /// <summary>
    /// Read only in Awake, so changing this field later does not switch the active list.
    /// </summary>
    [Header("■ 初期アクティブ設定")]
    [Tooltip("起動時に有効化するリストのインデックス（0始まり）。範囲外なら0にフォールバックします。")]
    public int defaultActiveIndex = 0;

    [Header("■ オプション（任意）")]
    [Tooltip("現在アクティブなリスト名を表示したいTextMeshPro（任意）。未割当なら何もしません。")]
    public TMPro.TMP_Text activeListLabelText;

    [Header("■ デバッグ設定")]
    [Tooltip("デバッグログを有効化（既定：OFF）")]
    public bool enableDebugLog = false;

    [Tooltip("警告ログ（設定ミスなど）を出す（既定：ON）")]
    public bool enableWarningLog = true;

    [Tooltip("ログ出力の接頭辞")]
    public string logPrefix = "[GrabReleaseEventListRouter] ";

    // ========== 内部状態 ==========

    private int _activeIndex = -1;

    // ========== Unity ライフサイクル ==========

    void Awake()
    {
        // With no lists the index stays -1, so every later Invoke call fails HasValidActive and
        // only logs.
        if (eventLists == null || eventLists.Length == 0)
        {
            LogWarning("eventLists が未設定です。何も実行されません。");
            _activeIndex = -1;
            UpdateActiveLabelUI();
            return;
        }

        // 初期アクティブ決定
        if (defaultActiveIndex < 0 || defaultActiveIndex >= eventLists.Length)
        {
            // Example: with three lists, a defaultActiveIndex of 5 or -1 ends up selecting list 0.
            LogWarning("defaultActiveIndex が範囲外のため 0 にフォールバックします。");
            _activeIndex = 0;
        }
        else
        {
            _activeIndex = defaultActiveIndex;
        }

        if (enableDebugLog)
        {
            Debug.Log(logPrefix + "初期アクティブIndex = " + _activeIndex + " (" + GetLabelSafe(_activeIndex) + ")");
        }

        UpdateActiveLabelUI();
    }

    // ========== 公開メソッド ==========

    /// <summary>
    /// Grab（つかみ）時の処理を、現在アクティブなリストで実行します。
    /// </summary>
    public void InvokeGrab()
    {
        // HasValidActive also rejects a null EventList at the active index, so the field access on
        // the next line cannot throw.
        if (!HasValidActive()) return;

        UnityEvent[] list = eventLists[_activeIndex].onGrabEvents;
        if (list == null || list.Length == 0)
        {
            if (enableDebugLog)
            {
                Debug.Log(logPrefix + "Grab用イベントなし: " + GetLabelSafe(_activeIndex));
            }
            return;
        }

        if (enableDebugLog)
        {
            Debug.Log(logPrefix + "Grab発火: " + GetLabelSafe(_activeIndex) + " / Count=" + list.Length);
        }

        for (int i = 0; i < list.Length; i++)
        {
            UnityEvent e = list[i];
            if (e != null)
            {
                // Each event gets its own try/catch, so an exception in one listener is logged by
                // its message only and the remaining events still run in order.
                try
                {
                    e.Invoke();
                }
                catch (System.Exception ex)
                {
                    LogWarning("Grabイベント実行中に例外: " + ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Release（離し）時の処理を、現在アクティブなリストで実行します。
    /// </summary>
    public void InvokeRelease()
    {
        // Same flow as InvokeGrab, but it reads onReleaseEvents.
        if (!HasValidActive()) return;

        UnityEvent[] list = eventLists[_activeIndex].onReleaseEvents;
        if (list == null || list.Length == 0)
        {
            if (enableDebugLog)
            {
                Debug.Log(logPrefix + "Release用イベントなし: " + GetLabelSafe(_activeIndex));
            }
            return;
        }

        if (enableDebugLog)
        {
            Debug.Log(logPrefix + "Release発火: " + GetLabelSafe(_activeIndex) + " / Count=" + list.Length);
        }

        for (int i = 0; i < list.Length; i++)
        {
            UnityEvent e = list[i];
            if (e != null)
            {
                try
                {
                    e.Invoke();
                }
                catch (System.Exception ex)
                {
                    LogWarning("Releaseイベント実行中に例外: " + ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// インデックス指定でアクティブリストを切り替えます。
    /// </summary>
    public void SetActiveListByIndex(int index)
    {
        if (eventLists == null || eventLists.Length == 0)
        {
            LogWarning("eventLists が未設定です。切替できません。");
            return;
        }

        // An out-of-range index leaves the current selection and the UI label unchanged.
        if (index < 0 || index >= eventLists.Length)
        {
            LogWarning("SetActiveListByIndex: 範囲外 index=" + index);
            return;
        }

        _activeIndex = index;
        if (enableDebugLog)
        {
            Debug.Log(logPrefix + "アクティブ切替: index=" + _activeIndex + " (" + GetLabelSafe(_activeIndex) + ")");
        }
        UpdateActiveLabelUI();
    }

    /// <summary>
    /// ラベル名指定でアクティブリストを切り替えます（UnityEventから使いやすい用）。
    /// </summary>
    public void SetActiveListByLabel(string label)
    {
        if (string.IsNullOrEmpty(label))
        {
            LogWarning("SetActiveListByLabel: label が空です。");
            return;
        }

        if (eventLists == null || eventLists.Length == 0)
        {
            LogWarning("eventLists が未設定です。切替できません。");
            return;
        }

        // Scans in array order and stops at the first match, so with duplicate labels only the
        // lowest index can be selected this way; null entries and entries with empty labels never
        // match.
        for (int i = 0; i < eventLists.Length; i++)
        {
            string itemLabel = (eventLists[i] != null) ? eventLists[i].label : null;
            if (!string.IsNullOrEmpty(itemLabel) && itemLabel == label)
            {
                _activeIndex = i;

                if (enableDebugLog)
                {
                    Debug.Log(logPrefix + "アクティブ切替: label=" + label + " / index=" + _activeIndex);
                }

                UpdateActiveLabelUI();
                return;
            }
        }

        LogWarning("SetActiveListByLabel: 一致するlabelが見つかりません: " + label);
    }

    /// <summary>
    /// アクティブリストを次に切り替えます（1,2,3...繰り返し）。
    /// Quest3のコントローラーボタン等から使えるようにするための関数です。
    /// </summary>
    public void NextList()
    {
        if (eventLists == null || eventLists.Length == 0)
        {
            LogWarning("eventLists が未設定です。切替できません。");
            return;
        }

        // Wraps around: with three lists, index 2 goes to 0, and -1 also lands on 0; the result is
        // always in range, so SetActiveListByIndex accepts it and refreshes the label.
        int next = _activeIndex + 1;
        if (next >= eventLists.Length)
        {
            next = 0;
        }

        SetActiveListByIndex(next);
    }

    /// <summary>
    /// アクティブリストを前に切り替えます（押し戻し用）。
    /// </summary>
    public void PrevList()
    {
        if (eventLists == null || eventLists.Length == 0)
        {
            LogWarning("eventLists が未設定です。切替できません。");
            return;
        }

        // Wraps the other way: with three lists, index 0 goes to 2, and -1 also goes to the last
        // list.
        int prev = _activeIndex - 1;
        if (prev < 0)
        {
            prev = eventLists.Length - 1;
        }

        SetActiveListByIndex(prev);
    }

    /// <summary>
    /// 現在アクティブなリスト名を取得します（ログ用など）。
    /// </summary>
    public string GetActiveLabel()
    {
        // Returns an empty string rather than null when nothing valid is selected, and
        // HasValidActive logs a warning in that case.
        if (!HasValidActive())
        {
            return string.Empty;
        }
        return GetLabelSafe(_activeIndex);
    }

    // ========== 内部処理 ==========

    private bool HasValidActive()
    {
        // The checks run in this order because each later test indexes eventLists and needs the
        // earlier ones to pass; every failure writes a warning when enableWarningLog is on.
        if (eventLists == null || eventLists.Length == 0)
        {
            LogWarning("eventLists が未設定です。実行できません。");
            return false;
        }
        if (_activeIndex < 0 || _activeIndex >= eventLists.Length)
        {
            LogWarning("アクティブIndexが不正です: " + _activeIndex);
            return false;
        }
        if (eventLists[_activeIndex] == null)
        {
            LogWarning("アクティブの EventList が null です: index=" + _activeIndex);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Unlike HasValidActive this never logs, which is why the debug messages call it directly.
    /// </summary>
    private string GetLabelSafe(int index)
    {
        if (eventLists == null || index < 0 || index >= eventLists.Length)
        {
            return string.Empty;
        }
        EventList item = eventLists[index];
        if (item == null) return string.Empty;
        if (!string.IsNullOrEmpty(item.label)) return item.label;
        return "Index" + index.ToString();
    }

    private void UpdateActiveLabelUI()
    {
        // 未割当ならスキップ
        if (activeListLabelText == null)
        {
            return;
        }
        // Clears the text rather than leaving a stale label when there is no valid selection; that
        // path also logs a HasValidActive warning.
        activeListLabelText.text = HasValidActive()
            ? GetLabelSafe(_activeIndex)
            : string.Empty;
    }

    /// <summary>
    /// Gates every warning in this class; enableDebugLog controls the separate Debug.Log calls.
    /// </summary>
    private void LogWarning(string msg)
    {
        if (enableWarningLog)
        {
            Debug.LogWarning(logPrefix + msg);
        }
    }
}
