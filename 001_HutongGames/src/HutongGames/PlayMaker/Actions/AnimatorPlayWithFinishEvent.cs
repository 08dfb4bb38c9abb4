/*
 * Plays one Animator state and, if a finish event is set, watches it until a non-looping playback
 * passes 99% of its normalized time, then sends the event and finishes. OnEnter caches the
 * Animator and layer, plays the state and sets a one-frame delay. OnUpdate optionally replays the
 * state, skips that first frame, then checks the next state during a transition and the current
 * state in every case.
 */
#region Namespaces

using UnityEngine;

#endregion

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Animator)]
    [Tooltip("Plays an Animator state. Optionally sends an event when the animation finishes (only if not looping). Transitionやブレンド中もNextStateを監視します。")]
    public class AnimatorPlayWithFinishEvent : ComponentAction<Animator>
    {
        [RequiredField]
        [CheckForComponent(typeof(Animator))]
        [Tooltip("The GameObject with an Animator Component.")]
        public FsmOwnerDefault gameObject;

        [Tooltip("The name of the state to play.")]
        public FsmString stateName;

        [Tooltip("The Animator layer where the state is located.")]
        public FsmInt layer;

        [Tooltip("The normalized time (0=start, 1=end) at which the state will begin playing.")]
        public FsmFloat normalizedTime;

        [Tooltip("Repeat every frame. Useful if you need to control normalized time manually.")]
        public bool everyFrame;

        [Tooltip("Event to send when the animation finishes. Will not trigger if the animation is looping.")]
        public FsmEvent finishEvent;

        private Animator animator;
        private int resolvedLayer;
        private bool waitForNextFrame;
        /// <summary>
        /// Normalized time counts plays, so 1 is one full play; 0.99 fires just before the end, for
        /// example at about 1.98 s of a 2 s clip.
        /// </summary>
        private const float FinishThreshold = 0.99f;

        public override void Reset()
        {
            gameObject = null;
            stateName = null;
            // UseVariable with no variable chosen makes these read as None, so OnEnter falls back
            // to layer 0 and PlayState to negative infinity.
            layer = new FsmInt { UseVariable = true };
            normalizedTime = new FsmFloat { UseVariable = true };
            everyFrame = false;
            finishEvent = null;
            waitForNextFrame = false;
        }

        public override void OnEnter()
        {
            if (!UpdateCache(Fsm.GetOwnerDefaultTarget(gameObject)))
            {
                Finish();
                return;
            }

            animator = cachedComponent;
            resolvedLayer = layer.IsNone ? 0 : layer.Value;
            PlayState();
            // State info read in the same frame as Play can still describe the previous state, so
            // the first OnUpdate only clears this flag and returns.
            waitForNextFrame = true;

            if (!everyFrame && finishEvent == null)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            if (everyFrame)
            {
                PlayState();
            }

            if (waitForNextFrame)
            {
                waitForNextFrame = false;
                return;
            }

            if (finishEvent == null)
            {
                return;
            }

            // While blending, the requested state is the next state, so a finished non-looping
            // target is caught here before the current-state check below.
            if (animator.IsInTransition(resolvedLayer))
            {
                var nextInfo = animator.GetNextAnimatorStateInfo(resolvedLayer);
                if (nextInfo.IsName(stateName.Value) && !nextInfo.loop && nextInfo.normalizedTime >= FinishThreshold)
                {
                    Fsm.Event(finishEvent);
                    Finish();
                    return;
                }
            }

            var current = animator.GetCurrentAnimatorStateInfo(resolvedLayer);
            if (!current.IsName(stateName.Value))
            {
                return;
            }

            // A looping state never triggers the event, so the action keeps running until the FSM
            // leaves the state.
            if (current.loop)
            {
                return;
            }

            if (current.normalizedTime >= FinishThreshold)
            {
                Fsm.Event(finishEvent);
                Finish();
            }
        }

        private void PlayState()
        {
            // Negative infinity is the default Animator.Play takes when no time is given.
            var normalized = normalizedTime.IsNone ? float.NegativeInfinity : normalizedTime.Value;
            animator.Play(stateName.Value, resolvedLayer, normalized);
        }
    }
}
