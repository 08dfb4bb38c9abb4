/*
 * Watches groups of Input System actions and invokes a group's UnityEvent when any action in it
 * reaches the group's chosen phase. Awake builds a map from each action to the indices of the
 * groups that list it. OnEnable attaches started, performed and canceled handlers to each mapped
 * action, and OnDisable removes them. Each callback looks up the action's groups, keeps those
 * whose triggerPhase matches, and passes them to TriggerGroup, which checks triggerOnce and a
 * Time.time cooldown before invoking. The public methods find groups by name or index to fire
 * them, change their settings, reset their state or read the remaining cooldown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

/// <summary>
/// 複数の InputActionReference を1つのまとまり(Group)として監視し、
/// Group内の「どれか1つでも発火したタイミング」で UnityEvent を実行するルーター。
/// ・InspectorでGroup配列を定義
/// ・Started / Performed / Canceled のどのフェーズを拾うか選択
/// ・グループ単位 triggerOnce & cooldown
/// ・OnDisable / OnDestroy で購読解除
/// ・デバッグログのON/OFFトグル（初期OFF）
/// </summary>
[AddComponentMenu("Input/Helpers/Input Action Group Event Router")]
public class InputActionGroupEventRouter : MonoBehaviour
{
    // ===== Data Model =====

    [Serializable]
    public enum TriggerPhase
    {
        Started,   // InputAction.started
        Performed, // InputAction.performed
        Canceled   // InputAction.canceled
    }

    [Serializable]
    public sealed class ActionGroup
    {
        [Tooltip("識別のためのグループ名（任意）")]
        public string groupName = "Group";

        [Tooltip("このグループに属する InputActionReference 群")]
        public InputActionReference[] inputActions = Array.Empty<InputActionReference>();

        [Tooltip("どのフェーズで反応させるか（通常は Performed 推奨）")]
        public TriggerPhase triggerPhase = TriggerPhase.Performed;

        [Tooltip("一度発火したら以降は無効にする（Reset系メソッドで復帰可能）")]
        public bool triggerOnce = false;

        [Min(0f)]
        [Tooltip("発火後、再発火を許可するまでの待機秒数（0 なら連打可）")]
        public float cooldownSeconds = 0f;

        [Tooltip("このグループが発火したときに呼ばれるイベント")]
        public UnityEvent onGroupTriggered = new UnityEvent();

        // 非Serialize 実行時状態
        [NonSerialized] public bool hasFired;
        /// <summary>
        /// Time.time at or after which the group may fire again; 0 means ready now. BuildMapping
        /// and the Reset methods clear it along with hasFired.
        /// </summary>
        [NonSerialized] public float nextReadyTime;

        public ActionGroup() { }
    }

    [Header("Groups")]
    [SerializeField] private ActionGroup[] groups = Array.Empty<ActionGroup>();

    [Header("Options")]
    [Tooltip("必要に応じてこのコンポーネントが InputAction を自動 Enable します")]
    [SerializeField] private bool autoEnableActions = true;

    [Tooltip("デバッグログを有効にする（初期OFF）")]
    [SerializeField] private bool enableDebugLogs = false;

    // ===== Internal =====

    // Action -> GroupIndex のマッピング（購読/解除の高速化とGC回避のため）
    private readonly Dictionary<InputAction, List<int>> _actionToGroups = new Dictionary<InputAction, List<int>>(64);
    /// <summary>
    /// Guards SubscribeAll and UnsubscribeAll so handlers are added once per enable and removed
    /// once, even when OnDisable and OnDestroy both run.
    /// </summary>
    private bool _subscribed;

    /// <summary>
    /// The map is built only here, so the input callbacks do not see changes to groups or their
    /// actions made after Awake; building it also clears the runtime state of each non-null group.
    /// </summary>
    private void Awake() { BuildMapping(); }
    private void OnEnable() { SubscribeAll(); }
    private void OnDisable() { UnsubscribeAll(); }
    private void OnDestroy()
    {
        UnsubscribeAll();
        _actionToGroups.Clear();
    }

    #region Public API
    /// <summary>名前でグループ発火</summary>
    public void TriggerGroupByName(string groupName)
    {
        // Names are compared exactly and the first matching group wins, so a group that shares its
        // name with an earlier one can be reached only by index.
        int idx = FindGroupIndexByName(groupName);
        if (idx >= 0) TriggerGroup(idx);
        else          LogWarning("TriggerGroupByName: 指定名のグループが見つかりません: " + groupName);
    }
    /// <summary>インデックスでグループ発火</summary>
    public void TriggerGroupByIndex(int index) { TriggerGroup(index); }
    /// <summary>トリガー設定（名前指定）</summary>
    public void SetTriggerOnceByName(string groupName, bool triggerOnce)
    {
        int idx = FindGroupIndexByName(groupName);
        if (idx >= 0) SetTriggerOnceByIndex(idx, triggerOnce);
        else          LogWarning("SetTriggerOnceByName: 指定名のグループが見つかりません: " + groupName);
    }
    /// <summary>トリガー設定（インデックス指定）</summary>
    public void SetTriggerOnceByIndex(int index, bool triggerOnce)
    {
        if (!ValidateGroupIndex(index)) return;
        groups[index].triggerOnce = triggerOnce;
        Log($"SetTriggerOnce [{index}] = {triggerOnce}");
    }
    /// <summary>再発火クールダウン設定（名前指定）</summary>
    public void SetCooldownByName(string groupName, float seconds)
    {
        int idx = FindGroupIndexByName(groupName);
        if (idx >= 0) SetCooldownByIndex(idx, seconds);
        else          LogWarning("SetCooldownByName: 指定名のグループが見つかりません: " + groupName);
    }
    /// <summary>再発火クールダウン設定（インデックス指定）</summary>
    public void SetCooldownByIndex(int index, float seconds)
    {
        if (!ValidateGroupIndex(index)) return;
        // Negative values are clamped to 0, which turns the cooldown off. The new length applies
        // from the group's next firing, because a nextReadyTime that is already set is left
        // unchanged.
        if (seconds < 0f) seconds = 0f;
        groups[index].cooldownSeconds = seconds;
        Log($"SetCooldown [{index}] = {seconds}s");
    }
    /// <summary>グループ状態リセット（名前指定）</summary>
    public void ResetGroupByName(string groupName)
    {
        int idx = FindGroupIndexByName(groupName);
        if (idx >= 0) ResetGroupByIndex(idx);
        else          LogWarning("ResetGroupByName: 指定名のグループが見つかりません: " + groupName);
    }
    /// <summary>グループ状態リセット（インデックス指定）</summary>
    public void ResetGroupByIndex(int index)
    {
        if (!ValidateGroupIndex(index)) return;
        groups[index].hasFired      = false;
        groups[index].nextReadyTime = 0f;
        Log($"ResetGroup [{index}]");
    }
    /// <summary>すべてのグループをリセット</summary>
    public void ResetAllGroups()
    {
        for (int i = 0; i < groups.Length; i++)
        {
            groups[i].hasFired      = false;
            groups[i].nextReadyTime = 0f;
        }
        Log("ResetAllGroups");
    }
    /// <summary>指定グループのクールダウン残り秒数を取得（名前指定）</summary>
    public float GetRemainingCooldownByName(string groupName)
    {
        int idx = FindGroupIndexByName(groupName);
        if (idx >= 0) return GetRemainingCooldownByIndex(idx);
        LogWarning("GetRemainingCooldownByName: 指定名のグループが見つかりません: " + groupName);
        return 0f;
    }
    /// <summary>指定グループのクールダウン残り秒数を取得（インデックス指定）</summary>
    public float GetRemainingCooldownByIndex(int index)
    {
        if (!ValidateGroupIndex(index)) return 0f;
        float now = Time.time;
        // Example: a group fired at Time.time 10 with a 0.5 s cooldown has nextReadyTime 10.5. At
        // 10.3 this returns 0.2, and from 10.5 on it returns 0.
        float remain = groups[index].nextReadyTime - now;
        return remain > 0f ? remain : 0f;
    }
    #endregion

    #region Internal Implementation
    private void BuildMapping()
    {
        _actionToGroups.Clear();
        if (groups == null) { groups = Array.Empty<ActionGroup>(); return; }
        for (int gi = 0; gi < groups.Length; gi++)
        {
            var g = groups[gi];
            if (g == null) continue;
            g.hasFired = false;
            g.nextReadyTime = 0f;
            // A null action array is replaced with an empty one, so later loops over it need no
            // null check.
            if (g.inputActions == null) { g.inputActions = Array.Empty<InputActionReference>(); continue; }
            for (int ai = 0; ai < g.inputActions.Length; ai++)
            {
                var ar = g.inputActions[ai];
                if (ar == null) { LogWarning($"Group[{gi}] に null の InputActionReference があります。スキップします。"); continue; }
                var action = ar.action;
                if (action == null) { LogWarning($"Group[{gi}] の InputActionReference に Action が未割り当てです。スキップします。"); continue; }
                // One action can belong to several groups; its list collects all their indices so
                // that one input callback can fire each of them.
                if (!_actionToGroups.TryGetValue(action, out var list))
                {
                    list = new List<int>(2);
                    _actionToGroups.Add(action, list);
                }
                // An action listed twice in the same group is stored once, so a single input event
                // fires that group only once.
                bool exists = false;
                for (int k = 0; k < list.Count; k++)
                {
                    if (list[k] == gi) { exists = true; break; }
                }
                if (!exists) list.Add(gi);
            }
        }
        Log($"BuildMapping 完了: Action数={_actionToGroups.Count}, Group数={groups.Length}");
    }

    private void SubscribeAll()
    {
        if (_subscribed) return;
        foreach (var kv in _actionToGroups)
        {
            var action = kv.Key;
            if (action == null)
                continue;
            // Actions are enabled only when autoEnableActions is set and they are not already on,
            // and UnsubscribeAll does not disable them again. If Enable throws, the exception is
            // logged and the handlers are still attached.
            if (autoEnableActions && !action.enabled)
            {
                try { action.Enable(); }
                catch (Exception e) { LogWarning($"Action.Enable で例外: {action.name}" + " / " + e.Message); }
            }
            // All three phases are subscribed whatever the group settings are; HandleAction
            // filters by phase afterwards.
            action.started   += OnActionStarted;
            action.performed += OnActionPerformed;
            action.canceled  += OnActionCanceled;
        }
        _subscribed = true;
        Log("SubscribeAll");
    }

    private void UnsubscribeAll()
    {
        if (!_subscribed) return;
        foreach (var kv in _actionToGroups)
        {
            var action = kv.Key;
            if (action == null)
                continue;
            action.started   -= OnActionStarted;
            action.performed -= OnActionPerformed;
            action.canceled  -= OnActionCanceled;
        }
        _subscribed = false;
        Log("UnsubscribeAll");
    }

    // 共通入口
    private void OnActionStarted (InputAction.CallbackContext ctx) { HandleAction(ctx, TriggerPhase.Started ); }
    private void OnActionPerformed(InputAction.CallbackContext ctx) { HandleAction(ctx, TriggerPhase.Performed); }
    private void OnActionCanceled (InputAction.CallbackContext ctx) { HandleAction(ctx, TriggerPhase.Canceled ); }

    private void HandleAction(InputAction.CallbackContext ctx, TriggerPhase phase)
    {
        // Input callbacks are ignored while the component is disabled.
        if (!enabled) return;
        if (ctx.action == null)
            return;
        if (!_actionToGroups.TryGetValue(ctx.action, out var list) || list == null)
            return;
        for (int i = 0; i < list.Count; i++)
        {
            int idx = list[i];
            if (!ValidateGroupIndex(idx)) continue;
            var g = groups[idx];
            if (g.triggerPhase != phase) continue;
            TriggerGroup(idx);
        }
    }

    private void TriggerGroup(int index)
    {
        if (!ValidateGroupIndex(index)) return;
        var g = groups[index];
        // triggerOnce
        if (g.triggerOnce && g.hasFired) return;
        // cooldown
        float now = Time.time;
        // During the cooldown the call returns without firing. With cooldownSeconds 0,
        // nextReadyTime is set to now, so the next call passes this check, even within the same
        // frame.
        if (now < g.nextReadyTime) return;
        try
        {
            // hasFired and nextReadyTime are updated only after Invoke returns. If a listener
            // throws, the catch below logs it and the group stays ready to fire again.
            g.onGroupTriggered?.Invoke();
            g.hasFired = true;
            float cd = g.cooldownSeconds;
            if (cd < 0f) cd = 0f;
            g.nextReadyTime = cd > 0f ? (now + cd) : now;
            Log($"Group Triggered [{index}] \"{g.groupName}\" (cd={cd}s)");
        }
        catch (Exception e)
        {
            LogWarning($"onGroupTriggered.Invoke で例外: Group[{index}] / {e.Message}");
        }
    }

    private int FindGroupIndexByName(string groupName)
    {
        if (groups == null) return -1;
        for (int i = 0; i < groups.Length; i++)
        {
            var g = groups[i];
            if (g != null && g.groupName == groupName) return i;
        }
        return -1;
    }

    private bool ValidateGroupIndex(int index)
    {
        if (groups == null || index < 0 || index >= groups.Length)
        {
            // An invalid index returns false. This warning, like every LogWarning here, appears
            // only when enableDebugLogs is on.
            LogWarning($"不正なグループインデックス: {index}");
            return false;
        }
        return true;
    }

    private void Log(string msg)
    {
        if (enableDebugLogs) Debug.Log("[InputActionGroupEventRouter] " + msg, this);
    }

    private void LogWarning(string msg)
    {
        if (enableDebugLogs) Debug.LogWarning("[InputActionGroupEventRouter] " + msg, this);
    }
    #endregion
}
