/*
 * PlayMaker action that writes Mathf.Lerp(minValue, maxValue, ratio) to outputValue, either once
 * on entry or every frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class Mathf_Lerp_ValueOutput : FsmStateAction
{
    public FsmFloat minValue;
    public FsmFloat maxValue;
    public FsmFloat ratio;
    public FsmFloat outputValue;
    public FsmBool everyFrame;

    public override void OnEnter()
    {
        DoLerp();
        // When everyFrame is false, Finish ends the action after one result is written; otherwise
        // OnUpdate keeps recalculating it.
        if (!everyFrame.Value)
            Finish();
    }

    public override void OnUpdate()
    {
        DoLerp();
    }

    private void DoLerp()
    {
        // Mathf.Lerp clamps ratio to 0–1, so for example 1.5 still gives maxValue.
        outputValue.Value = Mathf.Lerp(minValue.Value, maxValue.Value, ratio.Value);
    }
}
