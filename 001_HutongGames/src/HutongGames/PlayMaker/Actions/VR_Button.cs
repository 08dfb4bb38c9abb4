/*
 * Relays the phases of an Input System action to three FSM events and a pressed flag. OnEnter
 * enables the referenced action and subscribes one handler each to started, performed and
 * canceled. OnExit removes those same three handlers and leaves the action enabled. Press and
 * release set storeBool to true and false before their events are sent.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using HutongGames.PlayMaker;
using XRController = UnityEngine.XR.Interaction.Toolkit.XRController;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Device)]
    public class VR_Button : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(XRInteractionManager))]
        public FsmOwnerDefault gameObject;
        [RequiredField]
        public InputActionAsset actionAsset;
        /// <summary>
        /// OnEnter and OnExit work only through this reference; it has to be set before the state
        /// is entered.
        /// </summary>
        public InputActionReference actionReference;
        public FsmEvent buttonPressedEvent;
        public FsmEvent buttonHeldEvent;
        public FsmEvent buttonReleasedEvent;
        public FsmBool storeBool;

        public override void Reset()
        {
            gameObject = null;
            actionAsset = null;
            actionReference = null;
            buttonPressedEvent = null;
            buttonHeldEvent = null;
            buttonReleasedEvent = null;
            storeBool = false;
        }

        public override void OnEnter()
        {
            // The action is enabled before the handlers are attached, so phases start reaching
            // them from this point on.
            actionReference.action.Enable();
            actionReference.action.started += OnButtonPressed;
            actionReference.action.performed += OnButtonHeld;
            actionReference.action.canceled += OnButtonReleased;
        }

        /// <summary>
        /// On started, the flag is set before the event so the next state already sees it as true.
        /// </summary>
        void OnButtonPressed(InputAction.CallbackContext context)
        {
            storeBool.Value = true;
            Fsm.Event(buttonPressedEvent);
        }

        /// <summary>
        /// Sent on performed, which for most button setups comes as soon as the interaction
        /// completes rather than repeatedly while held.
        /// </summary>
        void OnButtonHeld(InputAction.CallbackContext context)
        {
            Fsm.Event(buttonHeldEvent);
        }

        /// <summary>
        /// For example, a full press and release leaves storeBool true during the press and false
        /// after canceled fires.
        /// </summary>
        void OnButtonReleased(InputAction.CallbackContext context)
        {
            storeBool.Value = false;
            Fsm.Event(buttonReleasedEvent);
        }

        public override void OnExit()
        {
            // Each -= must name the same method added in OnEnter, or the old handler stays
            // subscribed and keeps sending events after the state ends.
            actionReference.action.started -= OnButtonPressed;
            actionReference.action.performed -= OnButtonHeld;
            actionReference.action.canceled -= OnButtonReleased;
        }
    }
}
