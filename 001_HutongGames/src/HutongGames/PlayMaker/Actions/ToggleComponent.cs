/*
 * Flips the enabled flag of one component, either once on state entry or again on every frame.
 * DoToggleComponent tries the object as a Behaviour, then a Renderer, then a Collider, and toggles
 * the first match. Any other type, or an empty or destroyed reference, changes nothing.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.GameObject)]
    [HelpUrl("http://hutonggames.com/playmakerforum/index.php?topic=15458.0")]
    [Tooltip("Enables a Component if it's disabled and vice versa.")]
    public class ToggleComponent : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The component to toggle. Supports scripts, colliders and renderer.")]
        public FsmObject component;

        /// <summary>
        /// When true, the component is toggled on entry and then again each frame, so it keeps
        /// alternating.
        /// </summary>
        [Tooltip("Wheter to run this action every frame or only once.")]
        public FsmBool everyFrame;

        public override void Reset()
        {
            component = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoToggleComponent();

            // Finishing here stops OnUpdate, which is why OnUpdate does no everyFrame check of its
            // own.
            if (!everyFrame.Value)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            // For example, a component enabled at entry becomes disabled after OnEnter, enabled on
            // the next frame, and disabled on the one after that.
            DoToggleComponent();
        }

        void DoToggleComponent()
        {
            // Each as cast yields null for a non-matching type. Renderer and Collider are not
            // Behaviours, so at most one branch below can apply, and Unity's bool test also treats
            // destroyed objects as false.
            Behaviour behaviour = component.Value as Behaviour;
            Renderer renderer = component.Value as Renderer;
            Collider collider = component.Value as Collider;

            if (behaviour)
            {
                behaviour.enabled = !behaviour.enabled;
                return;
            }

            if (renderer)
            {
                renderer.enabled = !renderer.enabled;
                return;
            }

            if (collider)
            {
                collider.enabled = !collider.enabled;
            }
        }
    }
}
