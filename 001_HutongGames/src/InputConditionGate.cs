/*
 * Once started, waits for any of a set of input actions to be performed, invokes a UnityEvent the
 * first time one is, and then stops listening. StartListening enables each action and attaches the
 * handler. StopListening detaches the handler and disables the actions; it runs after firing and
 * from OnDisable. Nothing listens until StartListening or TriggerByEvent is called.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;


/// <summary>
/// 任意のInputActionReferenceのどれかが入力されたらUnityEventを発火し
/// その瞬間に自身を無効化する
/// 使い方 指定したActionのいずれか1つが成立した時だけ処理を走らせる門番
/// 二回発火しない設計
/// 外から発火呼び出し可能
/// </summary>
public class InputConditionGate : MonoBehaviour
{
    [Header("監視するInputActionReference群")]
    [SerializeField] private InputActionReference[] inputActions;

    [Header("入力受付中か")]
    [SerializeField, ReadOnlyInspector] private bool listening = false;

    [Header("条件成立時に発火するUnityEvent")]
    public UnityEvent onInputMatched;

    [Header("デバッグログ出力")]
    public bool debugLog = false;

    private bool triggered = false;

    /// <summary>
    /// 入力待ち開始
    /// </summary>
    public void StartListening()
    {
        if (listening) return;

        // Clears the latch from the previous round; the listening check above keeps the handler
        // from being attached twice.
        triggered = false;
        listening = true;

        for (int i = 0; i < inputActions.Length; i++)
        {
            var action = inputActions[i];
            if (action != null && action.action != null)
            {
                action.action.Enable();
                action.action.performed += OnInputPerformed;
            }
        }

        if (debugLog)
            Debug.Log("[InputConditionGate] 入力待ち開始");
    }

    /// <summary>
    /// 入力待ち終了
    /// </summary>
    public void StopListening()
    {
        if (!listening) return;

        listening = false;

        for (int i = 0; i < inputActions.Length; i++)
        {
            var action = inputActions[i];
            if (action != null && action.action != null)
            {
                action.action.performed -= OnInputPerformed;
                // Disable acts on the InputAction itself, so other components that use the same
                // action also stop receiving it.
                action.action.Disable();
            }
        }

        if (debugLog)
            Debug.Log("[InputConditionGate] 入力待ち終了");
    }

    private void OnInputPerformed(InputAction.CallbackContext ctx)
    {
        if (!listening || triggered) return;

        // Set before Invoke, so any further callbacks that arrive while listeners run are ignored
        // until StopListening detaches the handler.
        triggered = true;

        if (debugLog)
            Debug.Log($"[InputConditionGate] 入力成立(Any)");

        onInputMatched?.Invoke();

        // ★発火したら即無効化
        StopListening();
    }

    /// <summary>
    /// UnityEventから呼び出して入力待ち開始
    /// </summary>
    public void TriggerByEvent()
    {
        StartListening();
    }

    private void OnDisable()
    {
        // 途中で無効化された場合も完全停止
        StopListening();
    }

    /// <summary>
    /// インスペクターボタンから呼び出し可能な強制発火メソッド
    /// </summary>
    public void ForceInvokeEvent()
    {
        if (debugLog)
            Debug.Log("[InputConditionGate] 強制発火");

        // Fires whether or not the gate is listening, and does not change the latch or stop
        // listening.
        onInputMatched?.Invoke();
    }

}
