/*
 * Sends one FSM event when any GameObject in a list has a trigger contact of the chosen kind.
 * OnEnter hooks OnTrigger into the PlayMaker trigger handler on each listed object, choosing the
 * handler type from trigger. OnExit removes the callback from the same list. OnTrigger applies an
 * optional tag filter, remembers the Collider, stores its GameObject and sends sendEvent.
 * ErrorCheck flags an empty list in the editor.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Collider)]
    [Tooltip("Monitors trigger events on multiple GameObjects and sends an event when conditions match.")]
    public class MultiTriggerEvent : FsmStateAction
    {
        /// <summary>
        /// Each element is its own FsmGameObject variable; entries whose Value is null are skipped
        /// both when attaching and when detaching.
        /// </summary>
        [Tooltip("対象の GameObjects（複数可）")][RequiredField][SerializeField]
        public FsmGameObject[] gameObjects;

        [Tooltip("Trigger イベントの種類")]
        public TriggerType trigger;

        [Tooltip("このタグを持つオブジェクトのみ対象（空で無制限）"), UIHint(UIHint.TagMenu)]
        public FsmString collideTag;

        [Tooltip("発生時に送信するイベント")]
        public FsmEvent sendEvent;

        [Tooltip("衝突相手の GameObject を格納"), UIHint(UIHint.Variable)]
        public FsmGameObject storeCollider;

        /// <summary>
        /// Set only in OnTrigger, to the most recent Collider that passed the tag filter.
        /// </summary>
        private Collider lastCollider;

        public override void Reset()
        {
            // Reset clears the list to null, and ErrorCheck reports that state until at least one
            // entry is added.
            gameObjects = null;
            trigger = TriggerType.OnTriggerEnter;
            collideTag = "";
            sendEvent = null;
            storeCollider = null;
        }

        public override void OnEnter()
        {
            // アタッチ（追加）
            for (int i = 0; i < gameObjects.Length; i++)
            {
                var go = gameObjects[i].Value;
                if (go != null) AttachProxy(go);
            }
        }

        public override void OnExit()
        {
            // デタッチ（削除）
            for (int i = 0; i < gameObjects.Length; i++)
            {
                var go = gameObjects[i].Value;
                if (go != null) DetachProxy(go);
            }
        }

        // アタッチ処理をまとめたヘルパー
        private void AttachProxy(GameObject obj)
        {
            // The switch on trigger decides which handler component is used. The values are
            // OnTriggerEnter, OnTriggerStay and OnTriggerExit, one handler type each.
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

        // デタッチ処理をまとめたヘルパー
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
            // Tag フィルタ
            if (!string.IsNullOrEmpty(collideTag.Value) && !other.CompareTag(collideTag.Value))
                return;

            lastCollider = other;
            storeCollider.Value = other.gameObject;
            // The event goes to this action's FSM; with several listed objects, the first matching
            // contact to arrive is the one that triggers it.
            Fsm.Event(sendEvent);
        }

        // Hierarchy エラーチェック
        public override string ErrorCheck()
        {
            // Both null and zero-length lists fail, so a configured action always has at least one
            // slot, though that slot's Value may still be empty.
            if (gameObjects == null || gameObjects.Length == 0)
                return "1つ以上の GameObject を設定してください";
            return "";
        }
    }
}
