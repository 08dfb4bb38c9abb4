/*
 * Relays Animation Event calls to Inspector-wired UnityEvent slots. A slot is chosen by index
 * through the Invoke0 to Invoke19 wrappers or InvokeByIndex, by the first matching key, or all
 * slots are fired at once. Each entry point first calls EnsureState, which sizes the per-slot
 * runtime arrays to the events array and stops the call when that array is null or empty. A slot
 * fires only when IsBlocked lets it through, and MarkFired then records its fire-once flag and
 * cooldown deadline. Fire-once and cooldown come from the slot's override fields, or else from the
 * global defaults.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Animation Eventから呼び出して、最大20個のUnityEventを順に発火するリレー（拡張版）。
/// - Invoke0..Invoke19：番号指定で発火
/// - InvokeByKey(key)：キー指定で発火（任意）
/// - まとめて発火（InvokeAll）
/// - 各スロットに「一回だけ発火」「クールダウン」を付与（個別上書き可）
/// </summary>
[DefaultExecutionOrder(10)]
public class AnimationEventUnityRelayExtended : MonoBehaviour
{
    [Header("イベント一覧（最大は配列長。Invoke0〜19は20個を想定）")]
    [SerializeField] private NamedEvent[] events = new NamedEvent[0];

    [Header("グローバル既定（各スロットの override が OFF の場合に使用）")]
    [SerializeField, Tooltip("全スロットの既定：一回だけ発火（Reset系で解除可）")]
    private bool defaultFireOnce = false;

    [SerializeField, Tooltip("全スロットの既定：クールダウン（秒）。0で無効")]
    [Min(0f)]
    private float defaultCooldownSeconds = 0f;

    [Header("キー呼び出し（任意）")]
    [SerializeField, Tooltip("InvokeByKeyでキーが未一致のときに全発火する（保険）。OFF推奨")]
    private bool fallbackInvokeAllIfKeyNotFound = false;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    // === 状態管理（実行時） ===
    private bool[] _firedOnce;
    /// <summary>
    /// Per-slot Time.time before which the slot is blocked; it stays 0 until the slot fires with a
    /// positive cooldown.
    /// </summary>
    private float[] _nextAllowedTime;

    // ========== Animation Event 用（Invoke0〜19） ==========
    public void Invoke0() => InvokeByIndex(0);
    /// <summary>
    /// Each wrapper forwards a fixed index, so Invoke19 reaches a slot only when the array holds at
    /// least 20 entries.
    /// </summary>
    public void Invoke1() => InvokeByIndex(1);
    public void Invoke2() => InvokeByIndex(2);
    public void Invoke3() => InvokeByIndex(3);
    public void Invoke4() => InvokeByIndex(4);
    public void Invoke5() => InvokeByIndex(5);
    public void Invoke6() => InvokeByIndex(6);
    public void Invoke7() => InvokeByIndex(7);
    public void Invoke8() => InvokeByIndex(8);
    public void Invoke9() => InvokeByIndex(9);
    public void Invoke10() => InvokeByIndex(10);
    public void Invoke11() => InvokeByIndex(11);
    public void Invoke12() => InvokeByIndex(12);
    public void Invoke13() => InvokeByIndex(13);
    public void Invoke14() => InvokeByIndex(14);
    public void Invoke15() => InvokeByIndex(15);
    public void Invoke16() => InvokeByIndex(16);
    public void Invoke17() => InvokeByIndex(17);
    public void Invoke18() => InvokeByIndex(18);
    public void Invoke19() => InvokeByIndex(19);

    // ========== API ==========
    public void InvokeByIndex(int index)
    {
        if (!EnsureState()) return;
        if (index < 0 || index >= events.Length) return;

        if (IsBlocked(index)) return;

        var e = events[index].onInvoke;
        if (enableDebugLog)
            Debug.Log($"[{(nameof(AnimationEventUnityRelayExtended))}] InvokeByIndex #{index}", this);

        // The slot is marked fired even when the UnityEvent is null, so an empty slot still uses
        // up fire-once and starts its cooldown.
        if (e != null) e.Invoke();
        MarkFired(index);
    }

    /// <summary>
    /// Takes the first slot in array order whose non-empty key equals key exactly, so later slots
    /// sharing that key are never reached by key. The match then runs through InvokeByIndex and its
    /// blocking rules.
    /// </summary>
    public void InvokeByKey(string key)
    {
        if (!EnsureState()) return;
        if (string.IsNullOrEmpty(key)) return;

        int found = -1;
        for (int i = 0; i < events.Length; i++)
        {
            var ev = events[i];
            if (!string.IsNullOrEmpty(ev.key) && ev.key == key)
            {
                found = i;
                break;
            }
        }

        if (found < 0)
        {
            if (enableDebugLog)
                Debug.Log($"[AnimRelayEx] Key not found: '{key}'", this);

            if (fallbackInvokeAllIfKeyNotFound) InvokeAll();
            return;
        }

        InvokeByIndex(found);
    }

    public void InvokeAll()
    {
        if (!EnsureState()) return;

        if (enableDebugLog)
            Debug.Log($"[AnimRelayEx] InvokeAll ({events.Length})", this);

        // A blocked slot is skipped without stopping the loop, so the fallback from InvokeByKey
        // still honours each slot's limits.
        for (int i = 0; i < events.Length; i++)
        {
            if (IsBlocked(i)) continue;
            events[i].onInvoke?.Invoke();
            MarkFired(i);
        }
    }

    // ========== 内部ロジック ==========
    private bool EnsureState()
    {
        int n = (events != null) ? events.Length : 0;
        if (n <= 0) return false;

        // The arrays are rebuilt only when their length differs from events, which clears all
        // fired flags and cooldowns.
        if (_firedOnce == null || _firedOnce.Length != n)
            _firedOnce = new bool[n];

        if (_nextAllowedTime == null || _nextAllowedTime.Length != n)
        {
            _nextAllowedTime = new float[n];
            for (int i = 0; i < n; i++) _nextAllowedTime[i] = 0f;
        }

        return true;
    }

    private bool IsBlocked(int index)
    {
        // Fire-once is read live, so turning it off for a slot unblocks it without clearing the
        // stored flag.
        if (GetFireOnceFor(index) && _firedOnce[index])
            return true;

        float now = Time.time;
        float next = _nextAllowedTime[index];
        // Example: a 0.5 s cooldown fired at 3.0 sets next to 3.5; a call at 3.2 is blocked and
        // one at 3.5 passes.
        if (now < next) return true;

        return false;
    }

    private void MarkFired(int index)
    {
        // The flag is recorded only while fire-once applies, so fires made before it was switched
        // on do not count.
        if (GetFireOnceFor(index))
            _firedOnce[index] = true;

        float cd = GetCooldownFor(index);
        if (cd > 0f)
            _nextAllowedTime[index] = Time.time + cd;
    }

    private bool GetFireOnceFor(int index)
    {
        var ev = events[index];
        return ev.overrideFireOnce ? ev.fireOnce : defaultFireOnce;
    }

    private float GetCooldownFor(int index)
    {
        var ev = events[index];
        float v = ev.overrideCooldown ? ev.cooldownSeconds : defaultCooldownSeconds;
        // Negative override values clamp to 0, which MarkFired treats as no cooldown.
        return Mathf.Max(0f, v);
    }

    // ========== メンテ系（必要なら使う） ==========
    [ContextMenu("Debug/Reset All Fired Flags")]
    public void ResetAllFiredFlags()
    {
        // Only fired flags are cleared; pending cooldown deadlines stay.
        if (!EnsureState()) return;
        for (int i = 0; i < _firedOnce.Length; i++) _firedOnce[i] = false;

        if (enableDebugLog)
            Debug.Log("[AnimRelayEx] ResetAllFiredFlags", this);
    }

    public void ResetFiredFlagByIndex(int index)
    {
        if (!EnsureState()) return;
        if (index < 0 || index >= _firedOnce.Length) return;

        _firedOnce[index] = false;

        if (enableDebugLog)
            Debug.Log($"[AnimRelayEx] ResetFiredFlag #{index}", this);
    }

    // 動的にグローバル設定いじる場合
    public void SetDefaultFireOnce(bool enable) => defaultFireOnce = enable;
    /// <summary>
    /// Negative seconds become 0; deadlines already set are not changed.
    /// </summary>
    public void SetDefaultCooldownSeconds(float seconds) => defaultCooldownSeconds = (seconds < 0f) ? 0f : seconds;

    [Serializable]
    public struct NamedEvent
    {
        [Tooltip("任意の識別キー（InvokeByKey で使用・省略可）")]
        public string key;

        [Tooltip("このスロット固有の『一回だけ発火』設定を使う場合 ON（未指定ならグローバル設定を使用）")]
        public bool overrideFireOnce;

        public bool fireOnce;

        [Tooltip("このスロット固有の『クールダウン秒』を使う場合 ON（未指定ならグローバル設定を使用）")]
        public bool overrideCooldown;

        [Min(0f)]
        public float cooldownSeconds;

        [Tooltip("発火内容（インスペクターで配線）")]
        public UnityEvent onInvoke;
    }
}
