/*
 * Turns a performed input from any of several actions into a batch of UnityEvents, each fired
 * after its own real-time delay. ScheduleAll is reached from the input callback or the debug menu
 * and checks its gates in order: the inputEnabled switch, an active cooldown, an optional blocking
 * action, and the triggerOnce latch. It then starts one coroutine per event item. After that it
 * either latches itself off for triggerOnce or starts a cooldown coroutine. Awake and OnValidate
 * create the waits, and OnEnable and OnDisable manage the subscriptions.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using System.Collections;

[AddComponentMenu("Input/Helpers/InputAction UnityEvent Trigger Delayed (Multi)")]
public class InputActionUnityEventTriggerDelayedMulti : MonoBehaviour
{
    [Header("Input System")]
    [SerializeField] private InputActionReference[] actionReferences = new InputActionReference[0];

    [SerializeField] private InputActionReference blockingActionReference;
    [Header("Blocking Condition")]
    [Tooltip("ON: 指定したブロック用アクションが押されている間、トリガーを無視します。")]
    [SerializeField] private bool blockIfPressed = true;

    [Header("Trigger Behavior")]
    [Tooltip("ON: 最初の入力で一度だけ受け付け、以後の入力は無視します。")]
    [SerializeField] private bool triggerOnce = false;
    /// <summary>
    /// Seconds in real time, so Time.timeScale does not affect them; 0 means no cooldown.
    /// </summary>
    [Tooltip("入力後のクールタイム（秒）。この間は新しい入力を受け付けません。")]
    [SerializeField, Range(0f, 10f)] private float coolDownTime = 0.1f;
    [Tooltip("OnDisable時に保留中のイベントをキャンセルするか。")]
    [SerializeField] private bool cancelPendingOnDisable = false;
    [Tooltip("連打時、前回の保留中イベントをキャンセルして最新を優先するか。")]
    [SerializeField] private bool cancelPendingOnRetrigger = true;

    [System.Serializable]
    public class DelayedUnityEventItem
    {
        public string label = "Event";
        public UnityEvent unityEvent;
        [Min(0f)] public float delaySeconds = 0f;

        /// <summary>
        /// Non-null when the item has a delay; null means the event fires in the
        /// same frame it is scheduled.
        /// </summary>
        [System.NonSerialized] public WaitForSecondsRealtime wait;
        public void BakeWait()
        {
            wait = delaySeconds > 0f ? new WaitForSecondsRealtime(delaySeconds) : null;
        }
    }

    [Header("Events (Individual Delay)")]
    [SerializeField] private DelayedUnityEventItem[] delayedEvents = new DelayedUnityEventItem[0];

    [Header("Debug")]
    [SerializeField] private bool enableDebug = false;

    // ランタイム内部状態
    private bool inputEnabled = true;
    private bool hasTriggered = false;
    private bool isCoolingDown = false;
    private WaitForSecondsRealtime coolDownWait;

    private const string LOG_TAG = "[InputActionUnityEventTriggerDelayedMulti] ";

    void Awake()
    {
        BakeAllWaits();
    }

    void OnValidate()
    {
        BakeAllWaits();
    }

    void OnEnable()
    {
        SubscribeAll();
        EnableAllActions();
    }

    void OnDisable()
    {
        UnsubscribeAll();
        DisableAllActions();

        // Without cancelling, scheduled events and the cooldown run on while only this component
        // is disabled. Deactivating the object ends them, so the cooldown flag is cleared then.
        if (cancelPendingOnDisable)
        {
            StopAllCoroutines();
            isCoolingDown = false;
        }
        else if (!gameObject.activeInHierarchy)
        {
            isCoolingDown = false;
        }
    }

    private void OnAnyActionPerformed(InputAction.CallbackContext context)
    {
        ScheduleAll(context.action?.name ?? "Unknown");
    }

    /// <summary>
    /// 入力をブロックすべきかどうかを判定します。
    /// </summary>
    private bool IsBlocked()
    {
        if (blockingActionReference == null || blockingActionReference.action == null) return false;

        bool pressed = blockingActionReference.action.IsPressed();
        // With blockIfPressed off the test is inverted, and input is accepted only while the
        // blocking action is held. If there is no blocking action, input is never blocked.
        return blockIfPressed ? pressed : !pressed;
    }

    public void ScheduleAll(string sourceName)
    {
        if (!inputEnabled) return;
        if (isCoolingDown) return;

        if (IsBlocked())
        {
            if (enableDebug) Debug.Log($"[{nameof(InputActionUnityEventTriggerDelayedMulti)}]  Trigger blocked by {blockingActionReference.action.name}", this);
            return;
        }

        if (triggerOnce && hasTriggered) return;

        // Example with delays of 0 s and 2 s and a 0.1 s cooldown: a second press at 1 s stops the
        // first press's 2 s event and schedules a fresh pair, so the 2 s event fires only at 3 s.
        // This never cuts a running cooldown, because ScheduleAll returns early while one runs.
        if (!triggerOnce && cancelPendingOnRetrigger)
        {
            StopAllCoroutines();
        }

        int count = delayedEvents?.Length ?? 0;
        for (int i = 0; i < count; i++)
        {
            var item = delayedEvents[i];
            if (item?.unityEvent == null) continue;
            // StartCoroutine runs the coroutine up to its first yield at once, so an item with no
            // delay invokes its event inside this call, before the loop moves on.
            StartCoroutine(InvokeWithDelay(item));
        }
        if (enableDebug) Debug.Log($"{LOG_TAG} Scheduled {count} events via {sourceName}", this);

        if (triggerOnce)
        {
            // triggerOnce also turns inputEnabled off and starts no cooldown; EnableInput clears
            // both flags so input is accepted again.
            hasTriggered = true;
            inputEnabled = false;
        }
        else if (coolDownTime > 0f)
        {
            StartCoroutine(CoolDownRoutine());
        }
    }

    private IEnumerator InvokeWithDelay(DelayedUnityEventItem item)
    {
        // item.wait only tells whether there is a delay; the pause itself uses a new
        // WaitForSecondsRealtime of delaySeconds.
        if (item.wait != null) yield return new WaitForSecondsRealtime(item.delaySeconds);
        item.unityEvent?.Invoke();
        if (enableDebug) Debug.Log($"[{nameof(InputActionUnityEventTriggerDelayedMulti)}]  Fired '{item.label}'", this);
    }

    private IEnumerator CoolDownRoutine()
    {
        isCoolingDown = true;
        yield return coolDownWait;
        isCoolingDown = false;
    }

    private void BakeAllWaits()
    {
        // Rebuilt from coolDownTime on each Awake and OnValidate, so Inspector edits take effect;
        // every cooldown run yields this one instance.
        coolDownWait = new WaitForSecondsRealtime(coolDownTime);
        if (delayedEvents == null) return;
        for (int i = 0; i < delayedEvents.Length; i++) delayedEvents[i]?.BakeWait();
    }

    private void SubscribeAll()
    {
        if (actionReferences != null)
        {
            for (int i = 0; i < actionReferences.Length; i++)
            {
                var act = actionReferences[i]?.action;
                if (act != null)
                    act.performed += OnAnyActionPerformed;
            }
        }
    }

    private void UnsubscribeAll()
    {
        if (actionReferences != null)
        {
            for (int i = 0; i < actionReferences.Length; i++)
            {
                var act = actionReferences[i]?.action;
                if (act != null)
                    act.performed -= OnAnyActionPerformed;
            }
        }
    }

    private void EnableAllActions()
    {
        if (actionReferences != null)
        {
            for (int i = 0; i < actionReferences.Length; i++)
            {
                var act = actionReferences[i]?.action;
                if (act != null && !act.enabled) act.Enable();
            }
        }
        if (blockingActionReference != null && blockingActionReference.action != null && !blockingActionReference.action.enabled)
        {
            blockingActionReference.action.Enable();
        }
    }

    private void DisableAllActions() { }

    #region Public API

    public void UpdateActions(InputActionReference[] newActions, InputActionReference newBlockingAction)
    {
        bool wasEnabled = enabled;
        // Turning the component off and on runs OnDisable and OnEnable, which moves the handlers
        // from the old actions to the new ones. With cancelPendingOnDisable set, this also cancels
        // pending events. If the component is already disabled, the new actions are subscribed at
        // its next enable.
        if (wasEnabled) enabled = false;

        actionReferences = newActions;
        blockingActionReference = newBlockingAction;

        if (wasEnabled) enabled = true;
    }

    public void EnableInput()
    {
        inputEnabled = true;
        hasTriggered = false;
        isCoolingDown = false;
    }

    public void DisableInput()
    {
        inputEnabled = false;
    }

    [ContextMenu("Debug/Simulate Input Performed")]
    public void DebugSimulatePerformed()
    {
        ScheduleAll("(Debug)");
    }

    [ContextMenu("Debug/Cancel Pending Coroutines")]
    public void DebugCancelPending()
    {
        StopAllCoroutines();
        // Stopping coroutines can end CoolDownRoutine before it clears its flag. Resetting the
        // flag here keeps ScheduleAll from staying blocked.
        isCoolingDown = false;
    }

    #endregion
}
