/*
 * Tracks contact between this collider and matching colliders, through collisions or triggers, and
 * while in contact lets input actions toggle a Weak or Strong mode reported through UnityEvents. A
 * counter of overlapping targets decides when contact starts and ends, and a cooldown can hold
 * back either edge, which Update retries on later frames. On entry the mode is reset to Weak and
 * the toggle actions are subscribed and optionally enabled; on exit the mode is reset again and
 * both are undone. The audio setters work on their own list, apart from contact.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

[DisallowMultipleComponent]
public sealed class ColliderContactModeController : MonoBehaviour
{
    public enum Mode
    {
        Weak,
        Strong
    }

    [Header("Collider Settings")]
    [Tooltip("このオブジェクトのコライダー。未指定なら同一GameObjectから取得")]
    [SerializeField] private Collider thisCollider;
    [Tooltip("接触対象のTag（空欄なら無視）")]
    [SerializeField] private string requiredOtherTag = "";
    [Tooltip("接触対象のLayer（Noneなら無視）")]
    [SerializeField] private LayerMask requiredOtherLayers = 0;
    [Tooltip("接触対象として特定のコライダーを指定（最優先）")]
    [SerializeField] private Collider requiredOtherCollider;
    [Tooltip("Trigger検知を使用する場合ON")]
    [SerializeField] private bool useTrigger = false;
    [Tooltip("接触/離脱の最小間隔(秒)")]
    [SerializeField, Min(0f)] private float cooldown = 0.05f;

    [Header("Mode Input Settings")]
    [Tooltip("接触中のみ有効となるモード切替用InputActionReference群")]
    [SerializeField] private List<InputActionReference> modeToggleActions = new List<InputActionReference>();
    [Tooltip("接触中のみInputActionをEnableにする（外部制御時はOFF）")]
    [SerializeField] private bool enableActionsWhileContact = true;

    [Header("Audio Helper (任意)")]
    [Tooltip("音量・ピッチ変更対象のAudioSource群")]
    [SerializeField] private AudioSource[] audioTargets;

    [Header("Unity Events")]
    [Tooltip("接触開始時に呼ばれるイベント群（物理接触ON）")]
    [SerializeField] private UnityEvent onContactEnterEvents = new UnityEvent();
    [Tooltip("接触終了時に呼ばれるイベント群（物理接触OFF）")]
    [SerializeField] private UnityEvent onContactExitEvents = new UnityEvent();
    [Tooltip("弱モードに切り替わった時に呼ばれるイベント群")]
    [SerializeField] private UnityEvent onWeakModeEvents = new UnityEvent();
    [Tooltip("強モードに切り替わった時に呼ばれるイベント群")]
    [SerializeField] private UnityEvent onStrongModeEvents = new UnityEvent();

    [Header("Debug")]
    [SerializeField] private bool debugLog = false;

    /// <summary>
    /// Can be above zero while _contactAnnounced is still false, when an enter is held back by the
    /// cooldown.
    /// </summary>
    private Mode _currentMode = Mode.Weak;
    private int _contactCount;
    private float _lastEnterTime = -999f;
    private float _lastExitTime = -999f;
    /// <summary>
    /// Prevents adding the handler twice, which would run ToggleMode twice per press and cancel the
    /// switch.
    /// </summary>
    private bool _isSubscribed = false;
    /// <summary>
    /// Set by the last EnableActions call, so it is true after entry even if the actions were
    /// already enabled elsewhere.
    /// </summary>
    private bool _actionsEnabledByMe = false;
    private bool _contactAnnounced = false;

    private void Awake()
    {
        if (thisCollider == null)
        {
            thisCollider = GetComponent<Collider>();
            if (debugLog && thisCollider == null)
                Debug.LogWarning("[ColliderContactModeController] Colliderが未設定です。", this);
        }
    }

    /// <summary>
    /// TryEnter adds one and TryExit removes one, so the count is stepped back or forward first and
    /// the retry leaves it unchanged.
    /// </summary>
    private void Update()
    {
        // An enter or exit held back by the cooldown is retried here once the cooldown has passed.
        if (_contactCount > 0 && !_contactAnnounced) { _contactCount--; TryEnter(); }
        else if (_contactCount == 0 && _contactAnnounced) { _contactCount++; TryExit(); }
    }

    /// <summary>
    /// Re-subscribes after a disable only while contact is still announced; the actions' enabled
    /// state is left as it was.
    /// </summary>
    private void OnEnable()
    {
        if (_contactAnnounced) SubscribeActions();
    }

    private void OnDisable()
    {
        // Only the handlers are removed; the actions stay enabled and the contact count and state
        // are kept.
        UnsubscribeActions();
    }

    private void OnCollisionEnter(Collision other)
    {
        // Only one of the collision and trigger paths is active, chosen by useTrigger, so one
        // contact is not counted twice.
        if (useTrigger) return;
        if (!IsTarget(other.collider)) return;
        TryEnter();
    }

    private void OnCollisionExit(Collision other)
    {
        if (useTrigger) return;
        if (!IsTarget(other.collider)) return;
        TryExit();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!useTrigger) return;
        if (!IsTarget(other)) return;
        TryEnter();
    }

    private void OnTriggerExit(Collider other)
    {
        if (!useTrigger) return;
        if (!IsTarget(other)) return;
        TryExit();
    }

    private bool IsTarget(Collider other)
    {
        // A required collider overrides the tag and layer filters; when both tag and layer are
        // set, both must pass.
        if (other == null) return false;

        // コライダー指定
        if (requiredOtherCollider != null)
            return other == requiredOtherCollider;

        // Tag指定
        if (!string.IsNullOrEmpty(requiredOtherTag) && !other.CompareTag(requiredOtherTag))
            return false;

        // Layer指定
        if (requiredOtherLayers != 0)
        {
            // For layer 8 the bit is 1 << 8 = 256, which must also be set in the mask.
            int otherLayer = 1 << other.gameObject.layer;
            if ((requiredOtherLayers.value & otherLayer) == 0)
                return false;
        }

        // Reached when no filter is set or all set filters pass, so with no settings every
        // collider counts.
        return true;
    }

    private void TryEnter()
    {
        // The count is raised before the cooldown check so a contact arriving during the cooldown
        // still pairs with its exit.
        _contactCount++;
        if (!_contactAnnounced)
        {
            float now = Time.time;
            // When the cooldown blocks an enter, the count is kept and the enter is retried from
            // Update once the cooldown has passed.
            if (now - _lastEnterTime < cooldown) return;
            _lastEnterTime = now;
            _contactAnnounced = true;

            if (debugLog) Debug.Log("[ColliderContactModeController] 接触開始", this);
            // Enter events fire before the mode reset, so onWeakModeEvents follows them on every
            // new contact.
            onContactEnterEvents?.Invoke();

            // モードの初期化
            SetWeakMode();

            // アクション購読
            SubscribeActions();

            // 必要に応じてEnable
            if (enableActionsWhileContact)
                EnableActions(true);
        }
    }

    private void TryExit()
    {
        // The guard keeps the count from going below zero when an exit arrives without a counted
        // enter.
        if (_contactCount > 0)
            _contactCount--;

        if (_contactCount == 0 && _contactAnnounced)
        {
            float now = Time.time;
            // When the cooldown blocks an exit, it is retried from Update once the cooldown has
            // passed.
            if (now - _lastExitTime < cooldown) return;
            _lastExitTime = now;
            _contactAnnounced = false;

            if (debugLog) Debug.Log("[ColliderContactModeController] 接触終了", this);
            // The mode is reset to Weak here too, so onWeakModeEvents also fires when contact
            // ends.
            onContactExitEvents?.Invoke();

            // モードの解除
            SetWeakMode();

            // アクション購読解除
            UnsubscribeActions();

            // 自身でEnableしていた場合のみDisable
            if (_actionsEnabledByMe)
                EnableActions(false);
        }
    }

    private void SubscribeActions()
    {
        if (_isSubscribed) return;
        foreach (var actionRef in modeToggleActions)
        {
            // Null references and references without an action are skipped here and in the other
            // loops.
            if (actionRef == null || actionRef.action == null) continue;
            actionRef.action.performed += OnModeTogglePerformed;
        }
        _isSubscribed = true;
    }

    private void UnsubscribeActions()
    {
        if (!_isSubscribed) return;
        foreach (var actionRef in modeToggleActions)
        {
            if (actionRef == null || actionRef.action == null) continue;
            actionRef.action.performed -= OnModeTogglePerformed;
        }
        _isSubscribed = false;
    }

    private void EnableActions(bool enable)
    {
        _actionsEnabledByMe = enable;

        foreach (var actionRef in modeToggleActions)
        {
            if (actionRef == null || actionRef.action == null) continue;

            if (enable)
            {
                if (!actionRef.action.enabled)
                    actionRef.action.Enable();
            }
            else
            {
                if (actionRef.action.enabled)
                    actionRef.action.Disable();
            }
        }
    }

    private void OnModeTogglePerformed(InputAction.CallbackContext ctx)
    {
        ToggleMode();
    }

    public void ToggleMode()
    {
        // 接触中のみ有効
        if (_contactCount <= 0) return;

        if (_currentMode == Mode.Weak)
            SetStrongMode();
        else
            SetWeakMode();
    }

    /// <summary>
    /// 弱モードへ強制切替（外部用）
    /// </summary>
    public void SetWeakMode()
    {
        // Fires onWeakModeEvents even when the mode is already Weak; SetStrongMode behaves the
        // same way.
        _currentMode = Mode.Weak;
        if (debugLog) Debug.Log("[ColliderContactModeController] 弱モード適用", this);
        onWeakModeEvents?.Invoke();
    }

    /// <summary>
    /// 強モードへ強制切替（外部用）
    /// </summary>
    public void SetStrongMode()
    {
        _currentMode = Mode.Strong;
        if (debugLog) Debug.Log("[ColliderContactModeController] 強モード適用", this);
        onStrongModeEvents?.Invoke();
    }

    public Mode GetCurrentMode() => _currentMode;

    // 以降は任意のオーディオ操作（必要な場合のみ使用）
    public void SetAudioVolume(float volume)
    {
        if (audioTargets == null) return;
        for (int i = 0; i < audioTargets.Length; i++)
        {
            var audio = audioTargets[i];
            if (audio == null) continue;
            // Volume is clamped to 0–1, so 1.5 becomes 1, while pitch below is passed through
            // unchanged.
            audio.volume = Mathf.Clamp01(volume);
        }
    }

    public void SetAudioPitch(float pitch)
    {
        if (audioTargets == null) return;
        for (int i = 0; i < audioTargets.Length; i++)
        {
            var audio = audioTargets[i];
            if (audio == null) continue;
            audio.pitch = pitch;
        }
    }

    private void OnValidate()
    {
        // cooldownの整合性のみ確認
        if (cooldown < 0f) cooldown = 0f;
    }
}
