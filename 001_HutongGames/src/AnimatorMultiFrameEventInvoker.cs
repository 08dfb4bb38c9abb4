/*
 * Runs UnityEvents when an Animator state is entered and exited, and at chosen update counts in
 * between. OnStateEnter resets the counter and every FrameEvent's invoked flag. OnStateUpdate
 * counts calls and fires each pending entry once its frame is reached. OnStateExit raises onExit
 * and stops the counting. Entries not yet reached when the state exits are not fired.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

/// <summary>
/// アニメーション開始時点のフレームを0とし、ステート開始・終了時と任意フレームでUnityEventを発火できるカスタム版。
/// 終了時には常にイベントが呼ばれることを保証。
/// </summary>
public class AnimatorMultiFrameEventInvoker : StateMachineBehaviour
{
    [Header("✅ ステート開始時のイベント（1回）")]
    public UnityEvent onEnter;

    [Header("✅ ステート終了時のイベント（1回）")]
    public UnityEvent onExit;

    [Header("⏱ 中間フレームイベント（複数可）")]
    public List<FrameEvent> frameEvents = new List<FrameEvent>();

    [Header("🛠 デバッグ出力（初期OFF）")]
    public bool debugLog = false;

    /// <summary>
    /// Counts OnStateUpdate calls since enter, not clip frames, so the timing follows the game
    /// frame rate.
    /// </summary>
    private int currentFrame = 0;
    private bool hasEntered = false;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (debugLog)
            Debug.Log($"[AnimatorMultiFrameEventInvoker] OnStateEnter: {stateInfo.shortNameHash}", animator.gameObject);

        hasEntered = true;
        currentFrame = 0;

        for (int i = 0; i < frameEvents.Count; i++)
        {
            frameEvents[i].invoked = false;
        }

        onEnter?.Invoke();
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!hasEntered) return;

        currentFrame++;

        for (int i = 0; i < frameEvents.Count; i++)
        {
            FrameEvent fe = frameEvents[i];
            // The first update makes currentFrame 1, so entries with frame 0 or 1 both fire then,
            // and frame 5 fires on the fifth update. invoked then stays true until the next enter.
            if (!fe.invoked && currentFrame >= fe.frame)
            {
                if (debugLog)
                    Debug.Log($"[AnimatorMultiFrameEventInvoker] Frame {fe.frame} Event Invoked", animator.gameObject);

                fe.events?.Invoke();
                fe.invoked = true;
            }
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (debugLog)
            Debug.Log($"[AnimatorMultiFrameEventInvoker] OnStateExit: {stateInfo.shortNameHash}", animator.gameObject);

        // ステート終了時は終了確認ログを出し、「残フレーム補完」を行わずに終了だけ通知
        onExit?.Invoke();

        // ステート終了時にフラグ初期化（次の実行に備える）
        hasEntered = false;
    }
}

[System.Serializable]
public class FrameEvent
{
    [Tooltip("このフレームでイベントを発火")]
    public int frame;

    [Tooltip("呼び出すイベント（複数可）")]
    public UnityEvent events;

    [HideInInspector] public bool invoked = false;
}
