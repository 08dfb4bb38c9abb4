/*
 * PlayMaker action that, on entering its state, finds a MultiTagOverlapPointAccumulator on the
 * target object and adds addValue to the entry named by targetTag. It then optionally sends an
 * event and finishes. All work happens in OnEnter, so the state finishes in the same frame. A
 * missing object or component logs an error and finishes without adding points or sending the
 * event.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

[ActionCategory("Custom/PointSystem")]
[Tooltip("MultiTagOverlapPointAccumulator にポイントを即時加算します")]
public class PM_AddPointToTag : FsmStateAction
{
    [Tooltip("ポイントスクリプトがついているGameObject")]
    [RequiredField]
    public FsmOwnerDefault accumulatorObject;   // Owner方式

    [Tooltip("加算対象のポイント名（tag）")]
    [RequiredField]
    public FsmString targetTag;

    [Tooltip("加算する数値")]
    public FsmFloat addValue;

    [Tooltip("加算完了後のイベント（省略可能）")]
    public FsmEvent onPointAdded;

    [Tooltip("デバッグ出力するか")]
    public FsmBool debugLog;

    /// <summary>
    /// Defaults are no target, empty tag, zero points, no event and logging off.
    /// </summary>
    public override void Reset()
    {
        accumulatorObject = null;
        targetTag = "";
        addValue = 0f;
        onPointAdded = null;
        debugLog = false;
    }

    public override void OnEnter()
    {
        GameObject go = Fsm.GetOwnerDefaultTarget(accumulatorObject);

        if (go == null)
        {
            Debug.LogError("[PM_AddPointToTag] オブジェクトが null です");
            Finish();
            return;
        }

        MultiTagOverlapPointAccumulator acc =
            go.GetComponent<MultiTagOverlapPointAccumulator>();

        if (acc == null)
        {
            Debug.LogError("[PM_AddPointToTag] MultiTagOverlapPointAccumulator が見つかりません");
            Finish();
            return;
        }

        acc.AddPoint(targetTag.Value, addValue.Value);

        if (debugLog.Value)
        {
            Debug.Log(
                $"[PM_AddPointToTag] {targetTag.Value} に {addValue.Value} ポイント加算しました"
            );
        }

        // The event is sent only when one is assigned; an empty slot just finishes.
        if (onPointAdded != null)
        {
            Fsm.Event(onPointAdded);
        }

        Finish();
    }
}
