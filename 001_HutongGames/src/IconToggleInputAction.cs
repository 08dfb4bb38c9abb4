/*
 * Fungus command that invokes a list of UnityEvents, activates a set of GameObjects, and then
 * blocks the Flowchart until every listed InputAction has fired performed at least once, in any
 * order. Each action gets its own closure, stored at the same position in callbacks so it can be
 * removed later. When every flag is true, the command unsubscribes, deactivates the same objects,
 * invokes the post events and calls Continue. OnExit unsubscribes again in case the command is
 * left before all inputs arrive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Fungus;

/// <summary>
/// 指定オブジェクトON → 複数InputActionReference入力完了まで待機 → 指定オブジェクトOFF → 次へ進むカスタムFungusコマンド
/// ・Pre/PostUnityEvent(List<UnityEvent>, 任意)対応(順次/複数Invoke)
/// </summary>
[CommandInfo("Custom", "Icon Toggle Input Action", "指定オブジェクトON→InputAction待ち→同じオブジェクトOFF。前後でUnityEvent発火も可能")]
[AddComponentMenu("")]
public class IconToggleInputAction : Command
{
    [Header("デバッグ設定")]
    [Tooltip("デバッグログ出力ON/OFF（Inspectorで切替可）")]
    [SerializeField] private bool debugLog = false;

    [Header("開始時に実行するUnityEvent群（任意）")]
    [Tooltip("最初に発火するUnityEvent（順に全て呼ばれます・未設定可）")]
    [SerializeField] private List<UnityEvent> preInputEvents = new List<UnityEvent>();

    [Header("ON/OFFするオブジェクト群")]
    [Tooltip("InputAction待機前にSetActive(true)、完了後SetActive(false)されるGameObject群（未設定可）")]
    [SerializeField] private List<GameObject> toggleObjects = new List<GameObject>();

    [Header("待機するInputAction（全て完了するまで進まない）")]
    [Tooltip("ユーザー入力を待機するInputActionReference群（全ての入力を受けるまで次へ進まない）")]
    [SerializeField] private List<InputActionReference> waitInputActions = new List<InputActionReference>();

    [Header("入力完了後に実行するUnityEvent群（任意）")]
    [Tooltip("全InputAction入力後に呼ばれるUnityEvent（順に全て呼ばれます・未設定可）")]
    [SerializeField] private List<UnityEvent> postInputEvents = new List<UnityEvent>();

    /// <summary>
    /// One flag per entry of waitInputActions. A flag is true once that action has performed, or
    /// when its reference was unusable.
    /// </summary>
    private bool[] inputReceived;
    /// <summary>
    /// Runs parallel to waitInputActions and holds the handler subscribed at index i, or null where
    /// nothing was subscribed, so unsubscribing can match by position.
    /// </summary>
    private List<Action<InputAction.CallbackContext>> callbacks = new List<Action<InputAction.CallbackContext>>();

    public override void OnEnter()
    {
        if (debugLog) Debug.Log("[IconToggleInputAction] 開始");

        // 開始時イベント発火
        if (preInputEvents != null)
        {
            foreach (var unityEvent in preInputEvents)
            {
                if (unityEvent != null)
                    unityEvent.Invoke();
            }
        }

        // オブジェクトON
        if (toggleObjects != null)
        {
            foreach (var obj in toggleObjects)
            {
                if (obj != null)
                {
                    obj.SetActive(true);
                    if (debugLog) Debug.Log($"[IconToggleInputAction] ON: {obj.name}");
                }
            }
        }

        // InputAction待機初期化
        if (waitInputActions == null || waitInputActions.Count == 0)
        {
            // With nothing to wait for, the OFF and post-event steps run at once, so the objects
            // are switched on and off in the same call.
            if (debugLog) Debug.Log("[IconToggleInputAction] 入力待機なし → OFF処理へ");
            OnAllInputsReceived();
            return;
        }
        inputReceived = new bool[waitInputActions.Count];
        callbacks.Clear();

        for (int i = 0; i < waitInputActions.Count; i++)
        {
            // Copies the loop index so each lambda keeps its own slot. Capturing i directly would
            // make every handler see the final loop value.
            int idx = i;
            var ia = waitInputActions[i];
            if (ia != null && ia.action != null)
            {
                Action<InputAction.CallbackContext> callback = (ctx) => { OnInputPerformed(idx); };
                callbacks.Add(callback);
                ia.action.performed += callback;
                if (debugLog) Debug.Log($"[IconToggleInputAction] 入力待機: {ia.action.name}");
            }
            else
            {
                // A null placeholder keeps callbacks aligned with waitInputActions. The slot is
                // marked received so a missing reference cannot block the command, and if every
                // reference is missing the final check completes at once.
                callbacks.Add(null);
                if (debugLog) Debug.LogWarning($"[IconToggleInputAction] InputActionReference未設定 or 無効: index={i}");
                inputReceived[i] = true; // スキップ
            }
        }

        // 念のためチェック
        CheckAllInputs();
    }

    private void OnInputPerformed(int idx)
    {
        // Repeats of an already counted action are ignored. For example, with two actions,
        // pressing A twice leaves [true, false] and the command keeps waiting.
        if (!inputReceived[idx])
        {
            inputReceived[idx] = true;
            if (debugLog) Debug.Log($"[IconToggleInputAction] 入力受領: index={idx}");
            CheckAllInputs();
        }
    }

    private void CheckAllInputs()
    {
        // Returns at the first unreceived slot and finishes only when every slot is true.
        for (int i = 0; i < inputReceived.Length; i++)
        {
            if (!inputReceived[i]) return;
        }
        OnAllInputsReceived();
    }

    private void OnAllInputsReceived()
    {
        // unsubscribe
        if (waitInputActions != null && callbacks != null)
        {
            // Removes the same delegate instances that were added, which is why they were stored
            // rather than recreated.
            for (int i = 0; i < waitInputActions.Count; i++)
            {
                var ia = waitInputActions[i];
                if (ia != null && ia.action != null && callbacks[i] != null)
                {
                    ia.action.performed -= callbacks[i];
                }
            }
        }

        // オブジェクトOFF
        if (toggleObjects != null)
        {
            foreach (var obj in toggleObjects)
            {
                if (obj != null)
                {
                    obj.SetActive(false);
                    if (debugLog) Debug.Log($"[IconToggleInputAction] OFF: {obj.name}");
                }
            }
        }

        // UnityEvent発火
        if (postInputEvents != null)
        {
            foreach (var unityEvent in postInputEvents)
            {
                if (unityEvent != null)
                    unityEvent.Invoke();
            }
        }

        if (debugLog) Debug.Log("[IconToggleInputAction] 全入力受領 → Continue()");
        Continue();
    }

    public override void OnExit()
    {
        // 念のためunsubscribe
        if (waitInputActions != null && callbacks != null)
        {
            for (int i = 0; i < waitInputActions.Count; i++)
            {
                var ia = waitInputActions[i];
                // The callbacks.Count check keeps indexing within the handlers built on the last
                // OnEnter.
                if (ia != null && ia.action != null && callbacks.Count > i && callbacks[i] != null)
                {
                    ia.action.performed -= callbacks[i];
                }
            }
        }
    }
}
