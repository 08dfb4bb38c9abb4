/*
 * Listens to the performed phase of several input actions. On each one it runs the UnityEvent at a
 * shared index, then advances that index, wrapping to 0 after the last entry. All listed actions
 * step the same sequence, so different buttons still walk one list in order. Handlers are attached
 * when the component is enabled and removed when it is disabled, and the public methods let other
 * code run, jump or rewind the sequence.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// 登録された複数の UnityEvent を、InputAction が実行されるたびに順番に切り替えて実行するコンポーネント。
/// </summary>
[DisallowMultipleComponent]
public class InputActionEventSequenceExecutor : MonoBehaviour
{
    [Header("▼ 監視する InputActionReference 一覧")]
    [SerializeField] private InputActionReference[] inputActions;

    [Header("▼ 実行される UnityEvent リスト（順番に切り替わる）")]
    [SerializeField] private UnityEvent[] eventSequences;

    /// <summary>
    /// デバッグログ出力を有効にするかどうかのフラグ。
    /// </summary>
    [Header("▼ デバッグ設定")]
    [SerializeField] private bool enableDebugLog = false;

    /// <summary>
    /// 次に実行するイベントのインデックスを保持します。
    /// </summary>
    private int currentSequenceIndex = 0;

    /// <summary>
    /// InputAction が有効化され、購読設定が行われている状態ならば true。
    /// </summary>
    private bool isInitialized = false;

    #region Unity Lifecycle

    private void OnEnable()
    {
        Initialize();
    }

    private void OnDisable()
    {
        UnsubscribeActions();
    }

    #endregion

    #region Initialization & Cleanup

    /// <summary>
    /// InputAction のコールバック登録と有効化を行う。
    /// </summary>
    private void Initialize()
    {
        // This guard prevents a second += of the same handler, which would make one press run and
        // advance the sequence twice.
        if (isInitialized)
        {
            return;
        }

        // An empty array aborts setup without setting isInitialized, so nothing is subscribed and
        // the next OnEnable tries again.
        if (inputActions == null || inputActions.Length == 0)
        {
            DebugLog("InputActionReference が設定されていません");
            return;
        }

        if (eventSequences == null || eventSequences.Length == 0)
        {
            DebugLog("UnityEvent リストが設定されていません");
            return;
        }

        foreach (var inputRef in inputActions)
        {
            // Null references and unresolved actions are skipped, so one bad entry does not stop
            // the rest from being wired.
            if (inputRef == null || inputRef.action == null) continue;
            inputRef.action.performed += OnAnyActionPerformed;
            // The action must be enabled before it can raise performed.
            inputRef.action.Enable();
        }

        isInitialized = true;
    }

    /// <summary>
    /// InputAction のコールバック登録を解除する。
    /// </summary>
    private void UnsubscribeActions()
    {
        if (inputActions == null) return;

        foreach (var inputRef in inputActions)
        {
            if (inputRef == null || inputRef.action == null) continue;
            inputRef.action.performed -= OnAnyActionPerformed;
        }

        isInitialized = false;
    }

    #endregion

    #region Event Handling

    /// <summary>
    /// いずれかの InputAction が performed になった際に実行されるコールバック。
    /// </summary>
    /// <param name="context">InputAction のコールバック時点でのコンテキスト情報。</param>
    private void OnAnyActionPerformed(InputAction.CallbackContext context)
    {
        // The event runs before the index advances, so the first press uses index 0. Example with
        // three events: at index 2 it runs event 2, then the index wraps to 0.
        ExecuteCurrentSequence();
        AdvanceSequenceIndex();
    }

    #endregion

    #region Public API

    /// <summary>
    /// 現在のインデックスに対応するイベントを実行します。
    /// インデックスは進めません。
    /// </summary>
    public void ExecuteCurrentSequence()
    {
        if (eventSequences == null || eventSequences.Length == 0)
        {
            return;
        }

        // An index out of range runs nothing.
        if (currentSequenceIndex < 0 || currentSequenceIndex >= eventSequences.Length)
        {
            return;
        }

        UnityEvent targetEvent = eventSequences[currentSequenceIndex];
        // A null entry is skipped but still takes a slot, so the index still advances past it.
        if (targetEvent != null)
        {
            DebugLog($"イベント実行 : Index = {currentSequenceIndex}");
            targetEvent.Invoke();
        }
    }

    /// <summary>
    /// 次に実行するイベント（インデックス）を 1 つ進め、
    /// 配列の最後に達した場合は先頭（0）に戻します。
    /// </summary>
    public void AdvanceSequenceIndex()
    {
        currentSequenceIndex++;
        if (currentSequenceIndex >= eventSequences.Length)
        {
            currentSequenceIndex = 0;
        }
        DebugLog($"次のイベント Index = {currentSequenceIndex}");
    }

    /// <summary>
    /// 任意のインデックスへジャンプさせ、そのイベントを実行します。
    /// <paramref name="index"/> は 0 から配列長-1 の範囲にクランプされます。
    /// </summary>
    /// <param name="index">ジャンプ先のイベントインデックス。</param>
    public void JumpToAndExecute(int index)
    {
        if (eventSequences == null || eventSequences.Length == 0)
        {
            return;
        }

        // Example with three events: 7 clamps to 2 and -1 clamps to 0. The chosen event runs and
        // the index then moves on, so 2 is followed by 0.
        int safeIndex = Mathf.Clamp(index, 0, eventSequences.Length - 1);
        currentSequenceIndex = safeIndex;

        DebugLog($"ジャンプ実行 : Index = {currentSequenceIndex}");
        ExecuteCurrentSequence();
        AdvanceSequenceIndex();
    }

    /// <summary>
    /// シーケンスを先頭に戻します。
    /// 実行は行わず、次に実行されるイベントのインデックスを 0 に更新します。
    /// </summary>
    public void ResetSequence()
    {
        // Only the index changes; no event runs until the next press or call.
        currentSequenceIndex = 0;
        DebugLog($"イベントシーケンスをリセット");
    }

    #endregion

    #region Debug Helper

    /// <summary>
    /// デバッグ出力が有効化されている場合にのみログを出力する。
    /// </summary>
    /// <param name="message">出力するメッセージ。</param>
    private void DebugLog(string message)
    {
        if (!enableDebugLog)
        {
            return;
        }

        Debug.Log($"[InputActionEventSequenceExecutor] {message}", this);
    }

    #endregion
}
