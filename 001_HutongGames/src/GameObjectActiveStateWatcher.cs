/*
 * Logs where activation changes of this GameObject come from. OnEnable and OnDisable both call
 * HandleActiveChanged, which captures up to ten stack frames as text. It stores a timestamped
 * entry in a newest-first history of at most ten entries, optionally logs it, and raises
 * onActiveStateChanged with the new state and the stack text. GetActiveChangeHistory returns a
 * read-only view of that history.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.Events;

/// <summary>
/// このコンポーネントを貼ったゲームオブジェクトのアクティブ状態が変化したときに、
/// 変更元のスタック情報を記録・通知する
/// </summary>
[DisallowMultipleComponent]
public class GameObjectActiveStateWatcher : MonoBehaviour
{
    [Header("デバッグログ有効化（Inspectorで切替）")]
    [SerializeField] private bool enableDebugLog = false;

    [Header("アクティブ状態変更時のUnityEvent（外部発火用）")]
    public UnityEvent<bool/*アクティブ状態*/, string/*変更元スタック*/> onActiveStateChanged;

    /// <summary>
    /// Newest entry at index 0; when an eleventh entry is inserted, index 10, the oldest, is
    /// removed.
    /// </summary>
    private List<string> activeChangeHistory = new(10);
    private bool lastActiveState;

    #region MonoBehaviour

    private void Awake()
    {
        lastActiveState = gameObject.activeSelf;
    }

    /// <summary>
    /// OnEnable and OnDisable also run when a parent is toggled or when this component alone is
    /// enabled or disabled, so those changes are recorded too.
    /// </summary>
    private void OnEnable()
    {
        HandleActiveChanged(true);
    }

    private void OnDisable()
    {
        HandleActiveChanged(false);
    }

    #endregion MonoBehaviour

    private void HandleActiveChanged(bool nowActive)
    {
        // 変更元の簡易スタック情報を取得
        string stackTrace = GetStackTraceForActiveChange();

        // 履歴に記録（最大10件、古いものから削除）
        string log = $"{DateTime.Now:HH:mm:ss} [{(nowActive ? "ON" : "OFF")}] 変更元:\n{stackTrace}";
        activeChangeHistory.Insert(0, log); // 最新を先頭へ
        if (activeChangeHistory.Count > 10) activeChangeHistory.RemoveAt(10);

        if (enableDebugLog)
        {
            Debug.Log($"[ActiveStateWatcher] {gameObject.name} が {(nowActive ? "ON" : "OFF")} になりました。\n=== 呼び出し元StackTrace ===\n{stackTrace}");
        }

        // UnityEvent発火
        onActiveStateChanged?.Invoke(nowActive, stackTrace);

        lastActiveState = nowActive;
    }

    private string GetStackTraceForActiveChange()
    {
        // Frame 0 is this method itself, so the first lines are always this method and
        // HandleActiveChanged; file names and line numbers appear only when debug symbols are
        // available.
        StackTrace st = new StackTrace(0, true); // 最新側から
        var frames = st.GetFrames();
        // Returns a placeholder message instead of an empty string when no frames can be read.
        if (frames == null) return "（呼び出し元不明）";

        List<string> fileLines = new List<string>();
        foreach (var frame in frames)
        {
            var method = frame.GetMethod();
            if (method == null) continue;

            // Unity標準やlambdaも含むフル名称付き
            var ns = method.DeclaringType?.Namespace;
            var type = method.DeclaringType != null ? method.DeclaringType.ToString() : "(不明な型)";
            fileLines.Add($"{type}.{method.Name} ({frame.GetFileName()}:{frame.GetFileLineNumber()})");
            // Because the watcher's own frames use part of the 10-line cap, deep call chains lose
            // their outermost callers.
            if (fileLines.Count >= 10) break; // 長すぎるとデバッグ困難なので制限
        }
        if (fileLines.Count == 0) return "（外部スクリプトからの直接呼び出し）";
        return string.Join("\n", fileLines);
    }

    // 必要に応じて現在のアクティブ化履歴を外部取得するAPI
    public IReadOnlyList<string> GetActiveChangeHistory() => activeChangeHistory.AsReadOnly();
}
