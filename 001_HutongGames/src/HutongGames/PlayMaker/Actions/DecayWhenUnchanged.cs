/*
 * Lowers a float variable gradually, but only after it has stayed within a small threshold of its
 * last seen value for an idle time. The first update after entering records a baseline. Each later
 * update restarts the idle timer on any larger change. Once the timer runs out, updates subtract
 * decayRate per second down to a floor. With everyFrame false, updates do nothing.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Custom/Variable Control")]
    [Tooltip("指定Float変数が『外部から変化しない状態が一定時間続いたとき』のみ、徐々に値を減少させます。自身の減衰はidle判定に影響しません。")]
    public class DecayWhenUnchanged : FsmStateAction
    {
        [RequiredField]
        [Tooltip("監視対象の Float 変数（グローバル可）")]
        public FsmFloat targetVariable;

        [Tooltip("変化がないとみなすまでの時間（秒）")]
        public FsmFloat idleDuration = 2f;

        [Tooltip("減衰速度（1秒あたりの減少量）")]
        public FsmFloat decayRate = 1f;

        [Tooltip("この値を下回らないよう制限")]
        public FsmFloat minimumValue = 0f;

        [Tooltip("変化とみなす最小差（小さいほど高精度）")]
        public FsmFloat changeThreshold = 0.01f;

        [Tooltip("毎フレーム実行するか")]
        public bool everyFrame = true;

        /// <summary>
        /// Set again on each OnEnter so the baseline is taken afresh rather than carried over from
        /// an earlier run.
        /// </summary>
        private bool isFirstFrame = true;
        private float lastExternalValue;
        private float lastChangeTime;

        public override void Reset()
        {
            targetVariable = null;
            idleDuration = 2f;
            decayRate = 1f;
            minimumValue = 0f;
            changeThreshold = 0.01f;
            everyFrame = true;
        }

        public override void OnEnter()
        {
            isFirstFrame = true;
        }

        public override void OnUpdate()
        {
            if (!everyFrame) return;

            float current = targetVariable.Value;

            if (isFirstFrame)
            {
                lastExternalValue = current;
                lastChangeTime = Time.time;
                isFirstFrame = false;
                return;
            }

            // 「外部由来」の変化のみ更新
            if (Mathf.Abs(current - lastExternalValue) > changeThreshold.Value)
            {
                lastExternalValue = current;
                lastChangeTime = Time.time;
            }

            // 一定時間未変化なら減衰開始
            if (Time.time - lastChangeTime >= idleDuration.Value)
            {
                float newValue = Mathf.Max(current - decayRate.Value * Time.deltaTime, minimumValue.Value);
                if (Mathf.Abs(current - newValue) > 0.0001f)
                {
                    targetVariable.Value = newValue;
                    // The decayed value becomes the new baseline, so the action's own decrease is
                    // not seen as a change and the timer is not restarted; for example 0.5 at 1
                    // per second over 0.02 s becomes 0.48.
                    lastExternalValue = newValue;
                }
            }
        }
    }
}
