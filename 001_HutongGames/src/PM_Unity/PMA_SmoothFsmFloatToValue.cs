/*
 * Eases one PlayMaker float variable toward a target value at a constant rate per second, then
 * sends an optional finish event and ends the action. OnEnter clears the private finished flag
 * and, when isGlobal is on, may rebind the variable to a global of the same name. It can also jump
 * straight to the target. Otherwise OnUpdate moves the value by speed times frame time on each
 * frame, until the gap is within the threshold or within one frame's step. OnExit sets the flag,
 * so any later update does nothing.
 */
#pragma warning disable 649
using HutongGames.PlayMaker;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace PM_Unity
{
    [ActionCategory("PM_Unity/AnyVar")]
    [Tooltip(@"任意のfloat変数（ローカルまたはグローバル）を、指定の目標値まで指定速度でゆっくり加減します。
■ variable: 加減したい変数を変数ピッカーで選択
■ isGlobal: グローバル変数として扱う場合はON
■ targetValue: 目標値
■ speedPerSecond: 1秒あたり増減量
■ stopThreshold: この差になったら完了
")]
    public class PMA_SmoothFsmFloatToValue : FsmStateAction
    {
        [Tooltip("操作するfloat変数（ピッカーで選択／グローバル・ローカル両対応）")]
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmFloat variable;

        [Tooltip("グローバル変数として扱う場合はON（ONでグローバル、OFFでローカルとして参照）")]
        public FsmBool isGlobal = false;

        [Tooltip("目標値")]
        public FsmFloat targetValue = 1.0f;

        [Tooltip("1秒あたり増減量（絶対値）")]
        public FsmFloat speedPerSecond = 1.0f;

        [Tooltip("この差になったら完了とみなす")]
        public FsmFloat stopThreshold = 0.01f;

        [Tooltip("開始時に即座に初期化する（値が飛ぶ場合ON推奨）")]
        public FsmBool setInitialValueInstantly = false;

        [Tooltip("完了時イベント（任意）")]
        public FsmEvent finishEvent;

        /// <summary>
        /// Set once the target has been written or the state exits. OnUpdate checks it first, so no
        /// step runs after completion.
        /// </summary>
        private bool finished;

        public override void Reset()
        {
            variable = null;
            isGlobal = false;
            targetValue = 1.0f;
            speedPerSecond = 1.0f;
            stopThreshold = 0.01f;
            finishEvent = null;
            setInitialValueInstantly = false;
        }

        public override void OnEnter()
        {
            finished = false;

            if (variable == null)
            {
                Debug.LogError("[PMA_SmoothFsmFloatToValue] float変数が指定されていません。");
                Finish();
                return;
            }

            // The global is found by the picked variable's name. If no global float has that name,
            // the local variable stays in use.
            if (isGlobal.Value)
            {
                FsmFloat globalVariable = FsmVariables.GlobalVariables.FindFsmFloat(variable.Name);
                if (globalVariable != null)
                {
                    variable = globalVariable;
                }
            }

            // With this on, the value jumps to the target in OnEnter and the action ends without
            // any per-frame step.
            if (setInitialValueInstantly.Value)
            {
                variable.Value = targetValue.Value;
                finished = true;
                if (finishEvent != null) Fsm.Event(finishEvent);
                Finish();
                return;
            }
        }

        public override void OnUpdate()
        {
            if (finished) return;
            if (variable == null)
            {
                Finish();
                return;
            }

            float current = variable.Value;
            float target = targetValue.Value;
            // Abs makes the sign of the speed irrelevant, because direction comes from diff below.
            // A speed of zero never moves the value.
            float speed = Mathf.Abs(speedPerSecond.Value);
            // A zero or negative threshold is raised to 0.000001, so values that differ only by
            // rounding still count as arrived.
            float threshold = Mathf.Max(0.000001f, stopThreshold.Value);

            float diff = target - current;
            if (Mathf.Abs(diff) <= threshold)
            {
                variable.Value = target;
                finished = true;
                if (finishEvent != null) Fsm.Event(finishEvent);
                Finish();
                return;
            }

            float stepMagnitude = speed * Time.deltaTime;
            // Snapping when the remaining gap fits in this frame's step avoids overshooting.
            // Example: current 0, target 1, speed 2 and deltaTime 0.016 give a step of 0.032. The
            // value climbs 0.032 per frame and snaps to 1 once the gap is 0.032 or less.
            if (Mathf.Abs(diff) <= stepMagnitude)
            {
                variable.Value = target;
                finished = true;
                if (finishEvent != null) Fsm.Event(finishEvent);
                Finish();
                return;
            }

            variable.Value = current + Mathf.Sign(diff) * stepMagnitude;
        }

        public override void OnExit()
        {
            finished = true;
        }
    }
}
