/*
 * Measures how far object B sits above or below object A on the world Y axis and turns that into a
 * 0–1 fraction of a fixed maximum, storing both. OnEnter computes once and finishes unless
 * everyFrame is set, in which case OnUpdate repeats the same calculation.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.GameObject)]
    [Tooltip("Calculates the Y-axis position change between two objects and normalizes it based on a fixed maximum value.")]
    public class CalculateYPositionChange : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Reference object A (starting position)")]
        public FsmGameObject objectA;

        [RequiredField]
        [Tooltip("Reference object B (current position)")]
        public FsmGameObject objectB;

        [RequiredField]
        [Tooltip("Fixed maximum value for Y_POS_V")]
        public FsmFloat maxYPosV;

        [UIHint(UIHint.Variable)]
        [Tooltip("Stores the Y-axis position difference between A and B.")]
        public FsmFloat Y_POS_V;

        [UIHint(UIHint.Variable)]
        [Tooltip("Stores the percentage of Y_POS_V relative to maxYPosV (0~1).")]
        public FsmFloat Y_POS_percent;

        [Tooltip("Repeat every frame.")]
        public bool everyFrame;

        public override void Reset()
        {
            objectA = null;
            objectB = null;
            maxYPosV = 1f;
            Y_POS_V = null;
            Y_POS_percent = null;
            everyFrame = true;
        }

        public override void OnEnter()
        {
            CalculateValues();
            if (!everyFrame)
                Finish();
        }

        public override void OnUpdate()
        {
            CalculateValues();
        }

        private void CalculateValues()
        {
            // If either object is missing, both outputs keep their previous values.
            if (objectA.Value == null || objectB.Value == null)
                return;

            float yDifference = objectB.Value.transform.position.y - objectA.Value.transform.position.y;
            Y_POS_V.Value = yDifference;

            // Example: A at y=1, B at y=3 and a max of 4 give 2 and 0.5; B below A gives 0, a
            // difference above the max gives 1, and a zero max skips the division and stores 0.
            if (maxYPosV.Value != 0f)
            {
                // 0～1の割合に変換
                Y_POS_percent.Value = Mathf.Clamp01(Y_POS_V.Value / maxYPosV.Value);
            }
            else
            {
                Y_POS_percent.Value = 0f;
            }
        }
    }
}
