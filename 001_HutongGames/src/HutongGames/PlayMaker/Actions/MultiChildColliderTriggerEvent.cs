/*
 * Watches every Collider under a parent object, inactive ones included, and turns their trigger
 * contacts into one FSM event. OnEnter collects the Colliders and caches them. AttachProxy then
 * registers OnTrigger with the PlayMaker trigger handler that matches the chosen TriggerType on
 * each Collider's GameObject. OnTrigger filters by tag, stores the other object and sends
 * sendEvent. OnExit walks the cached array and DetachProxy removes the callback. DetachProxy picks
 * the handler type from the same trigger value, so adding and removing stay paired only while
 * trigger is left unchanged during the state.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Custom/Physics")]
    [Tooltip("指定した親オブジェクトの子階層すべてのColliderを監視し、TriggerイベントでFSMイベントを送信します。")]
    public class MultiChildColliderTriggerEvent : FsmStateAction
    {
        [RequiredField, Tooltip("対象となる親オブジェクト（子・孫含めたColliderが対象になります）")]
        public FsmGameObject parentObject;

        [Tooltip("Trigger イベントの種類")]
        public TriggerType trigger;

        [Tooltip("このタグの相手のみ反応（空なら全て）"), UIHint(UIHint.TagMenu)]
        public FsmString collideTag;

        [Tooltip("接触時に送信するイベント")]
        public FsmEvent sendEvent;

        [Tooltip("接触した相手のGameObjectを保存"), UIHint(UIHint.Variable)]
        public FsmGameObject storeCollider;

        // 目的: 対象Collider配列を保持し、OnExitでProxy解除に使う
        private Collider[] targetColliders;

        public override void Reset()
        {
            parentObject = null;
            // Enter is the default, so one event fires per contact start unless Stay or Exit is
            // chosen.
            trigger = TriggerType.OnTriggerEnter;
            // An empty tag disables the filter in OnTrigger, so every Collider that touches one of
            // the watched objects is accepted.
            collideTag = "";
            sendEvent = null;
            storeCollider = null;
        }

        public override void OnEnter()
        {
            // With no parent, the action only warns and returns. It neither calls Finish nor
            // registers any callbacks, so the state keeps running without reacting to triggers.
            if (parentObject.Value == null)
            {
                Debug.LogWarning("[MultiChildColliderTriggerEvent] 親オブジェクトが未設定です。");
                return;
            }

            // 階層内すべてのColliderを取得
            targetColliders = parentObject.Value.GetComponentsInChildren<Collider>(true);

            // Callbacks are added per GameObject, so an object holding two Colliders is attached
            // only for its first Collider.
            foreach (var c in targetColliders)
            {
                if (c.GetComponent<Collider>() != c) continue;
                AttachProxy(c.gameObject);
            }
        }

        public override void OnExit()
        {
            // targetColliders is null only when no entry has yet got past the parent check. After
            // an early return on a later entry, the array from an earlier entry is still held and
            // is walked again here.
            if (targetColliders == null) return;

            foreach (var c in targetColliders)
            {
                // Unlike OnEnter, this loop has no first-Collider filter, so a GameObject with two
                // Colliders gets RemoveTriggerEventCallback called twice.
                DetachProxy(c.gameObject);
            }
        }

        private void AttachProxy(GameObject obj)
        {
            // Each case fetches the handler component for one trigger kind; the null check skips
            // objects for which no handler comes back.
            switch (trigger)
            {
                case TriggerType.OnTriggerEnter:
                {
                    var proxy = PlayMakerFSM.GetEventHandlerComponent<PlayMakerTriggerEnter>(obj);
                    if (proxy != null) proxy.AddTriggerEventCallback(OnTrigger);
                    break;
                }
                case TriggerType.OnTriggerStay:
                {
                    var proxy = PlayMakerFSM.GetEventHandlerComponent<PlayMakerTriggerStay>(obj);
                    if (proxy != null) proxy.AddTriggerEventCallback(OnTrigger);
                    break;
                }
                case TriggerType.OnTriggerExit:
                {
                    var proxy = PlayMakerFSM.GetEventHandlerComponent<PlayMakerTriggerExit>(obj);
                    if (proxy != null) proxy.AddTriggerEventCallback(OnTrigger);
                    break;
                }
            }
        }

        private void DetachProxy(GameObject obj)
        {
            switch (trigger)
            {
                case TriggerType.OnTriggerEnter:
                {
                    var proxy = PlayMakerFSM.GetEventHandlerComponent<PlayMakerTriggerEnter>(obj);
                    if (proxy != null) proxy.RemoveTriggerEventCallback(OnTrigger);
                    break;
                }
                case TriggerType.OnTriggerStay:
                {
                    var proxy = PlayMakerFSM.GetEventHandlerComponent<PlayMakerTriggerStay>(obj);
                    if (proxy != null) proxy.RemoveTriggerEventCallback(OnTrigger);
                    break;
                }
                case TriggerType.OnTriggerExit:
                {
                    var proxy = PlayMakerFSM.GetEventHandlerComponent<PlayMakerTriggerExit>(obj);
                    if (proxy != null) proxy.RemoveTriggerEventCallback(OnTrigger);
                    break;
                }
            }
        }

        // Trigger コールバック
        private void OnTrigger(Collider other)
        {
            // Tagフィルタ
            if (!string.IsNullOrEmpty(collideTag.Value) && !other.CompareTag(collideTag.Value))
                return;

            // The other object is stored before the event is sent, so a transition can read
            // storeCollider in the next state.
            storeCollider.Value = other.gameObject;
            // With Stay this fires every physics step while any watched Collider stays in contact.
            // With several watched children, each child's contact sends its own event.
            Fsm.Event(sendEvent);
        }

        // Hierarchy上でのエラーチェック
        public override string ErrorCheck()
        {
            // This tests the field reference, not its Value, so an action whose parent is simply
            // left empty passes here and only meets the warning in OnEnter at runtime.
            if (parentObject == null)
                return "親オブジェクトが設定されていません。";
            return "";
        }
    }
}
