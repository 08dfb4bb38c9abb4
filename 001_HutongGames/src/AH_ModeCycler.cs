/*
 * Cycles through a list of modes, firing the leaving mode's onExit before the entered mode's
 * onEnter. Start validates the list, clamps startIndex and can fire the first onEnter. NextMode
 * steps forward with wraparound, SetModeIndex jumps to an index, and ResetToStart jumps back to
 * startIndex. Switches go through IsValid, which rejects an empty list and turns an unset index
 * into 0. Events go through SafeInvoke, which catches listener exceptions so a failing handler
 * does not stop the switch.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public sealed class AH_ModeCycler : MonoBehaviour
{
    [Serializable]
    public sealed class Mode
    {
        [Tooltip("このモードに入った時に呼ばれるイベント群")]
        public UnityEvent onEnter;

        [Tooltip("このモードから抜ける時に呼ばれるイベント群")]
        public UnityEvent onExit;

        [Tooltip("モード名（UI表示用）")]
        public string name = "MODE";
    }

    [Header("Mode Sequence (循環順)")]
    [Tooltip("上から順にOFF→ON→HIGHなど、循環します。最低1つ必須。")]
    public Mode[] modes = new Mode[]
    {
        new Mode{ name = "OFF" },
        new Mode{ name = "ON"  },
        new Mode{ name = "HIGH" }
    };

    [Header("初期設定")]
    [Min(0)]
    public int startIndex = 0;

    public bool invokeEnterOnStart = true;

    [Header("Debug")]
    [SerializeField] private bool enableDebugLogs = false;

    /// <summary>
    /// Stays -1 until Start runs; if a switch is requested first, IsValid turns it into 0, and mode
    /// 0's onExit then fires without its onEnter having fired.
    /// </summary>
    private int _index = -1;

    private void Start()
    {
        if (modes == null || modes.Length == 0)
        {
            if (enableDebugLogs) Debug.LogError("[AH_ModeCycler] モードが未設定です。", this);
            return;
        }

        // An out-of-range start index is rewritten to 0 here, so ResetToStart later targets mode
        // 0.
        if (startIndex < 0 || startIndex >= modes.Length)
            startIndex = 0;

        _index = startIndex;

        if (invokeEnterOnStart)
            SafeInvoke(modes[_index]?.onEnter, "Enter: " + GetCurrentModeName());

        if (enableDebugLogs)
            Debug.Log($"[AH_ModeCycler] 初期モード: {_index} ({GetCurrentModeName()})", this);
    }

    public void NextMode()
    {
        if (!IsValid()) return;

        int oldIdx = _index;
        // Wraps to the front: with three modes, index 2 becomes (2 + 1) % 3 = 0.
        int newIdx = (oldIdx + 1) % modes.Length;

        // 旧モードのOnExit
        SafeInvoke(modes[oldIdx]?.onExit, "Exit: " + GetModeName(oldIdx));

        // モード更新
        _index = newIdx;

        // 新モードのOnEnter
        SafeInvoke(modes[_index]?.onEnter, "Enter: " + GetCurrentModeName());
    }

    /// <summary>
    /// 指定インデックスにモードを強制切替（循環順を無視してジャンプ可）
    /// </summary>
    public void SetModeIndex(int index)
    {
        if (!IsValid()) return;
        // Jumping to the current index does nothing, so no Exit/Enter pair is sent for it;
        // out-of-range indexes are ignored.
        if (index == _index || index < 0 || index >= modes.Length) return;

        SafeInvoke(modes[_index]?.onExit, "Exit: " + GetCurrentModeName());
        _index = index;
        SafeInvoke(modes[_index]?.onEnter, "Enter: " + GetCurrentModeName());
    }

    /// <summary>
    /// 現在モードをstartIndexにリセット（OnExit→OnEnter送出）
    /// </summary>
    public void ResetToStart()
    {
        if (!IsValid()) return;
        SetModeIndex(startIndex);
    }

    public string GetCurrentModeName()
    {
        return GetModeName(_index);
    }

    private bool IsValid()
    {
        if (modes == null || modes.Length == 0)
        {
            if (enableDebugLogs) Debug.LogError("[AH_ModeCycler] モードが空です。", this);
            return false;
        }
        if (_index < 0) _index = 0;
        return true;
    }

    private string GetModeName(int idx)
    {
        // Out-of-range indexes, including -1 before Start, give an empty name; a null or empty
        // mode name falls back to "MODE n".
        if (modes == null || idx < 0 || idx >= modes.Length) return "";
        if (!string.IsNullOrEmpty(modes[idx]?.name))
            return modes[idx].name;
        return $"MODE {idx}";
    }

    private void SafeInvoke(UnityEvent evt, string log)
    {
        // A null event is skipped. The success log is written only when Invoke returns; an
        // exception is swallowed after an optional warning, so the index change stands either way.
        if (evt == null) return;
        try
        {
            evt.Invoke();
            if (enableDebugLogs) Debug.Log("[AH_ModeCycler] " + log, this);
        }
        catch (Exception e)
        {
            if (enableDebugLogs) Debug.LogWarning("[AH_ModeCycler] イベント実行中例外: " + e.Message, this);
        }
    }
}
