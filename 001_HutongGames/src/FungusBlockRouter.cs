/*
 * Runs Fungus blocks one at a time from a queue of keyed routes. RouteByKey enqueues the route
 * whose key matches. Update starts the next route when no routed block is running, the queue is
 * not empty and permission is held. Starting consumes the permission, so after the first route
 * each further start needs GrantPermission. The route then waits its preWaitTime in Update before
 * it is dequeued and executed.
 */
using UnityEngine;
using Fungus;
using System.Collections.Generic;

[RequireComponent(typeof(Flowchart))]
public class FungusBlockRouter : MonoBehaviour
{
    [System.Serializable]
    public class Route
    {
        public string eventKey;
        public string blockName;

        [Range(0f, 5f)]
        [Tooltip("許可が下りてから実行を開始するまでの遊び時間（秒）")]
        public float preWaitTime = 0.2f;
    }

    [Header("Configurations")]
    [SerializeField] private Flowchart flowchart;
    [SerializeField] private Route[] routes;

    [Header("Debug")]
    [SerializeField] private bool enableDebugLog = false;

    private readonly Queue<Route> _eventQueue = new Queue<Route>();

    /// <summary>
    /// Permission starts granted, so the first queued route can start without a GrantPermission
    /// call.
    /// </summary>
    private bool _externalPermissionGranted = true;
    private bool _isProcessing = false;

    private bool _isWaiting = false;
    private float _waitTimer = 0f;

    void Awake()
    {
        if (flowchart == null) TryGetComponent(out flowchart);
        if (flowchart == null)
        {
            Debug.LogError($"[{name}] Flowchart is missing!"); enabled = false;
        }
    }

    public void RouteByKey(string eventKey)
    {
        if (string.IsNullOrEmpty(eventKey)) return;

        // Only the first route with a matching key is queued. An unknown key is ignored silently.
        for (int i = 0; i < routes.Length; i++)
        {
            if (routes[i].eventKey == eventKey)
            {
                _eventQueue.Enqueue(routes[i]);
                if (enableDebugLog) Debug.Log($"[Router] Queue added: {eventKey}");
                return;
            }
        }
    }

    public void GrantPermission()
    {
        if (enableDebugLog) Debug.Log("[Router] Permission Granted");
        _externalPermissionGranted = true;
    }

    void Update()
    {
        // Any executing block on the flowchart counts, including blocks not started by this
        // router.
        bool isFungusRunning = flowchart.HasExecutingBlocks();

        if (_isProcessing && !isFungusRunning)
        {
            _isProcessing = false;
        }

        // 猶予時間のカウントダウン中
        if (_isWaiting)
        {
            _waitTimer -= Time.deltaTime;
            if (_waitTimer <= 0f)
            {
                _isWaiting = false;
                ExecuteNext();
            }
            // Returning here keeps a new sequence from starting during the countdown.
            return;
        }

        // 実行開始判定（待機状態でなく、猶予時間も終わり、キューがあり、GrantPermission() されているとき）
        if (!_isProcessing && !_isWaiting && _eventQueue.Count > 0 && _externalPermissionGranted)
        {
            StartNextSequence();
        }
    }

    // すぐ実行せず、preWaitTime 秒だけ待つステップを挟む
    private void StartNextSequence()
    {
        // 現在許可を消費（ここでfalseにしておかないとUpdate毎に入る）
        _externalPermissionGranted = false;

        // Peek leaves the route in the queue during the wait, and ExecuteNext dequeues it later.
        // If ClearQueue runs during the wait, _isWaiting becomes false and the countdown simply
        // stops.
        Route nextRoute = _eventQueue.Peek();

        if (nextRoute.preWaitTime > 0f)
        {
            _isWaiting = true;
            _waitTimer = nextRoute.preWaitTime;
        }
        else
        {
            ExecuteNext();
        }
    }

    private void ExecuteNext()
    {
        if (_eventQueue.Count == 0) return;

        Route nextRoute = _eventQueue.Dequeue();
        _isProcessing = true;
        if (enableDebugLog) Debug.Log($"[Router] Executing: {nextRoute.blockName}");
        flowchart.ExecuteBlock(nextRoute.blockName);
    }

    public void ClearQueue()
    {
        _eventQueue.Clear();
        // Blocks already running are not stopped. Because _isProcessing and permission are reset,
        // a route queued afterwards can start even while an earlier block is still executing.
        _isProcessing = false;
        _isWaiting = false;
        _externalPermissionGranted = true;
    }
}
