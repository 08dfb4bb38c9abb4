/*
 * Records which hand types are inside this trigger and runs a three-step cycle when
 * PerformStageAction is called for a hand that is inside and passes the filter. Step 0 toggles the
 * targets and raises onStage0Events, step 1 fires the first animator trigger, and step 2 fires the
 * second trigger and toggles the targets again. A full cycle therefore flips each target twice.
 * After each accepted call, a busy flag rejects further calls for 0.1 seconds, and the stage
 * counter wraps back to 0.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using static HandIdentity;
using System;
using UnityEngine.Events;

/// <summary>
/// 指定エリアに手が入り、かつ該当ハンドからのコントローラー操作が行われたとき、
/// 対象オブジェクトのアクティブ／非アクティブをトグルするスクリプト
/// </summary>
public class HandAreaTrigger : MonoBehaviour
{
    public enum HandFilter
    {
        Left,
        Right,
        Both
    }

    [Header("手の判定に使うタグ")]
    public string playerTag = "Hand"; // 左右で同じタグ使用

    [Header("対象とする手の種類")]
    public HandFilter targetHands = HandFilter.Both;

    [Header("トグル対象オブジェクト（複数可）")]
    public GameObject[] targetObjects;

    [Header("表示切替方式")]
    public bool useRendererToggle = true;

    [Header("アニメーション設定")]
    public Animator targetAnimator;
    public string triggerNameStage2 = "TriggerA";
    public string triggerNameStage3 = "TriggerB";

    [Header("ステージ0追加イベント")]
    public UnityEvent onStage0Events;

    [Header("デバッグログ出力")]
    public bool enableDebugLog = true;

    /// <summary>
    /// One entry per hand type; enter and exit events for the same hand match up by type, not by
    /// collider.
    /// </summary>
    private HashSet<HandIdentity.HandType> handsInside = new HashSet<HandIdentity.HandType>();
    /// <summary>
    /// Next step to run, always 0, 1 or 2.
    /// </summary>
    private int toggleStage = 0;
    /// <summary>
    /// Set by an accepted PerformStageAction call and cleared by ResetToggleFlag through Invoke.
    /// </summary>
    private bool isToggling = false;

    /// <summary>
    /// 外部から手がこのエリアにいるか確認可能
    /// </summary>
    public bool IsHandInside(HandIdentity.HandType hand)
    {
        return handsInside.Contains(hand);
    }

    /// <summary>
    /// 外部から手の種類が対象かどうか確認可能
    /// </summary>
    public bool IsMatchingHand(HandIdentity.HandType hand)
    {
        if (targetHands == HandFilter.Both) return true;
        if (targetHands == HandFilter.Left && hand == HandType.Left) return true;
        if (targetHands == HandFilter.Right && hand == HandType.Right) return true;
        return false;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag(playerTag)) return;

        var hand = other.GetComponent<HandIdentity>();
        // Looks on the collider's own object first and then up its parents, so the tag can sit on
        // a child of the hand.
        if (hand == null) hand = other.GetComponentInParent<HandIdentity>();
        // The Contains guard keeps a repeated enter for a hand already recorded from logging
        // again.
        if (hand != null && !handsInside.Contains(hand.handType))
        {
            handsInside.Add(hand.handType);

            Log($"[HandAreaTrigger] {hand.handType} がエリアに入った");
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag(playerTag)) return;

        var hand = other.GetComponent<HandIdentity>();
        if (hand == null) hand = other.GetComponentInParent<HandIdentity>();
        if (hand != null && handsInside.Contains(hand.handType))
        {
            handsInside.Remove(hand.handType);

            Log($"[HandAreaTrigger] {hand.handType} がエリアから出た");
        }
    }

    /// <summary>
    /// 外部から呼び出し可能（引数はHandType）
    /// </summary>
    public void PerformStageAction(HandIdentity.HandType hand)
    {
        if (isToggling)
        {
            Log("[HandAreaTrigger] 操作中です。完了を待ってください。");
            return;
        }

        // Rejected calls neither set the busy flag nor advance the stage.
        if (!IsHandInside(hand) || !IsMatchingHand(hand))
        {
            Log("[HandAreaTrigger] 手の条件不一致。操作不可。");
            return;
        }

        isToggling = true;

        Log($"[HandAreaTrigger] ステージ {toggleStage} 実行");

        switch (toggleStage)
        {
            case 0:
                ToggleObjects();
                onStage0Events?.Invoke();
                break;
            case 1:
                TriggerAnimation(triggerNameStage2);
                break;
            case 2:
                TriggerAnimation(triggerNameStage3);
                ToggleObjects();
                break;
        }

        // Wraps after the last step: stage 2 becomes (2+1)%3 = 0.
        toggleStage = (toggleStage + 1) % 3;
        // Calls made before ResetToggleFlag runs are refused by the busy check and do not advance
        // the stage.
        Invoke(nameof(ResetToggleFlag), 0.1f);
    }

    private void ToggleObjects()
    {
        foreach (var obj in targetObjects)
        {
            if (obj == null) continue;

            if (useRendererToggle)
            {
                foreach (var r in obj.GetComponentsInChildren<Renderer>(true))
                    r.enabled = !r.enabled;
            }
            else
            {
                obj.SetActive(!obj.activeSelf);
            }
        }
    }

    private void TriggerAnimation(string triggerName)
    {
        // With no animator or an empty trigger name nothing is sent, but the stage still advances.
        if (targetAnimator != null && !string.IsNullOrEmpty(triggerName))
        {
            targetAnimator.SetTrigger(triggerName);
        }
    }

    private void ResetToggleFlag()
    {
        isToggling = false;
    }

    private void Log(string message)
    {
        if (enableDebugLog) Debug.Log(message);
    }

    /// <summary>
    /// Returns the step the next accepted call will run, not the one that just ran.
    /// </summary>
    public int GetCurrentStage() => toggleStage;
}
