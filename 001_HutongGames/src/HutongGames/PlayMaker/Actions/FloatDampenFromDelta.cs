/*
 * Runs once on entry: shifts the current value by ratio times its difference from the previous
 * value, writes the result to storeResult or back into currentValue, then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Math)]
    [Tooltip("前回値との差を元にして、変化量に対する指定割合分だけ現在の値から引きます")]
    public class FloatDampenFromDelta : FsmStateAction
    {
        [RequiredField]
        [Tooltip("前回の値（比較用）")]
        public FsmFloat previousValue;

        [RequiredField]
        [Tooltip("現在の値（変更されます）")]
        public FsmFloat currentValue;

        [RequiredField]
        [Tooltip("変化量にかける割合（例：0.5）")]
        public FsmFloat ratio;

        [Tooltip("結果を別の変数に保存（省略可）")]
        public FsmFloat storeResult;

        public override void Reset()
        {
            previousValue = null;
            currentValue = null;
            ratio = 0.5f;
            storeResult = null;
        }

        public override void OnEnter()
        {
            float delta = previousValue.Value - currentValue.Value;
            float adjusted = delta * ratio.Value;
            // Example: previous 10, current 6 and ratio 0.5 give delta 4, adjusted 2 and result 4.
            float result = currentValue.Value - adjusted;

            // With no result variable chosen the value is written back in place; previousValue is
            // left untouched either way.
            if (!storeResult.IsNone)
            {
                storeResult.Value = result;
            }
            else
            {
                currentValue.Value = result;
            }

            Finish();
        }
    }
}
