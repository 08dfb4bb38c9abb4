/*
 * Turns the started, performed and canceled phases of an Input System action into three FSM
 * events, and tracks whether the action is active in storeBool. OnEnter enables the action from
 * actionReference and attaches the handlers. OnExit detaches the handlers but does not disable the
 * action. Both methods must name the same three methods so that each subscription is removed.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using HutongGames.PlayMaker;
using XRController = UnityEngine.XR.Interaction.Toolkit.XRController;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Device)]
    public class VR_Trigger : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(XRInteractionManager))]
        public FsmOwnerDefault gameObject;
        [RequiredField]
        public InputActionAsset actionAsset;
        /// <summary>
        /// All work goes through this reference; actionAsset is not read by the code here.
        /// </summary>
        public InputActionReference actionReference;
        public FsmEvent triggerStartedEvent;
        public FsmEvent triggerOngoingEvent;
        public FsmEvent triggerEndedEvent;
        public FsmBool storeBool;

        public override void Reset()
        {
            gameObject = null;
            actionAsset = null;
            actionReference = null;
            triggerStartedEvent = null;
            triggerOngoingEvent = null;
            triggerEndedEvent = null;
            storeBool = false;
        }

        public override void OnEnter()
        {
            // Enabling first makes sure the action is live before the handlers that listen to it
            // are added.
            actionReference.action.Enable();
            actionReference.action.started += OnActionStarted;
            actionReference.action.performed += OnActionOngoing;
            actionReference.action.canceled += OnActionEnded;
        }

        /// <summary>
        /// The flag turns true before the event, so a transition on triggerStartedEvent sees it
        /// already set.
        /// </summary>
        void OnActionStarted(InputAction.CallbackContext context)
        {
            storeBool.Value = true;
            Fsm.Event(triggerStartedEvent);
        }

        /// <summary>
        /// performed fires when the action's interaction completes; for a pressure trigger this can
        /// arrive several times as the value crosses its threshold.
        /// </summary>
        void OnActionOngoing(InputAction.CallbackContext context)
        {
            Fsm.Event(triggerOngoingEvent);
        }

        /// <summary>
        /// canceled clears the flag, so storeBool is true only between started and canceled.
        /// </summary>
        void OnActionEnded(InputAction.CallbackContext context)
        {
            storeBool.Value = false;
            Fsm.Event(triggerEndedEvent);
        }

        public override void OnExit()
        {
            // The -= calls mirror the += calls in OnEnter one for one.
            actionReference.action.started -= OnActionStarted;
            actionReference.action.performed -= OnActionOngoing;
            actionReference.action.canceled -= OnActionEnded;
        }
    }
}
