/*
 * Tracks which hands are inside this trigger volume and, on request, fires the next UnityEvent in
 * a cyclic list of stages. OnTriggerEnter and OnTriggerExit keep a set of hand types, counting
 * only colliders that carry the configured tag and have a HandIdentity on themselves or a parent.
 * PerformStageAction proceeds only if the requested hand is inside and passes the filter; the
 * debug variant skips both checks. ExecuteStage invokes the current stage, advances the index with
 * wraparound, and blocks further calls for 0.05 seconds.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("UnityVR/StageAreaEventTrigger")]
public class StageAreaEventTrigger : MonoBehaviour
{
    [Header("手の判定に使うタグ（例：Hand_Trigger）")]
    public string playerTag = "Hand_Trigger";

    [Header("対象とする手の種類")]
    public HandFilter targetHands = HandFilter.Both;

    [System.Serializable]
    public class StageEvents
    {
        [Tooltip("このステージで発火するイベント（複数OK）")]
        public UnityEngine.Events.UnityEvent events;
    }

    [Header("ステージイベントリスト（好きなだけ追加！）")]
    public List<StageEvents> stages = new List<StageEvents> { new StageEvents() };

    [Header("デバッグログ出力（チェックでON/OFF）")]
    public bool enableDebugLog = false;

    public enum HandFilter { Left, Right, Both }

    // 複数手を管理する
    private HashSet<HandIdentity.HandType> handsInside = new HashSet<HandIdentity.HandType>();
    private int currentStage = 0;
    private bool isToggling = false;

    // 現在入ってる手をチェック
    public bool IsHandInside(HandIdentity.HandType hand)
    {
        return handsInside.Contains(hand);
    }

    // 対象の手かどうか判定
    public bool IsMatchingHand(HandIdentity.HandType hand)
    {
        // Both accepts any hand; Left and Right accept only the matching HandType.
        if (targetHands == HandFilter.Both) return true;
        if (targetHands == HandFilter.Left && hand == HandIdentity.HandType.Left) return true;
        if (targetHands == HandFilter.Right && hand == HandIdentity.HandType.Right) return true;
        return false;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag(playerTag)) return;

        HandIdentity identity = other.GetComponentInParent<HandIdentity>();

        if (identity != null && !handsInside.Contains(identity.handType))
        {
            handsInside.Add(identity.handType);
            Log($"[StageAreaEventTrigger] {identity.handType} がエリアに入った");
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag(playerTag)) return;

        HandIdentity identity = other.GetComponentInParent<HandIdentity>();

        if (identity != null && handsInside.Contains(identity.handType))
        {
            handsInside.Remove(identity.handType);
            Log($"[StageAreaEventTrigger] {identity.handType} がエリアから出た");
        }
    }

    // ★★★★★ 本番用（手に合わせてステージ進行）
    public void PerformStageAction(HandIdentity.HandType hand)
    {
        // Set by ExecuteStage and cleared 0.05 s later, so repeated calls inside that window are
        // dropped.
        if (isToggling)
        {
            Log("[StageAreaEventTrigger] 現在トリガー中。操作不可。");
            return;
        }

        if (!IsHandInside(hand) || !IsMatchingHand(hand))
        {
            Log("[StageAreaEventTrigger] 手の条件不一致。操作不可。");
            return;
        }

        ExecuteStage();
    }

    // ★★★★★ デバッグ用（手のチェック無しで即ステージ進行）
    public void PerformStageAction_DebugForce()
    {
        if (isToggling)
        {
            Log("[StageAreaEventTrigger] 現在トリガー中。操作不可。");
            return;
        }

        ExecuteStage();
    }

    private void ExecuteStage()
    {
        isToggling = true;

        Log($"[StageAreaEventTrigger] ステージ {currentStage} 実行");

        // With an empty list nothing is invoked; currentStage becomes 1, and since 1 >= 0 it wraps
        // back to 0.
        if (stages.Count > 0 && currentStage < stages.Count)
        {
            if (stages[currentStage]?.events != null)
            {
                stages[currentStage].events.Invoke();
            }
        }
        else
        {
            Log("[StageAreaEventTrigger] ステージ情報が未設定です！");
        }

        currentStage++;
        // Example with three stages: successive calls run stage 0, 1, 2, then 0 again.
        if (currentStage >= stages.Count)
        {
            currentStage = 0;
        }

        // Schedules ResetToggleFlag by name, which reopens the stage action after 0.05 s.
        Invoke(nameof(ResetToggleFlag), 0.05f);
    }

    private void ResetToggleFlag()
    {
        isToggling = false;
    }

    private void Log(string message)
    {
        if (enableDebugLog)
        {
            Debug.Log(message);
        }
    }

    [ContextMenu("手動テスト/現在ステージを0にリセット")]
    public void ResetStage()
    {
        currentStage = 0;
        Log("[StageAreaEventTrigger] ステージリセット");
    }

    public int GetCurrentStage()
    {
        return currentStage;
    }
}
