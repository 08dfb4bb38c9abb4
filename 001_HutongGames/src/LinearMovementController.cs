/*
 * Moves a kinematic Rigidbody in a straight line to one of four stored world positions over a
 * fixed duration, stepping once per FixedUpdate through a coroutine. Each MoveTo call records the
 * target index and passes the position and its own arrival event to StartMoving, which cancels any
 * move in progress. During the move, a common start event fires first and a pre-arrival event
 * fires once, preCompletionTime before the end. The destination event fires after the final
 * position is set. MoveNext cycles through A, B, C and D using the stored index.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

/// <summary>
/// 予め定義された4地点間を物理挙動(Rigidbody)を保ったまま直線移動するコントローラー。
/// 到着の事前通知機能、および各地点ごとの到着イベント機能を搭載しています。
/// </summary>
[DefaultExecutionOrder(50)]
[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody))]
public class LinearMovementController : MonoBehaviour
{
    [Tooltip("1区間の移動にかかる時間（秒）")]
    [SerializeField, Range(0.1f, 10f)] private float duration = 1.0f;

    [Header("Movement Settings")]
    [SerializeField]
    [Tooltip("地点 A のワールド座標")]
    private Vector3 positionA;

    [SerializeField]
    [Tooltip("地点 B のワールド座標")]
    private Vector3 positionB;

    [SerializeField]
    [Tooltip("地点 C のワールド座標")]
    private Vector3 positionC;

    [SerializeField]
    [Tooltip("地点 D のワールド座標")]
    private Vector3 positionD;

    [Header("Advance Notification")]
    [Tooltip("各地点への到着何秒前にイベントを発火するか（秒）")]
    [SerializeField, Range(0f, 5f)] private float preCompletionTime = 0.2f;

    [Header("Events (Common)")]
    [SerializeField] private UnityEvent onMovementStarted;
    [SerializeField] private UnityEvent onPreMovementCompleted;

    [Header("Events (Destination Specific)")]
    [Tooltip("Position A 到着時に発火")]
    [SerializeField] private UnityEvent onReachedA;
    [Tooltip("Position B 到着時に発火")]
    [SerializeField] private UnityEvent onReachedB;
    [Tooltip("Position C 到着時に発火")]
    [SerializeField] private UnityEvent onReachedC;
    [Tooltip("Position D 到着時に発火")]
    [SerializeField] private UnityEvent onReachedD;

    private Rigidbody rb;
    private Coroutine movementCoroutine;
    private WaitForFixedUpdate waitForFixedUpdate;
    /// <summary>
    /// Index of the last requested destination, from 0 to 3, which MoveNext advances from. It
    /// starts at 0, so the first MoveNext goes to B.
    /// </summary>
    private int currentTargetIndex;

    private void Awake()
    {
        waitForFixedUpdate = new WaitForFixedUpdate();

        if (!TryGetComponent(out rb))
        {
            Debug.LogError($"Rigidbody not found on {gameObject.name}");
            enabled = false;
            return;
        }

        // プログラムによる移動のため、Rigidbody設定を固定
        rb.isKinematic = true;
        // The body is kinematic so that only MovePosition drives it. It is interpolated so motion
        // stepped at the fixed rate looks smooth between rendered frames.
        rb.interpolation = RigidbodyInterpolation.Interpolate;

        // 0秒は計算不能エラーを防ぐためガード
        if (duration <= Mathf.Epsilon)
        {
            // The Range attribute only constrains the Inspector; this floor keeps the elapsed /
            // duration division in MovementRoutine finite.
            duration = 0.01f;
        }
    }

    private void OnDisable()
    {
        // オブジェクト非アクティブ時の実行リーク防止
        if (movementCoroutine != null)
        {
            // Stopping here means an interrupted move fires neither its pre-arrival event nor its
            // arrival event.
            StopCoroutine(movementCoroutine);
            movementCoroutine = null;
        }
    }

    #region Public API (UnityEvent Compatible)

    public void MoveToA()
    {
        currentTargetIndex = 0;
        StartMoving(positionA, onReachedA);
    }

    public void MoveToB()
    {
        currentTargetIndex = 1;
        StartMoving(positionB, onReachedB);
    }

    public void MoveToC()
    {
        currentTargetIndex = 2;
        StartMoving(positionC, onReachedC);
    }

    public void MoveToD()
    {
        currentTargetIndex = 3;
        StartMoving(positionD, onReachedD);
    }

    public void MoveNext()
    {
        // Example: from index 3 the next index is (3 + 1) % 4 = 0, so the cycle wraps back to A.
        currentTargetIndex = (currentTargetIndex + 1) % 4;

        switch (currentTargetIndex)
        {
            case 0: MoveToA(); break;
            case 1: MoveToB(); break;
            case 2: MoveToC(); break;
            case 3: MoveToD(); break;
        }
    }

    #endregion

    /// <summary>
    /// 移動コルーチンの管理
    /// </summary>
    /// <param name="target">ターゲット座標</param>
    /// <param name="destinationEvent">到着イベント</param>
    private void StartMoving(Vector3 target, UnityEvent destinationEvent)
    {
        if (movementCoroutine != null)
        {
            // The replaced routine's remaining events never fire, and the new move starts from
            // wherever the body is now.
            StopCoroutine(movementCoroutine);
        }
        movementCoroutine = StartCoroutine(MovementRoutine(target, destinationEvent));
    }

    /// <summary>
    /// 物理同期を保ちながら座標を補間するルーチン
    /// </summary>
    private IEnumerator MovementRoutine(Vector3 target, UnityEvent destinationEvent)
    {
        onMovementStarted?.Invoke();

        // Read from the body, so a move that interrupts another starts from the current spot
        // rather than the old start point.
        Vector3 startPos = rb.position;
        float elapsed = 0f;

        bool preEventFired = false;
        // Example: duration 1 and preCompletionTime 0.2 give a threshold of 0.8 s. If
        // preCompletionTime is at or above duration, the threshold is 0 and the event fires on the
        // first step.
        float triggerThreshold = Mathf.Max(0f, duration - preCompletionTime);

        while (elapsed < duration)
        {
            // Advanced by the fixed step because each iteration waits for the next FixedUpdate.
            elapsed += Time.fixedDeltaTime;
            float ratio = Mathf.Clamp01(elapsed / duration);

            // ratio is clamped, so the last step lands on the target even when elapsed overshoots
            // duration.
            rb.MovePosition(Vector3.Lerp(startPos, target, ratio));

            // 事前通知チェック
            if (!preEventFired && elapsed >= triggerThreshold)
            {
                preEventFired = true;
                onPreMovementCompleted?.Invoke();
            }

            yield return waitForFixedUpdate;
        }

        // 誤差修正の確定
        rb.MovePosition(target);

        // 事前通知未発火時の救済
        if (!preEventFired)
        {
            onPreMovementCompleted?.Invoke();
        }

        // Cleared before the arrival event, so a move that a listener starts keeps its handle.
        movementCoroutine = null;

        // 各地点に登録されたイベントを発火
        destinationEvent?.Invoke();
    }

    #region Editor / Debug Utilities

    /// <summary>
    /// Inspector上での設定支援用。現在の座標を各地点に記録します。
    /// </summary>
    /// <param name="index">0=A, 1=B, 2=C, 3=D</param>
    public void CaptureCurrentPosition(int index)
    {
        // Reads the transform rather than the Rigidbody, so it records the position the object
        // currently shows.
        Vector3 currentPos = transform.position;

        // Indices outside 0 to 3 match no case and change nothing.
        switch (index)
        {
            case 0: positionA = currentPos; break;
            case 1: positionB = currentPos; break;
            case 2: positionC = currentPos; break;
            case 3: positionD = currentPos; break;
        }
    }

    /// <summary>
    /// These setters only change the stored points. A move already running keeps the target it was
    /// given.
    /// </summary>
    public void SetPositionA(Vector3 pos) => positionA = pos;
    public void SetPositionB(Vector3 pos) => positionB = pos;
    public void SetPositionC(Vector3 pos) => positionC = pos;
    public void SetPositionD(Vector3 pos) => positionD = pos;

    #endregion
}
