/*
 * On every update, stores where value lies between min and max as a clamped 0–1 fraction; nothing
 * is computed on entry.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    public class MathfInverseLerp01 : FsmStateAction
    {
        public FsmFloat minValue;
        public FsmFloat maxValue;
        public FsmFloat value;
        public FsmFloat output;

        public override void OnUpdate()
        {
            output.Value = Mathf.InverseLerp(minValue.Value, maxValue.Value, value.Value);
        }
    }
}
