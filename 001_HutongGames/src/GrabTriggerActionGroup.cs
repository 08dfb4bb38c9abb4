/*
 * Polls a grab input and a trigger input, and fires a shared UnityEvent plus the selected group's
 * events when the trigger crosses triggerThreshold upward while grab is held. Update samples both
 * actions once per checkInterval and tracks grab press and release to arm or disarm edge
 * detection. It blocks firing until _nextAllowedTime and re-arms once the trigger falls back below
 * the threshold. While grab is held and the trigger keeps reading zero, a stuck timer grows; past
 * zeroStuckDetectTime the trigger action is re-enabled, and the first AxisControl is looked up
 * once and read directly. The public methods let UnityEvents switch groups, run recovery or change
 * thresholds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class GrabTriggerActionGroup : MonoBehaviour
{
    [Header("=== Input 設定 ===")]
    [Tooltip("掴み（Grab）ボタンの InputActionReference（0〜1のValue推奨）")]
    public InputActionReference grabAction;

    [Tooltip("トリガー（Trigger）ボタンの InputActionReference（0〜1のValue推奨）")]
    public InputActionReference triggerAction;

    [Header("=== 発火設定 ===")]
    [Range(0f, 1f)]
    [Tooltip("Triggerがこの閾値を下→上に超えた瞬間に発火")]
    public float triggerThreshold = 0.8f;

    [Range(0f, 1f)]
    [Tooltip("Grabが押下とみなされる最小値")]
    public float grabActiveThreshold = 0.5f;

    [Min(0f)]
    [Tooltip("発火後のクールタイム（秒）")]
    public float cooldownTime = 0.5f;

    [Header("=== 判定負荷（ポーリング間引き） ===")]
    [Range(0.01f, 0.5f)]
    [Tooltip("入力チェック頻度（秒）")]
    public float checkInterval = 0.05f;

    [Header("=== 0張り付き対策 ===")]
    [Tooltip("true: Triggerが0張り付きと判定したら action.Enable() を自動再適用")]
    public bool autoSoftRecover = true;

    [Tooltip("0張り付きとみなすまでの秒数（Grab継続中にTriggerが0のままこの時間を超えたら復旧試行）")]
    [Range(0.05f, 1f)]
    public float zeroStuckDetectTime = 0.25f;

    [Tooltip("true: どうしても戻らないときに外部UnityEventから RecoverHard() を呼ぶことを前提にログ案内を出す")]
    public bool allowHardRecover = true;

    [Header("=== グループ設定 ===")]
    [Tooltip("複数のイベントグループを登録（先頭がデフォルト選択）")]
    public List<TriggerGroup> triggerGroups = new List<TriggerGroup>();

    [Header("=== 単発イベント（共通発火） ===")]
    [Tooltip("毎回の発火で必ず呼ばれる共通イベント")]
    public UnityEvent onTriggered;

    [Header("=== デバッグ設定 ===")]
    [Tooltip("要点ログON/OFF")]
    public bool enableDebugLog = false;

    [Tooltip("詳細ログON/OFF（スロットリング付）")]
    public bool enableVerboseReasonLog = false;

    [Range(0.05f, 2f)]
    [Tooltip("詳細ログの最短間隔（秒）")]
    public float verboseLogInterval = 0.3f;

    [Header("=== デバッグ表示（Inspector 読み取り専用） ===")]
    [SerializeField] private string currentSelectedGroup = "未選択";
    /// <summary>
    /// These mirrors are not display only: Update uses debugGrabValue and debugTriggerValue as the
    /// current sample for every decision in the same pass, and Fire and Verbose log them.
    /// </summary>
    [SerializeField] private bool debugArmedForEdge = true;
    [SerializeField] private float debugGrabValue = 0f;
    [SerializeField] private float debugTriggerValue = 0f;
    [SerializeField] private bool debugCooldown = false;
    [SerializeField] private float debugCooldownRemain = 0f;
    [SerializeField] private bool debugTriggerZeroStuck = false;
    [SerializeField] private float debugZeroStuckTimer = 0f;
    [SerializeField] private string debugTriggerPhase = "";
    [SerializeField] private string debugTriggerActiveControl = "";
    [SerializeField] private bool debugTriggerEnabled = false;

    /// <summary>
    /// A value of -1 means no group is selected, and InvokeCurrentGroup then does nothing. Neither
    /// OnEnable nor OnDisable resets it, so a choice made by SelectGroupByName survives a disable
    /// and enable.
    /// </summary>
    private int _selectedGroupIndex = -1;
    /// <summary>
    /// True means the next sample at or above triggerThreshold fires. It is cleared after each fire
    /// and set again on grab release, on trigger drop, or when the component is enabled.
    /// </summary>
    private bool _armedForEdge = true;
    /// <summary>
    /// Time.time before which firing is blocked; 0 means no cooldown is pending.
    /// </summary>
    private float _nextAllowedTime = 0f;
    private float _lastCheckTime = 0f;
    /// <summary>
    /// Starts far in the past so the first Verbose call always passes the interval check.
    /// </summary>
    private float _lastVerboseLogTime = -999f;

    // 立ち上がり検出用：前回Grab押下状態
    private bool _prevGrabActive = false;

    // 0張り付き計測
    private float _zeroStuckTimer = 0f;

    // フォールバック：一度だけAxisControlを詰め直す
    private UnityEngine.InputSystem.Controls.AxisControl _cachedTriggerAxis;
    /// <summary>
    /// Neither enable hook resets this flag, so the fallback lookup runs at most once per component
    /// lifetime, and its result, even null, is kept.
    /// </summary>
    private bool _triedCacheAxis = false;

    /// <summary>
    /// Clearing _lastCheckTime makes the first Update after enabling sample right away, instead of
    /// waiting out a stale throttle window.
    /// </summary>
    private void OnEnable()
    {
        _armedForEdge = true;
        _nextAllowedTime = 0f;
        _lastCheckTime = 0f;
        _prevGrabActive = false;
        _zeroStuckTimer = 0f;
        debugTriggerZeroStuck = false;
        debugZeroStuckTimer = 0f;

        // 初期選択（未選択のままならtriggerGroups[0]）
        if (_selectedGroupIndex < 0 && triggerGroups != null && triggerGroups.Count > 0)
        {
            _selectedGroupIndex = 0;
            currentSelectedGroup = triggerGroups[0].groupName;
            if (enableDebugLog)
                Debug.Log($"[GrabTriggerActionGroup] 初期グループ「{currentSelectedGroup}」を選択");
        }
    }

    /// <summary>
    /// The selection and _lastCheckTime are left alone here; OnEnable sets the throttle time again.
    /// </summary>
    private void OnDisable()
    {
        _armedForEdge = true;
        _nextAllowedTime = 0f;
        _prevGrabActive = false;
        _zeroStuckTimer = 0f;
        debugTriggerZeroStuck = false;
        debugZeroStuckTimer = 0f;
    }

    private void Update()
    {
        if (!enabled) return;

        // 間引き
        if (Time.time - _lastCheckTime < checkInterval) return;
        // Time.time is scaled time, so at timeScale 0 no samples are taken. With checkInterval
        // 0.05 at 60 fps, about every third frame gets past this check.
        _lastCheckTime = Time.time;

        // A missing reference stops all detection. The throttle timestamp has already advanced by
        // this point.
        if (grabAction == null || triggerAction == null) return;

        var triggerAct = triggerAction.action;
        var grabAct = grabAction.action;

        // ReadActionFloat returns 0 for a null action, so a missing action looks like a released
        // grab and a zero trigger.
        debugGrabValue = ReadActionFloat(grabAct);
        debugTriggerValue = ReadActionFloat(triggerAct);

        if (triggerAct != null)
        {
            debugTriggerEnabled = triggerAct.enabled;
            debugTriggerPhase = triggerAct.phase.ToString();
            var ac = triggerAct.activeControl;
            debugTriggerActiveControl = (ac != null) ? ac.path : "(null)";
        }

        // The comparison includes the threshold: a grab value of exactly 0.5 with a 0.5 threshold
        // counts as pressed.
        bool grabActive = debugGrabValue >= grabActiveThreshold;

        // --- Grab の立ち上がり/立ち下がりでアーム制御 ---
        if (!grabActive && _prevGrabActive)
        {
            // 押下解除 → 再アーム
            _armedForEdge = true;
            // Releasing grab re-arms and clears the stuck state, so the next grab starts fresh.
            _zeroStuckTimer = 0f;
            debugTriggerZeroStuck = false;

            if (enableDebugLog)
                Debug.Log("[GrabTriggerActionGroup] Grab解放→リセット（次は上昇エッジ待ち）");
        }
        else if (grabActive && !_prevGrabActive)
        {
            // 押下開始：この時点のTriggerが高止まりだと発火させない
            _armedForEdge = (debugTriggerValue < triggerThreshold);
            // Example: the trigger reads 0.9 when grab starts and the threshold is 0.8, so armed
            // is false. Nothing fires until the trigger drops below 0.8 and rises again.
            _zeroStuckTimer = 0f;
            debugTriggerZeroStuck = false;

            if (enableDebugLog)
                Debug.Log($"[GrabTriggerActionGroup] Grab開始。Trigger={debugTriggerValue:F2} → armed={_armedForEdge}");
        }

        // This is stored before the early return below, so press and release are still detected
        // across samples taken while grab is up.
        _prevGrabActive = grabActive;

        // Grab未押下なら特に何もしない
        if (!grabActive)
        {
            // Refreshed even while grab is up, so the Inspector countdown and armed state stay
            // current.
            UpdateCooldownDebug();
            return;
        }

        // --- ここから：0張り付き検知 & 復旧 ---
        if (debugTriggerValue <= 0.0001f)
        {
            // The timer adds checkInterval per sample, not measured elapsed time. With 0.05 and
            // 0.25 it reaches the limit after about five consecutive zero samples.
            _zeroStuckTimer += checkInterval;
            debugZeroStuckTimer = _zeroStuckTimer;

            if (_zeroStuckTimer >= zeroStuckDetectTime)
            {
                // The flag makes the suspicion log appear once per stuck episode; recovery below
                // still runs on every stuck sample.
                if (!debugTriggerZeroStuck)
                {
                    debugTriggerZeroStuck = true;
                    if (enableDebugLog)
                        Debug.Log($"[GrabTriggerActionGroup] 0張り付き疑い（{_zeroStuckTimer:F2}s）。ソフト復旧を試行します。phase={debugTriggerPhase}, enabled={debugTriggerEnabled}, ctrl={debugTriggerActiveControl}");
                }

                // Enable is called again on every sample while the stuck state lasts. If
                // autoSoftRecover is off or the action is null, only a throttled hint is logged,
                // and only when both allowHardRecover and verbose logging are on.
                if (autoSoftRecover && triggerAct != null)
                {
                    // ① Action をもう一度 Enable（Phase をIdle→Waitingに戻す）
                    triggerAct.Enable();

                    // ② どうしても戻らないとき用のフォールバック：AxisControlを一度だけ再キャッシュ
                    if (!_triedCacheAxis)
                    {
                        // The flag is set whatever the result, so a null result is never retried.
                        _cachedTriggerAxis = TryCacheFirstAxis(triggerAct);
                        _triedCacheAxis = true;

                        if (enableDebugLog)
                            Debug.Log($"[GrabTriggerActionGroup] フォールバックAxisControlキャッシュ: {(_cachedTriggerAxis != null ? _cachedTriggerAxis.path : "(見つからず)")} ");
                    }

                    // ③ キャッシュがあれば、それを直接読んで即判定（復旧の即効性を稼ぐ）
                    if (_cachedTriggerAxis != null)
                    {
                        // Reads the control directly, bypassing the action's value. The fire
                        // conditions match the normal path: armed, at or above the threshold, and
                        // past the cooldown.
                        float raw = _cachedTriggerAxis.ReadValue();
                        if (_armedForEdge && raw >= triggerThreshold && Time.time >= _nextAllowedTime)
                        {
                            // 発火
                            Fire();
                            // Returning here skips the cooldown and re-arm logic for this sample.
                            _armedForEdge = false;
                            _zeroStuckTimer = 0f;
                            debugTriggerZeroStuck = false;

                            UpdateCooldownDebug();
                            return;
                        }
                    }
                }
                else if (allowHardRecover && enableVerboseReasonLog)
                {
                    // どうしてもならない時は「手動で復旧したい」という案内だけ
                    Verbose("0張り付き継続中。必要なら RecoverHard() をUnityEvent等から呼んでください。");
                }
            }
        }
        else
        {
            // 0以外に戻ったら張り付きタイマー解除
            if (_zeroStuckTimer > 0f)
            {
                // Any nonzero sample ends a stuck episode and restarts the count.
                _zeroStuckTimer = 0f;
                debugZeroStuckTimer = 0f;
                debugTriggerZeroStuck = false;
                if (enableDebugLog)
                    Debug.Log("[GrabTriggerActionGroup] 0張り付き解除を検知。通常判定に復帰。");
            }
        }
        // --- ここまで：0張り付き検知 & 復旧 ---

        // クールタイム中は発火しない
        if (Time.time < _nextAllowedTime)
        {
            // Arming is not updated during cooldown. If the trigger is released and pressed again
            // within the cooldown, it stays disarmed until a sample after the cooldown sees it
            // below the threshold.
            Verbose("skip: クールタイム中");
            UpdateCooldownDebug();
            return;
        }

        if (_armedForEdge)
        {
            // --- 上昇エッジ発火 ---
            if (debugTriggerValue >= triggerThreshold)
            {
                // Fire sets the cooldown. Disarming keeps a held trigger from firing again on
                // later samples.
                Fire();
                _armedForEdge = false;

                UpdateCooldownDebug();
                return;
            }

            Verbose("skip: まだ閾値未満（エッジ待ち）");
        }
        else
        {
            // A low reading re-arms only if it is not a zero reading contradicted by the cached
            // axis. Example: action 0, cached axis 0.9, threshold 0.8 gives no re-arm, because the
            // zero is treated as stuck, not released.
            if (debugTriggerValue < triggerThreshold &&
                !(debugTriggerValue <= 0.0001f && _cachedTriggerAxis != null && _cachedTriggerAxis.ReadValue() >= triggerThreshold))
            {
                // Trigger離した → 次の押し込みは必ずエッジからスタート
                _armedForEdge = true;
                Verbose("Trigger<Threshold → 再アーム");
            }
        }

        UpdateCooldownDebug();
    }

    /// <summary>
    /// The cooldown is set before the events run. The common event is invoked before the selected
    /// group's events.
    /// </summary>
    private void Fire()
    {
        // Example: at Time.time 10.0 with cooldownTime 0.5, the next fire is allowed from 10.5. A
        // cooldown of 0 leaves nothing blocked.
        _nextAllowedTime = (cooldownTime > 0f) ? Time.time + cooldownTime : 0f;

        // 共通イベント
        onTriggered?.Invoke();

        // 選択グループのイベント群
        InvokeCurrentGroup();

        if (enableDebugLog)
            Debug.Log($"[GrabTriggerActionGroup] 発火: {currentSelectedGroup} (Grab={debugGrabValue:F2}, Trigger={debugTriggerValue:F2})");
    }

    private void UpdateCooldownDebug()
    {
        debugCooldown = Time.time < _nextAllowedTime;
        // Example: _nextAllowedTime 10.5 at Time.time 10.2 shows 0.3 seconds remaining.
        debugCooldownRemain = debugCooldown ? (_nextAllowedTime - Time.time) : 0f;
        debugArmedForEdge = _armedForEdge;
    }

    // --- Input helpers ---

    private static float ReadActionFloat(InputAction action)
    {
        if (action == null) return 0f;
        return action.ReadValue<float>();
    }

    /// <summary>
    /// Action に紐づく最初の AxisControl を返す（見つからなければ null）
    /// 0張り付きのフォールバック用。
    /// </summary>
    private UnityEngine.InputSystem.Controls.AxisControl TryCacheFirstAxis(InputAction action)
    {
        // Returns the first match in the action's control order. In the Input System,
        // ButtonControl derives from AxisControl, so a button control can also be returned.
        if (action == null) return null;

        // action.controls は ReadOnlyArray<InputControl>
        foreach (var c in action.controls)
        {
            if (c is UnityEngine.InputSystem.Controls.AxisControl ac)
                return ac;
        }
        return null;
    }

    // --- Group helpers ---

    private void InvokeCurrentGroup()
    {
        // The bounds check also covers a list that shrank after a group was selected. Null entries
        // in events are skipped, and events run in list order.
        if (_selectedGroupIndex < 0 || _selectedGroupIndex >= triggerGroups.Count) return;
        var group = triggerGroups[_selectedGroupIndex];
        for (int i = 0; i < group.events.Count; i++)
            group.events[i]?.Invoke();
    }

    /// <summary>
    /// Names are compared exactly; with duplicate names the lowest index wins.
    /// </summary>
    private int FindGroupIndexByName(string name)
    {
        for (int i = 0; i < triggerGroups.Count; i++)
            if (triggerGroups[i].groupName == name) return i;
        return -1;
    }

    // --- Logging ---

    private void Verbose(string reason)
    {
        // All reasons share one timestamp, so a different reason logged within the interval is
        // dropped.
        if (!enableVerboseReasonLog) return;
        float now = Time.time;
        if (now - _lastVerboseLogTime < verboseLogInterval) return;
        _lastVerboseLogTime = now;

        Debug.Log("[GrabTriggerActionGroup] " + reason +
                  " | " + $"Grab={debugGrabValue:F2}(th={grabActiveThreshold:F2}) Trigger={debugTriggerValue:F2}(th={triggerThreshold:F2}) " +
                  $"armed={_armedForEdge}, cooldown={(Time.time < _nextAllowedTime)}, zeroStuck={debugTriggerZeroStuck}({debugZeroStuckTimer:F2}s), " +
                  $"trigPhase={debugTriggerPhase}, trigEnabled={debugTriggerEnabled}, ctrl={debugTriggerActiveControl}, selGroup={currentSelectedGroup}");
    }

    // --- Public API (UnityEvents から呼ぶ想定) ---

    /// <summary>グループ名でグループを切り替える（UnityEventのSelectボタンなどから）</summary>
    public void SelectGroupByName(string groupName)
    {
        // A selection requested while the component is disabled is rejected, not queued.
        if (!enabled)
        {
            if (enableDebugLog)
                Debug.LogWarning($"[GrabTriggerActionGroup] disabled中のため、SelectGroupByName(\"{groupName}\")は無効です。");
            return;
        }

        int idx = FindGroupIndexByName(groupName);
        if (idx >= 0)
        {
            _selectedGroupIndex = idx;
            currentSelectedGroup = triggerGroups[idx].groupName;
            if (enableDebugLog)
                Debug.Log($"[GrabTriggerActionGroup] グループ変更: {currentSelectedGroup}");
        }
        else
        {
            if (enableDebugLog)
                Debug.LogWarning($"[GrabTriggerActionGroup] グループ「{groupName}」が見つかりません。");
        }
    }

    /// <summary>0張り付き対策（Action Enableのみ）を外部から明示的に呼ぶ</summary>
    public void RecoverSoft()
    {
        // This runs regardless of enabled or allowHardRecover, and does not touch the stuck timer.
        if (triggerAction != null && triggerAction.action != null)
        {
            triggerAction.action.Enable();
            if (enableDebugLog)
                Debug.Log("[GrabTriggerActionGroup] RecoverSoft: triggerAction.Enable() を適用");
        }
    }

    /// <summary>0張り付き対策（ActionMap.Enableも含む）を外部から明示的に呼ぶ</summary>
    public void RecoverHard()
    {
        // The map is enabled only when it is disabled, but the log line is written either way.
        if (!allowHardRecover) return;

        var act = (triggerAction != null) ? triggerAction.action : null;
        var map = act?.actionMap;

        if (map != null)
        {
            // Mapが無効だとEnableしても更新が来ないケースのフォールバック
            if (!map.enabled)
                map.Enable();

            if (enableDebugLog)
                Debug.Log("[GrabTriggerActionGroup] RecoverHard: ActionMap.Enable() を適用");
        }
    }

    // --- Inspector操作用のパブリックメソッド ---

    public void EnableDebugLog(bool value) => enableDebugLog = value;
    public void EnableVerboseLog(bool value) => enableVerboseReasonLog = value;

    /// <summary>
    /// Clamping keeps values set from code within the same 0 to 1 range that the Range attribute
    /// enforces only in the Inspector.
    /// </summary>
    public void SetThreshold(float value) => triggerThreshold = Mathf.Clamp01(value);
    public void SetGrabActiveThreshold(float value) => grabActiveThreshold = Mathf.Clamp01(value);
    public void SetCooldown(float value) => cooldownTime = Mathf.Max(0f, value);

    /// <summary>
    /// Returns the placeholder text until a group is selected.
    /// </summary>
    public string GetCurrentGroupName() => currentSelectedGroup;

    /// <summary>
    /// SelectGroupByName matches groupName, and InvokeCurrentGroup invokes events in list order.
    /// </summary>
    [System.Serializable]
    public class TriggerGroup
    {
        [Tooltip("グループ名（例：A / B / C など）")]
        public string groupName = "A";

        [Tooltip("このグループで実行するイベント群")]
        public List<UnityEvent> events = new List<UnityEvent>();
    }
}
