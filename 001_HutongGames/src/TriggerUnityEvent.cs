/*
 * Turns trigger contact into Enter and Exit UnityEvent arrays by sampling. OnTriggerStay adds
 * matching colliders to a set, and a coroutine started in OnEnable reads that set every
 * checkInterval seconds or every frame. It fires Enter when the set turns non-empty and Exit when
 * it turns empty, then clears it. IsInside holds the last sampled state, the Force methods let
 * other code set that state and fire events at once, and the serialized active flag is kept equal
 * to enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TriggerUnityEvent : MonoBehaviour
{
    // --- 有効化機能 ---
    [Header("■ 動作 ON / OFF")]
    [Tooltip("チェック ON のときのみ、このコンポーネントは動作します")]
    [SerializeField] private bool active = true;

    [Header("■ 衝突時に呼びたい UnityEvent（複数設定OK）")]
    public UnityEvent[] OnTriggerEnterEvents;
    public UnityEvent[] OnTriggerExitEvents;

    [Header("■ イベント発火を許可する衝突先（空で全コライダー許可）")]
    public List<GameObject> targetColliders = new List<GameObject>();

    [Header("■ デバッグログ")]
    public bool debugLog = false;

    [Header("■ 判定間隔 (秒)")]
    [Tooltip("0にすると毎フレーム判定になります。デフォルトは負荷軽減のため0.2秒")]
    public float checkInterval = 0.2f;

    // 状態管理
    public bool IsInside { get; private set; } = false;
    
    /// <summary>
    /// Holds colliders seen since the last check; a collider counts as inside only if it sent a
    /// stay message during the current window.
    /// </summary>
    private HashSet<Collider> stayColliders = new HashSet<Collider>();
    private Coroutine checkCoroutine;

    // インスペクター初期化
    private void Reset()
    {
        active = true;
        enabled = true; // Unityデフォルト有効化
        OnTriggerEnterEvents = new UnityEvent[0];
        OnTriggerExitEvents = new UnityEvent[0];
        targetColliders = new List<GameObject>();
    }

    // --- OnValidate (インスペクター値反映用) ---
    void OnValidate()
    {
        // Unity OFF切替 → active同期
        if (enabled != active)
            enabled = active;
    }
    
    // ★ OnEnableで自動検知
    void OnEnable()
    {
        if (active != enabled)
            active = enabled;
        
        // ★ コルーチン起動
        if (checkCoroutine == null)
        {
            // OnDisable stops the coroutine and nulls the handle, so each enable starts one fresh
            // sampling loop.
            checkCoroutine = StartCoroutine(CheckRoutine());
        }
    }
    
    void OnDisable()
    {
        // Clearing here drops IsInside without firing Exit events.
        stayColliders.Clear();
        IsInside = false;
        
        if (checkCoroutine != null)
        {
            StopCoroutine(checkCoroutine);
            checkCoroutine = null;
        }
    }
    
    void OnTriggerStay(Collider other)
    {
        // Unity sends trigger messages to disabled behaviours too, so this check keeps a disabled
        // component from collecting contacts.
        if (!enabled) return;
        if (!IsTarget(other)) return;
        stayColliders.Add(other);
    }

    // --- 定期判定コルーチン ---
    IEnumerator CheckRoutine()
    {
        // 初回待機
        yield return null;

        while (true)
        {
            if (checkInterval > 0)
                yield return new WaitForSeconds(checkInterval);
            else
                yield return null;

            // 判定
            bool currentFrameIsInside = stayColliders.Count > 0;

            // Exit fires at the first check whose whole window had no stay, so it can trail the
            // real exit by up to two intervals; at 0, a frame with no physics step also reads as
            // empty.
            if (currentFrameIsInside && !IsInside)
            {
                IsInside = true;
                if (debugLog) Debug.Log($"[TriggerUnityEvent] ({name}) Zone Enter (Interval Check)", this);
                InvokeEvents(OnTriggerEnterEvents);
            }
            else if (!currentFrameIsInside && IsInside)
            {
                IsInside = false;
                if (debugLog) Debug.Log($"[TriggerUnityEvent] ({name}) Zone Exit (Interval Check)", this);
                InvokeEvents(OnTriggerExitEvents);
            }

            // 今回のチェック分を消去
            stayColliders.Clear();
        }
    }

    // --- イベント発火処理 ---
    private void InvokeEvents(UnityEvent[] events)
    {
        if (events == null) return;

        for (int i = 0; i < events.Length; i++)
        {
            UnityEvent e = events[i];
            if (e != null)
            {
                // An exception from one event is logged as a warning, and the remaining events in
                // the array still run.
                try
                {
                    e.Invoke();
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarning($"[TriggerUnityEvent] Event Error: {ex.Message}", this);
                }
            }
        }
    }
    
    private bool IsTarget(Collider other)
    {
        if (other == null) return false;
        // An empty or null list accepts every collider; otherwise the collider's GameObject must
        // be one of those listed.
        if (targetColliders == null || targetColliders.Count == 0) return true;
        for (int i = 0; i < targetColliders.Count; i++)
        {
            GameObject go = targetColliders[i];
            if (go != null && other.gameObject == go) return true;
        }
        return false;
    }

    // -----------------------------
    // もう使わないかもですが、保険
    // -----------------------------
    public void Enable()
    {
        active = true;
        enabled = true;
    }

    public void Disable()
    {
        active = false;
        enabled = false;
    }
    
    public void SetActive(bool value)
    {
        active = value;
        enabled = value;
    }
    
    /// <summary>
    /// 現在内部状態がTrue（Inside）ならEnter Eventsを再実行する
    /// </summary>
    public void InvokeEnterEventsIfInside()
    {
        if (IsInside)
            InvokeEvents(OnTriggerEnterEvents);
    }

    /// <summary>
    /// 現在内部状態がTrue（Inside）ならExit Eventsを再実行する
    /// </summary>
    public void InvokeExitEventsIfInside()
    {
        if (IsInside)
            InvokeEvents(OnTriggerExitEvents);
    }

    /// <summary>
    /// internal state (IsInside flag) とコリジョンセットを完全リセット
    /// </summary>
    public void ForceResetState()
    {
        // Unlike the forced exit, this clears state without firing Exit events.
        IsInside = false;
        stayColliders.Clear(); 
    }

    public void ForceTriggerEnterByCollider(Collider col)
    {
        if (col == null) return;
        if (!IsTarget(col)) return;
        // Adding to the set keeps the next interval check in agreement; if no real stay follows,
        // the check after that finds the set empty and fires Exit.
        stayColliders.Add(col);
        if (!IsInside)
        {
            IsInside = true;
            if (debugLog) Debug.Log($"[TriggerUnityEvent] ({name}) Force Enter: {col.name}", this);
            InvokeEvents(OnTriggerEnterEvents);
        }
    }
    
    public void ForceTriggerExitByCollider(Collider col)
    {
        if (col == null) return;
        // Exit fires whenever IsInside was true, even if other colliders remain in the set; if
        // those keep staying, a later check fires Enter again.
        stayColliders.Remove(col);
        if (IsInside)
        {
            IsInside = false;
            if (debugLog) Debug.Log($"[TriggerUnityEvent] ({name}) Force Exit: {col.name}", this);
            InvokeEvents(OnTriggerExitEvents);
        }
    }
}
