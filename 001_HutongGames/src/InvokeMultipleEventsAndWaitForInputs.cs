/*
 * Fungus command that invokes pre events, waits until every listed InputAction has performed at
 * least once, then invokes post events and continues the block. Handlers are kept in an array
 * indexed like waitInputActions. An unusable reference leaves a null slot and a received flag that
 * is already set. Completion and OnExit both unsubscribe by index, so a handler is removed whether
 * the wait finishes or the command is left early.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Fungus;

/// <summary>
/// 複数のUnityEvent発火 → 複数のInputAction入力待ち → 複数のUnityEvent発火 → 次へ遷移します。
/// </summary>
[CommandInfo("Custom", "Invoke Multiple Events And Wait For Inputs", "複数のUnityEvent発火 → 複数のInputAction入力待ち → 複数のUnityEvent発火 → 次へ遷移します。")]
[AddComponentMenu("")]
public class InvokeMultipleEventsAndWaitForInputs : Command
{
    [Header("デバッグ設定")]
    [Tooltip("デバッグログ出力ON/OFF（Inspectorで切替可）")]
    [SerializeField] private bool debugLog = false;

    [Header("開始時に実行するUnityEvent群")]
    [Tooltip("最初に発火するUnityEvent（順に全て呼ばれます）")]
    [SerializeField] private List<UnityEvent> preInputEvents = new List<UnityEvent>();

    [Header("待機するInputAction（全て完了するまで進まない）")]
    [Tooltip("ユーザー入力を待機するInputActionReference群（全ての入力を受けるまで次へ進まない）")]
    [SerializeField] private List<InputActionReference> waitInputActions = new List<InputActionReference>();

    [Header("入力完了後に実行するUnityEvent群")]
    [Tooltip("全InputAction入力後に呼ばれるUnityEvent（順に全て呼ばれます）")]
    [SerializeField] private List<UnityEvent> postInputEvents = new List<UnityEvent>();

    /// <summary>
    /// True for an action once it has performed, or from the start when its reference is null or
    /// has no action.
    /// </summary>
    private bool[] inputReceived;
    /// <summary>
    /// Same length and order as waitInputActions. Each entry is the exact delegate that was
    /// subscribed, which -= needs in order to remove it.
    /// </summary>
    private System.Action<InputAction.CallbackContext>[] inputHandlers;

    public override void OnEnter()
    {
        if (debugLog) Debug.Log("[InvokeMultipleEventsAndWaitForInputs] 開始");

        // 最初に呼ぶUnityEvent群を順に呼ぶ
        if (preInputEvents != null)
        {
            foreach (var unityEvent in preInputEvents)
            {
                if (unityEvent != null)
                    unityEvent.Invoke();
            }
        }

        // InputAction待機初期化
        if (waitInputActions == null || waitInputActions.Count == 0)
        {
            // With no actions, the post events fire right after the pre events in the same call.
            if (debugLog) Debug.Log("[InvokeMultipleEventsAndWaitForInputs] 入力待機なし → postInputEventsへ");
            OnAllInputsReceived();
            return;
        }
        inputReceived = new bool[waitInputActions.Count];
        inputHandlers = new System.Action<InputAction.CallbackContext>[waitInputActions.Count];

        for (int i = 0; i < waitInputActions.Count; i++)
        {
            // Copies i on each pass so every handler reports its own index.
            int idx = i;
            var ia = waitInputActions[i];
            if (ia != null && ia.action != null)
            {
                inputHandlers[i] = (ctx) => { OnInputPerformed(idx); };
                ia.action.performed += inputHandlers[i];
                if (debugLog) Debug.Log($"[InvokeMultipleEventsAndWaitForInputs] 入力待機: {ia.action.name}");
            }
            else
            {
                // A bad reference is only logged and counted as received. If every reference is
                // bad, the final check continues at once.
                if (debugLog) Debug.LogWarning($"[InvokeMultipleEventsAndWaitForInputs] InputActionReference未設定 or 無効: index={i}");
                inputReceived[i] = true; // スキップ
            }
        }

        // 念のためチェック
        CheckAllInputs();
    }

    private void OnInputPerformed(int idx)
    {
        // Repeated presses of an already counted action are ignored. Only a newly received index
        // starts the completion check.
        if (!inputReceived[idx])
        {
            inputReceived[idx] = true;
            if (debugLog) Debug.Log($"[InvokeMultipleEventsAndWaitForInputs] 入力受領: index={idx}");
            CheckAllInputs();
        }
    }

    private void CheckAllInputs()
    {
        // Any missing slot stops the check. For example, [true, true, false] keeps waiting.
        for (int i = 0; i < inputReceived.Length; i++)
        {
            if (!inputReceived[i]) return;
        }
        OnAllInputsReceived();
    }

    private void OnAllInputsReceived()
    {
        // 購読解除
        if (waitInputActions != null)
        {
            for (int i = 0; i < waitInputActions.Count; i++)
            {
                var ia = waitInputActions[i];
                if (ia != null && ia.action != null)
                {
                    // Removing a null handler from an event has no effect, so the null slots left
                    // by skipped entries do no harm here.
                    if (inputHandlers != null && i < inputHandlers.Length)
                        ia.action.performed -= inputHandlers[i];
                }
            }
        }

        // リリースイベント群を順に呼ぶ
        if (postInputEvents != null)
        {
            foreach (var unityEvent in postInputEvents)
            {
                if (unityEvent != null)
                    unityEvent.Invoke();
            }
        }

        if (debugLog) Debug.Log("[InvokeMultipleEventsAndWaitForInputs] 全入力受領 → Continue()");
        Continue();
    }

    public override void OnExit()
    {
        // 念のためunsubscribe
        if (waitInputActions != null)
        {
            for (int i = 0; i < waitInputActions.Count; i++)
            {
                var ia = waitInputActions[i];
                if (ia != null && ia.action != null)
                {
                    if (inputHandlers != null && i < inputHandlers.Length)
                        ia.action.performed -= inputHandlers[i];
                }
            }
        }
    }
}
