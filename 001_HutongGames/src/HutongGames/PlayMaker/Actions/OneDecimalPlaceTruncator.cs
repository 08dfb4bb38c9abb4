/*
 * Rounds a float down to one decimal place into another variable, once on entry or on every frame
 * when everyFrame is set.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Math)]
    public class OneDecimalPlaceTruncator : FsmStateAction
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmFloat floatVariable;

        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmFloat result;

        [Tooltip("Every Frame で実行するかどうか")]
        public bool everyFrame;

        public override void Reset()
        {
            floatVariable = null;
            result = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoTruncate();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            if (everyFrame)
            {
                DoTruncate();
            }
        }

        /// <summary>
        /// Floor goes toward negative infinity: 3.47 becomes 3.4, but -3.41 becomes -3.5 rather
        /// than -3.4.
        /// </summary>
        private void DoTruncate()
        {
            // 小数点第2位以下を切り捨て
            result.Value = Mathf.Floor(floatVariable.Value * 10f) / 10f;
        }
    }
}
