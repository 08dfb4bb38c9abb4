/*
 * Sets one blend shape weight through a BlendShapeController on the target object. It does this
 * once on state entry and then finishes, or every frame while the state is active. OnEnter and
 * OnUpdate both call DoSetBlendShapeWeight, which resolves the target, looks up the controller and
 * passes the name and weight straight to it.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BlendShape")]
    [Tooltip("Sets the weight of a specified BlendShape")]
    public class SetBlendShapeWeightAction : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(BlendShapeController))]
        [Tooltip("The GameObject with the BlendShapeController component.")]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        [Tooltip("The name of the BlendShape to modify.")]
        public FsmString blendShapeName;

        [RequiredField]
        [HasFloatSlider(0f, 100f)]
        [Tooltip("The weight to set for the BlendShape (0-100).")]
        public FsmFloat weight;

        [Tooltip("Repeat every frame.")]
        public bool everyFrame;

        public override void Reset()
        {
            gameObject = null;
            blendShapeName = null;
            // The 0–100 range comes only from the inspector slider; the value is passed on without
            // clamping.
            weight = 0f;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoSetBlendShapeWeight();

            // Without everyFrame the action finishes after one write; OnUpdate's own check also
            // keeps it from writing again.
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            if (everyFrame)
            {
                DoSetBlendShapeWeight();
            }
        }

        void DoSetBlendShapeWeight()
        {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            // A missing target returns silently, while a missing controller is logged as an error.
            if (go == null) return;

            BlendShapeController controller = go.GetComponent<BlendShapeController>();
            if (controller == null)
            {
                LogError("BlendShapeController not found!");
                return;
            }

            // BlendShapeの重みをセットする

            controller.SetBlendShapeWeight(blendShapeName.Value, weight.Value);
        }
    }
}
