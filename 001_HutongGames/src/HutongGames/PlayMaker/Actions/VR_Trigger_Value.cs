/*
 * Reports an analog Input System action, such as a trigger, to the FSM. OnEnter enables the
 * referenced action and subscribes handlers to its started, performed and canceled phases. Each
 * handler writes the current float reading to storeTriggerValue before sending its event. started
 * and canceled also set and clear storeBool. OnExit removes the same three handlers, which is what
 * stops the readings once the state ends.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using HutongGames.PlayMaker;
using XRController = UnityEngine.XR.Interaction.Toolkit.XRController;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Device)]
    public class VR_Trigger_Value : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(XRInteractionManager))]
        public FsmOwnerDefault gameObject;
        [RequiredField]
        public InputActionAsset actionAsset;
        public InputActionReference actionReference;
        public FsmEvent triggerStartedEvent;
        public FsmEvent triggerOngoingEvent;
        public FsmEvent triggerEndedEvent;
        public FsmBool storeBool;
        /// <summary>
        /// Holds the latest float read from the action at whichever phase fired last.
        /// </summary>
        public FsmFloat storeTriggerValue;

        public override void Reset()
        {
            gameObject = null;
            actionAsset = null;
            actionReference = null;
            triggerStartedEvent = null;
            triggerOngoingEvent = null;
            triggerEndedEvent = null;
            storeBool = false;
            // Reset starts the stored value at 0 until the first phase arrives.
            storeTriggerValue = 0;
        }

        public override void OnEnter()
        {
            // Enabling the action is required before it reports phases to the handlers attached
            // below.
            actionReference.action.Enable();
            actionReference.action.started += OnActionStarted;
            actionReference.action.performed += OnActionOngoing;
            actionReference.action.canceled += OnActionEnded;
        }

        void OnActionStarted(InputAction.CallbackContext context)
        {
            storeBool.Value = true;
            // ReadValue<float> needs the action to produce a float, so the bound control must be
            // analog or button-like.
            storeTriggerValue.Value = context.ReadValue<float>();
            Fsm.Event(triggerStartedEvent);
        }

        void OnActionOngoing(InputAction.CallbackContext context)
        {
            // Each performed call overwrites the stored value, so the FSM sees the reading from
            // the most recent callback.
            storeTriggerValue.Value = context.ReadValue<float>();
            Fsm.Event(triggerOngoingEvent);
        }

        void OnActionEnded(InputAction.CallbackContext context)
        {
            storeBool.Value = false;
            // The value read at cancellation is stored too, so storeTriggerValue reflects the
            // release reading rather than the last pressed one.
            storeTriggerValue.Value = context.ReadValue<float>();
            Fsm.Event(triggerEndedEvent);
        }

        public override void OnExit()
        {
            // Removing exactly the methods added in OnEnter stops this action from writing values
            // after the state ends.
            actionReference.action.started -= OnActionStarted;
            actionReference.action.performed -= OnActionOngoing;
            actionReference.action.canceled -= OnActionEnded;
        }
    }
}
