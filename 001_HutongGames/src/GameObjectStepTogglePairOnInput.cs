/*
 * Advances two ordered lists of scene objects in step with a button: each accepted press
 * deactivates the next object of the A list and activates the next object of the B list, and each
 * list keeps its own cursor and completion flag. Presses arrive from an Input System action's
 * performed callback or from TriggerByEvent. Both paths go through HandlePressed, which checks the
 * optional trigger-area gate and the stop settings, steps A then B, recomputes completion and
 * plays a sound if anything changed. The Find methods choose the next slot, the UpdateNext methods
 * move a cursor past slots that would do nothing, and the IsCompleted methods decide when a list
 * is exhausted. Trigger enter and exit callbacks keep a counter of overlapping allowed area
 * colliders, and that counter drives the area gate.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

/// <summary>
/// Unity Input System のボタン入力に応じて、
/// A（指定オブジェクト列）の SetActive(false) と
/// B（指定オブジェクト列）の SetActive(true) を
/// それぞれ「順番に」1つずつ進行して実行するスクリプト。
///
/// 使い方:
/// 1) 空のオブジェクトにアタッチ
/// 2) disableTargets/enableTargets にシーン上のオブジェクトを登録（順番どおり）
/// 3) inputActionRef に Performed でイベントを出す Action を割り当て（例: "Select" / "Attack"）
///
/// 例：
/// - 1回目の入力で、Aの1番目がOFF、Bの1番目がONになる
/// - 以後の入力で 2番目同士、3番目同士 … と進む
/// - どちらかの列が終端に到達したら、その列は以後無視（もう一方は継続）
///
/// 追加機能:
/// - 「エリア制限」：指定エリアのトリガー内にいる間だけ入力に反応（_isInsideArea を判定）
///   * どちらか一方に Rigidbody が必要（Kinematic Rigidbody 推奨：物理の余計な挙動回避）
///   * エリア側に Trigger Collider（isTrigger = true）
///   * エリアの指定は以下どれか（複数指定OK）:
///       - allowedAreaTriggers（Colliderを直接指定）
///       - allowedAreaRoots（親Transformを指定：子孫の任意Colliderを許可）
///       - areaTag（タグ指定：OnTriggerEnter/Exitのotherがタグに一致する場合も許可）
///   * 入力 performed 時に _isInsideArea が false なら無視
///
/// セットアップ（エリア制限を使う場合）:
/// - 反応させたいエリア（Trigger Collider付き）を用意
/// - このスクリプト側で allowedAreaTriggers / allowedAreaRoots / areaTag のどれかを設定
/// - restrictByAreaTrigger を ON
/// </summary>
[AddComponentMenu("VR/Utility/GameObject Step Toggle Pair On Input")]
public sealed class GameObjectStepTogglePairOnInput : MonoBehaviour
{
    #region Inspector

    [Header("【入力設定】")]
    [Tooltip("実行時に自動で Action を Enable します。すでに別所で Enable 済みならOFFでもOK。")]
    [SerializeField] private bool autoEnableAction = true;

    [Tooltip("Unity Input System の InputActionReference（例：ボタン/トリガー）。performedで反応します。")]
    [SerializeField] private InputActionReference inputActionRef;

    [Header("【順番にOFFにする対象（A）】")]
    [Tooltip("左から順に1つずつ SetActive(false) にします。nullはスキップ。")]
    [SerializeField] private GameObject[] disableTargets;

    [Tooltip("すでに非アクティブな要素はスキップ（true）／順番は消費するがOFFは発生しない（false）")]
    [SerializeField] private bool skipAlreadyInactiveForDisable = true;

    [Tooltip("A（OFF列）が最後まで到達したら入力を無視（true）／Aは完了でもB（ON列）の処理は継続（false）")]
    [SerializeField] private bool stopWhenDisableCompleted = false;

    [Header("【順番にONにする対象（B）】")]
    [Tooltip("左から順に1つずつ SetActive(true) にします。nullはスキップ。")]
    [SerializeField] private GameObject[] enableTargets;

    [Tooltip("すでにアクティブな要素はスキップ（true）／順番は消費するがONは発生しない（false）")]
    [SerializeField] private bool skipAlreadyActiveForEnable = true;

    [Tooltip("B（ON列）が最後まで到達したら入力を無視（true）／Bは完了でもA（OFF列）の処理は継続（false）")]
    [SerializeField] private bool stopWhenEnableCompleted = false;

    [Header("【完了時の挙動】")]
    [Tooltip("AとBの両方が完了したら以降の入力を全て無視します。")]
    [SerializeField] private bool stopWhenBothCompleted = true;

    [Header("【サウンド（SE）】")]
    [Tooltip("SEを再生するAudioSource。未指定なら本オブジェクトに自動付与します（2D化）。")]
    [SerializeField] private AudioSource audioSource;

    [SerializeField, Range(0f, 1f)] private float seVolume = 1f;

    [Tooltip("1回の押下でステップが進んだ時にSEを鳴らします。")]
    [SerializeField] private bool playSeOnStep = true;

    [Tooltip("押下時に再生するSEクリップ。")]
    [SerializeField] private AudioClip seClip;

    [Header("【エリア制限（対象側にアタッチ）】")]
    [Tooltip("ONの時、『指定エリアのトリガー内にいる間だけ』入力に反応します。")]
    [SerializeField] private bool restrictByAreaTrigger = false;
    [Tooltip("特定のトリガーColliderを直接指定（複数可）。一致したものが相手の時だけ有効。")]
    [SerializeField] private Collider[] allowedAreaTriggers;
    [Tooltip("エリアのルートTransform（子孫の任意のColliderと当たれば有効）。複数可。")]
    [SerializeField] private Transform[] allowedAreaRoots;
    [Tooltip("タグでエリアを判定したい場合に設定（上2つが未マッチ時に使用）。")]
    [SerializeField] private string areaTag = "";

    [Header("【デバッグ】")]
    [Tooltip("デバッグログ出力（軽量）。ビルド前はOFF推奨。")]
    [SerializeField] private bool enableDebugLog = false;

    [Header("【イベント（外部連携用）】")]
    public UnityEvent onPressed;
    public UnityEvent onDisableStep;
    public UnityEvent onEnableStep;
    public UnityEvent onDisableCompleted;
    public UnityEvent onEnableCompleted;
    public UnityEvent onBothCompleted;
    public UnityEvent onAreaEnter;
    public UnityEvent onAreaExit;

    #endregion

    #region Private Fields

    /// <summary>
    /// Cursor into disableTargets for the next press; it runs from 0 up to the array length, and
    /// the length means no slot is left.
    /// </summary>
    private int _nextDisableIndex = 0;
    /// <summary>
    /// Cursor into enableTargets, with the same 0..length range as the A cursor.
    /// </summary>
    private int _nextEnableIndex = 0;
    /// <summary>
    /// Cleared by the reset methods, set when a list runs out, and overwritten by
    /// RefreshIndicesAndFlags with a fresh IsDisableCompleted/IsEnableCompleted result.
    /// </summary>
    private bool _disableCompleted = false;
    private bool _enableCompleted = false;
    /// <summary>
    /// Resolved from inputActionRef once in Awake; when it is null, SubscribeInput only logs and
    /// returns, so presses can arrive only through TriggerByEvent.
    /// </summary>
    private InputAction _cachedAction;

    // エリア内カウンタ
    private int _insideCounter = 0;

    // エリア内フラグ
    private bool _isInsideArea = false;

    // 警告抑止
    private bool _warnedAreaFilterMissing = false;

    #endregion

    #region Unity Messages

    private void Awake()
    {
        // Falls back first to an AudioSource already on this object; only a newly added one is
        // forced fully 2D, and an existing one keeps its spatialBlend.
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
                audioSource.spatialBlend = 0f; // 2D
            }
        }

        if (inputActionRef != null)
        {
            _cachedAction = inputActionRef.action;
        }

        // 対象側のRigidbody不足を可視化（Trigger系は片側に無いとコールバック無し）
        if (restrictByAreaTrigger && GetComponent<Rigidbody>() == null && enableDebugLog)
        {
            Debug.Log("[GameObjectStepTogglePairOnInput] エリア制限ON：対象側にRigidbodyが無い場合、トリガーイベントが来ない構成があります（片側にRigidbody必須）。");
        }
    }

    private void OnEnable()
    {
        // OnEnable re-subscribes and recomputes the flags but does not reset the cursors, so
        // disabling and re-enabling the component keeps the progress made so far.
        SubscribeInput(true);
        RefreshIndicesAndFlags();
    }

    private void OnDisable()
    {
        SubscribeInput(false);
        // Area state is dropped on disable, so after re-enabling, the gate treats this object as
        // outside until a new allowed OnTriggerEnter is counted.
        _insideCounter = 0;
        _isInsideArea = false;
    }

    #endregion

    #region Input Handling

    private void SubscribeInput(bool subscribe)
    {
        if (_cachedAction == null)
        {
            if (enableDebugLog) Debug.Log("[GameObjectStepTogglePairOnInput] InputActionReferenceが未設定です。");
            return;
        }

        if (subscribe)
        {
            // The action is enabled here only when autoEnableAction is on and the action is not
            // already enabled; unsubscribing below removes the handler but leaves the action
            // enabled.
            if (autoEnableAction && !_cachedAction.enabled) _cachedAction.Enable();
            _cachedAction.performed += OnActionPerformed;
        }
        else
        {
            _cachedAction.performed -= OnActionPerformed;
        }
    }

    private void OnActionPerformed(InputAction.CallbackContext ctx)
    {
        HandlePressed();
    }

    /// <summary>
    /// Public entry point for UnityEvents or other scripts; it passes the same area gate and stop
    /// checks as a button press.
    /// </summary>
    public void TriggerByEvent()
    {
        HandlePressed();
    }

    /// <summary>
    /// Rewinds both lists to the start and recomputes their flags without raising completion
    /// events; with the skip options on, each cursor then jumps to the first slot that would change
    /// something.
    /// </summary>
    public void ResetSequence()
    {
        _nextDisableIndex = 0;
        _nextEnableIndex = 0;
        _disableCompleted = false;
        _enableCompleted = false;

        RefreshIndicesAndFlags();

        if (enableDebugLog) Debug.Log("[GameObjectStepTogglePairOnInput] シーケンスをリセットしました。");
    }

    /// <summary>
    /// Rewinds only the A list; UpdateCompletedFlags runs with A events off, so an A list that is
    /// complete straight away (empty, or no active object left) is flagged without
    /// onDisableCompleted, while B may still raise onEnableCompleted and onBothCompleted may fire.
    /// </summary>
    public void ResetDisableSequence()
    {
        _nextDisableIndex = 0;
        _disableCompleted = false;

        UpdateNextDisableIndexIfNeeded();
        UpdateCompletedFlags(fireEventsForA: false, fireEventsForB: true);

        if (enableDebugLog) Debug.Log("[GameObjectStepTogglePairOnInput] OFF列のみリセットしました。");
    }

    /// <summary>
    /// Mirror of ResetDisableSequence for the B list: B's completion event is suppressed and A's is
    /// allowed.
    /// </summary>
    public void ResetEnableSequence()
    {
        _nextEnableIndex = 0;
        _enableCompleted = false;

        UpdateNextEnableIndexIfNeeded();
        UpdateCompletedFlags(fireEventsForA: true, fireEventsForB: false);

        if (enableDebugLog) Debug.Log("[GameObjectStepTogglePairOnInput] ON列のみリセットしました。");
    }

    #endregion

    #region Core Logic

    /// <summary>
    /// The gates run in order: area check first, then onPressed, then the completion stop rules, so
    /// onPressed is raised even for presses that the stop rules then ignore.
    /// </summary>
    private void HandlePressed()
    {
        if (restrictByAreaTrigger && !_isInsideArea)
        {
            if (enableDebugLog) Debug.Log("[GameObjectStepTogglePairOnInput] エリア外のため入力を無視します。");
            return;
        }

        onPressed?.Invoke();

        // Set only when an object's active state actually changed; a consumed slot whose object
        // was already in the target state leaves it false, and no sound plays.
        bool didAction = false;

        // With stopWhenBothCompleted off, presses after both lists are done still reach
        // UpdateCompletedFlags, which raises onBothCompleted again on each press.
        if (_disableCompleted && _enableCompleted && stopWhenBothCompleted)
        {
            if (enableDebugLog) Debug.Log("[GameObjectStepTogglePairOnInput] A/Bともに完了。入力を無視します。");
            return;
        }

        // Input is ignored once a completed list has its own stop flag set. Otherwise both lists
        // step; a completed list simply returns false from its Try method.
        if ((_disableCompleted && stopWhenDisableCompleted) || (_enableCompleted && stopWhenEnableCompleted))
        {
            if (enableDebugLog) Debug.Log("[GameObjectStepTogglePairOnInput] 完了した列の停止設定により入力を無視します。");
            return;
        }

        if (!(_disableCompleted && stopWhenDisableCompleted))
        {
            // A is always stepped before B within one press, so onDisableStep listeners run before
            // onEnableStep listeners.
            if (TryDisableNext()) didAction = true;
        }

        if (!(_enableCompleted && stopWhenEnableCompleted))
        {
            if (TryEnableNext()) didAction = true;
        }

        // Completion is recomputed after both steps, so a list that ran out on this press raises
        // its completion event on this same press.
        UpdateCompletedFlags(fireEventsForA: true, fireEventsForB: true);

        if (didAction && playSeOnStep)
        {
            PlaySE();
        }
    }

    /// <summary>
    /// Performs one A step: it finds the next slot from the cursor, turns that object off if it is
    /// active, moves the cursor past it and returns whether anything was switched off. Example with
    /// skipping on and [X active, null, Y inactive, Z active]: press 1 turns X off and the cursor
    /// jumps from 1 past the null and Y to 3; press 2 turns Z off and the cursor becomes 4, the
    /// array length, so the list is complete.
    /// </summary>
    private bool TryDisableNext()
    {
        if (_disableCompleted) return false;

        if (disableTargets == null || disableTargets.Length == 0)
        {
            // An empty or unassigned list is marked complete on the first press and never acts.
            _disableCompleted = true;
            return false;
        }

        int index = FindNextIndexForDisable(_nextDisableIndex);
        if (index < 0)
        {
            _disableCompleted = true;
            return false;
        }

        var go = disableTargets[index];
        bool acted = false;

        if (go != null)
        {
            if (go.activeSelf)
            {
                go.SetActive(false);
                acted = true;
                if (enableDebugLog) Debug.Log($"[GameObjectStepTogglePairOnInput] OFF(A): {go.name} (Index {index})");
                onDisableStep?.Invoke();
            }
            else
            {
                // With skipping off, an already inactive object still uses up its slot, so that
                // press does nothing for A.
                if (!skipAlreadyInactiveForDisable && enableDebugLog)
                    Debug.Log($"[GameObjectStepTogglePairOnInput] Aの順番消費（既にOFF） Index {index}");
            }
        }

        // The cursor moves past the consumed slot before UpdateNextDisableIndexIfNeeded runs, so
        // the same slot is never chosen twice in a row.
        _nextDisableIndex = index + 1;
        UpdateNextDisableIndexIfNeeded();

        return acted;
    }

    /// <summary>
    /// Returns the first slot at or after startIndex that a press should use, or -1 if there is
    /// none. Null entries are always passed over, and with skipping on, inactive objects are passed
    /// over too; with skipping off, [X inactive, null, Y] searched from 1 returns 2.
    /// </summary>
    private int FindNextIndexForDisable(int startIndex)
    {
        if (disableTargets == null) return -1;
        int length = disableTargets.Length;

        for (int i = startIndex; i < length; i++)
        {
            var go = disableTargets[i];
            if (go == null) continue;

            if (skipAlreadyInactiveForDisable)
            {
                if (go.activeSelf) return i;
            }
            else
            {
                return i;
            }
        }
        return -1;
    }

    private void UpdateNextDisableIndexIfNeeded()
    {
        // With skipping off, the cursor only moves in TryDisableNext, one slot per press.
        if (!skipAlreadyInactiveForDisable) return;

        int candidate = FindNextIndexForDisable(_nextDisableIndex);
        if (candidate >= 0)
        {
            _nextDisableIndex = candidate;
        }
        else
        {
            // When nothing is left to turn off, the cursor is parked at the array length, which
            // IsDisableCompleted reads as finished.
            _nextDisableIndex = (disableTargets != null) ? disableTargets.Length : 0;
        }
    }

    /// <summary>
    /// Mirror of TryDisableNext for the B list: it turns the next inactive object on and returns
    /// whether any object was switched on.
    /// </summary>
    private bool TryEnableNext()
    {
        if (_enableCompleted) return false;

        if (enableTargets == null || enableTargets.Length == 0)
        {
            _enableCompleted = true;
            return false;
        }

        int index = FindNextIndexForEnable(_nextEnableIndex);
        if (index < 0)
        {
            _enableCompleted = true;
            return false;
        }

        var go = enableTargets[index];
        bool acted = false;

        if (go != null)
        {
            if (!go.activeSelf)
            {
                go.SetActive(true);
                acted = true;
                if (enableDebugLog) Debug.Log($"[GameObjectStepTogglePairOnInput] ON(B): {go.name} (Index {index})");
                onEnableStep?.Invoke();
            }
            else
            {
                if (!skipAlreadyActiveForEnable && enableDebugLog)
                    Debug.Log($"[GameObjectStepTogglePairOnInput] Bの順番消費（既にON） Index {index}");
            }
        }

        _nextEnableIndex = index + 1;
        UpdateNextEnableIndexIfNeeded();

        return acted;
    }

    /// <summary>
    /// Mirror of FindNextIndexForDisable: it skips nulls, and with skipAlreadyActiveForEnable on it
    /// also skips objects that are already active.
    /// </summary>
    private int FindNextIndexForEnable(int startIndex)
    {
        if (enableTargets == null) return -1;
        int length = enableTargets.Length;

        for (int i = startIndex; i < length; i++)
        {
            var go = enableTargets[i];
            if (go == null) continue;

            if (skipAlreadyActiveForEnable)
            {
                if (!go.activeSelf) return i;
            }
            else
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Same cursor advance as the A list; with skipping off, the cursor is left where TryEnableNext
    /// put it.
    /// </summary>
    private void UpdateNextEnableIndexIfNeeded()
    {
        if (!skipAlreadyActiveForEnable) return;

        int candidate = FindNextIndexForEnable(_nextEnableIndex);
        if (candidate >= 0)
        {
            _nextEnableIndex = candidate;
        }
        else
        {
            _nextEnableIndex = (enableTargets != null) ? enableTargets.Length : 0;
        }
    }

    /// <summary>
    /// Raises a list's completion event only on its false-to-true transition, and only when that
    /// list's fire flag is set; a flag that is already true, for instance because a Try method set
    /// it, raises nothing here. onBothCompleted is not edge-triggered: it fires on every call while
    /// both flags are true.
    /// </summary>
    private void UpdateCompletedFlags(bool fireEventsForA, bool fireEventsForB)
    {
        bool disableFinished = IsDisableCompleted();
        bool enableFinished = IsEnableCompleted();

        if (disableFinished && !_disableCompleted)
        {
            _disableCompleted = true;
            if (fireEventsForA) onDisableCompleted?.Invoke();
        }

        if (enableFinished && !_enableCompleted)
        {
            _enableCompleted = true;
            if (fireEventsForB) onEnableCompleted?.Invoke();
        }

        if (_disableCompleted && _enableCompleted)
        {
            onBothCompleted?.Invoke();
        }
    }

    /// <summary>
    /// A is finished when the list is empty, when the cursor is at or past the end, or, with
    /// skipping on, when no active object remains from the cursor onward; with skipping off,
    /// remaining slots count even if their objects are already inactive.
    /// </summary>
    private bool IsDisableCompleted()
    {
        if (disableTargets == null || disableTargets.Length == 0) return true;
        if (_nextDisableIndex >= disableTargets.Length) return true;

        if (skipAlreadyInactiveForDisable && FindNextIndexForDisable(_nextDisableIndex) < 0)
            return true;

        return false;
    }

    /// <summary>
    /// Same three tests for the B list; the skip case here is that no inactive object remains.
    /// </summary>
    private bool IsEnableCompleted()
    {
        if (enableTargets == null || enableTargets.Length == 0) return true;
        if (_nextEnableIndex >= enableTargets.Length) return true;

        if (skipAlreadyActiveForEnable && FindNextIndexForEnable(_nextEnableIndex) < 0)
            return true;

        return false;
    }

    /// <summary>
    /// Used on enable and after a full reset: objects may have changed state in the meantime, so
    /// the cursors are re-advanced and the flags are overwritten directly, with no events raised.
    /// </summary>
    private void RefreshIndicesAndFlags()
    {
        UpdateNextDisableIndexIfNeeded();
        UpdateNextEnableIndexIfNeeded();

        _disableCompleted = IsDisableCompleted();
        _enableCompleted = IsEnableCompleted();
    }

    private void PlaySE()
    {
        if (audioSource == null || seClip == null) return;
        // PlayOneShot lets sounds from rapid presses overlap instead of cutting each other off,
        // and seVolume scales each one.
        audioSource.PlayOneShot(seClip, seVolume);
    }
    #endregion

    #region Area Restriction (Trigger)
    /// <summary>
    /// Triggers are ignored entirely while restrictByAreaTrigger is off, so turning the option on
    /// at runtime while already inside leaves the gate closed until the next allowed enter.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (!restrictByAreaTrigger) return;
        if (IsAllowedArea(other))
        {
            _insideCounter++;
            // The counter lets several overlapping allowed colliders act as one area: the gate
            // opens and onAreaEnter fires only for the first. For example, entering two touching
            // zones gives counts 1 then 2 with a single enter event.
            if (_insideCounter == 1)
            {
                _isInsideArea = true;
                onAreaEnter?.Invoke();
                if (enableDebugLog) Debug.Log("[GameObjectStepTogglePairOnInput] エリアIN");
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!restrictByAreaTrigger) return;
        if (IsAllowedArea(other))
        {
            _insideCounter--;
            // Clamped at zero because an exit can arrive without a counted enter, for example
            // after OnDisable reset the counter; onAreaExit fires only if the gate was open.
            if (_insideCounter <= 0)
            {
                _insideCounter = 0;
                if (_isInsideArea)
                {
                    _isInsideArea = false;
                    onAreaExit?.Invoke();
                    if (enableDebugLog) Debug.Log("[GameObjectStepTogglePairOnInput] エリアOUT");
                }
            }
        }
    }

    // エリアの判定は Collider。Trigger は isTrigger=true のColliderを指定推奨（エリア側）。
    // どちらか一方にRigidbodyが必要。Kinematic推奨（物理の余計な反応回避）。
    private bool IsAllowedArea(Collider other)
    {
        // hasFilter only feeds the one-time warning below; it does not change the result, which is
        // false whenever no check matches.
        bool hasFilter =
            (allowedAreaTriggers != null && allowedAreaTriggers.Length > 0) ||
            (allowedAreaRoots != null && allowedAreaRoots.Length > 0) ||
            !string.IsNullOrEmpty(areaTag);

        // 1) 明示Collider一致
        if (allowedAreaTriggers != null)
        {
            for (int i = 0; i < allowedAreaTriggers.Length; i++)
            {
                var c = allowedAreaTriggers[i];
                if (c != null && other == c) return true;
            }
        }

        // 2) 親子（子孫のColliderか） / なお、エリアのルートTransformを指定可能（エリア＝親で囲んで子に複数Collider持たせるケース）
        if (allowedAreaRoots != null)
        {
            for (int i = 0; i < allowedAreaRoots.Length; i++)
            {
                var root = allowedAreaRoots[i];
                if (root == null) continue;
                // Walks from the other collider's own transform up through its parents, so a root
                // matches itself and every descendant. For a collider at Area/Zone/Box with root
                // Area, the walk visits Box, then Zone, then Area, and matches.
                for (Transform t = other.transform; t != null; t = t.parent)
                {
                    if (t == root) return true;
                }
            }
        }

        // 3) タグ一致
        if (!string.IsNullOrEmpty(areaTag))
        {
            // The tag is checked last, and only against the other collider's own GameObject, not
            // its parents.
            if (other.CompareTag(areaTag)) return true;
        }

        // The warning is logged at most once per component instance, and only with debug logging
        // on.
        if (!hasFilter && enableDebugLog && !_warnedAreaFilterMissing)
        {
            _warnedAreaFilterMissing = true;
            Debug.Log("[GameObjectStepTogglePairOnInput] エリア制限ONですが、allowedAreaTriggers/allowedAreaRoots/areaTagのいずれも未設定です。いずれかを設定してください。");
        }

        return false;
    }
#endregion
}
