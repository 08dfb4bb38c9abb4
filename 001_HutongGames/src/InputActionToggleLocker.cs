/*
 * Shows or hides a target object by flipping its active state each time an input action is
 * performed, unless a lock flag is set. Lock and Unlock raise and clear the flag, and so do
 * trigger enter and exit events from colliders in lockTargetColliders. All of these write the same
 * isLocked field, so the latest call wins. The lock blocks only the input path; Toggle, SetOn,
 * SetOff and SetState change the state at any time.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

/// <summary>
/// InputActionReferenceの入力で子オブジェクトをトグルさせるスクリプト
/// ロック判定有効時はinspectorで指定したコライダーと接触した時のみトグル動作を有効にする
/// </summary>
public class InputActionToggleLocker : MonoBehaviour
{
    [Header("トグル対象オブジェクト")]
    public GameObject targetObject;
    [Header("トグル入力(InputActionReference)")]
    public InputActionReference toggleAction;
    [Header("ロック判定：どのColliderと接触した時にロックするか（複数指定可）")]
    public List<Collider> lockTargetColliders = new List<Collider>();
    [Header("このコライダーがロック判定エリアになる（例：Box/SphereCollider・isTrigger推奨）")]
    public Collider lockAreaTrigger;
    [Header("初期状態(ON=有効, OFF=無効)")]
    public bool initialState = true;
    [Header("デバッグログ有効")]
    public bool enableDebugLog = false;

    private bool isOn = true;
    private bool isLocked = false;

    void Awake()
    {
        // The state starts from initialState and is applied at once, so the target's active flag
        // matches it before any input arrives.
        isOn = initialState;
        ApplyState();
    }

    void OnEnable()
    {
        if (toggleAction != null && toggleAction.action != null)
        {
            // The handler is attached only if the reference resolves when the component is
            // enabled. OnDisable removes it again, so no input reaches it while the component is
            // disabled.
            toggleAction.action.performed += OnToggleAction;
        }
        if (lockAreaTrigger != null)
        {
            // The lock area is forced to be a trigger, so contact raises trigger events instead of
            // a physical collision.
            lockAreaTrigger.isTrigger = true;
        }
    }

    void OnDisable()
    {
        if (toggleAction != null && toggleAction.action != null)
        {
            toggleAction.action.performed -= OnToggleAction;
        }
    }

    void OnToggleAction(InputAction.CallbackContext ctx)
    {
        if (isLocked)
        {
            if (enableDebugLog)
                Debug.Log($"[{nameof(InputActionToggleLocker)}] ロック中なのでトグル無効", this);
            return;
        }
        Toggle();
    }

    public void Toggle()
    {
        SetState(!isOn);
    }

    public void SetOn()
    {
        SetState(true);
    }

    public void SetOff()
    {
        SetState(false);
    }

    public void SetState(bool on)
    {
        isOn = on;
        ApplyState();
    }

    /// <summary>
    /// 手動ロック
    /// </summary>
    public void Lock()
    {
        isLocked = true;
        if (enableDebugLog)
            Debug.Log("[InputActionToggleLocker] ロック: 入力トグル無効化", this);
    }

    /// <summary>
    /// 手動ロック解除
    /// </summary>
    public void Unlock()
    {
        isLocked = false;
        if (enableDebugLog)
            Debug.Log("[InputActionToggleLocker] ロック解除: 入力トグル有効化", this);
    }

    void ApplyState()
    {
        if (targetObject != null)
        {
            targetObject.SetActive(isOn);
        }

        // This log runs on every apply, including the first one from Awake.
        if (enableDebugLog)
            Debug.Log($"[{nameof(InputActionToggleLocker)}] トグル実行: {(isOn ? "ON" : "OFF")}", this);
    }

    /// <summary>
    /// 指定リストのColliderのどれかがロックエリアに入ったらロック
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        // With lockAreaTrigger set, the lock engages when the entering collider appears in
        // lockTargetColliders.
        if (lockAreaTrigger != null)
        {
            // 指定ColliderListに含まれているかチェック
            foreach (var c in lockTargetColliders)
            {
                // Colliders are compared as Unity objects. Only listed colliders set the lock, and
                // with an empty list contact never locks.
                if (other == c)
                {
                    isLocked = true;
                    if (enableDebugLog)
                        Debug.Log($"[{nameof(InputActionToggleLocker)}] 指定したコライダー({other.name})がロックエリア内に入りロック", this);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// 指定リストのColliderのどれかがロックエリアから出たらロック解除
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        // Same conditions as entry; leaving clears the lock even if another listed collider is
        // still inside.
        if (lockAreaTrigger != null)
        {
            foreach (var c in lockTargetColliders)
            {
                if (other == c)
                {
                    // This also clears a lock set with Lock, since both use isLocked.
                    isLocked = false;
                    if (enableDebugLog)
                        Debug.Log($"[{nameof(InputActionToggleLocker)}] 指定したコライダー({other.name})がロックエリア外に出てロック解除", this);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// 現在ロックされているかどうか
    /// </summary>
    public bool IsLocked()
    {
        return isLocked;
    }

    /// <summary>
    /// ON状態か
    /// </summary>
    public bool IsOn()
    {
        return isOn;
    }
}
