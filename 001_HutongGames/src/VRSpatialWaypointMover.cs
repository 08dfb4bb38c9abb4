/*
 * Moves the object in a straight line to one of four stored world positions, and each move takes
 * the same duration whatever the distance. It fires a start event, a pre-arrival event and an
 * arrival event specific to the destination. Each MoveTo method records the target index and
 * passes the point and its event to StartMoving, which stops any running move and starts a new
 * coroutine from the current position. MoveNext cycles through A, B, C and D from the recorded
 * index. The coroutine handle lets a new move, or OnDisable, stop the current one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class VRSpatialWaypointMover : MonoBehaviour
{
    [Header("Movement Settings")]
    [SerializeField] [Tooltip("地点 A のワールド座標")] private Vector3 positionA;
    [SerializeField] [Tooltip("地点 B のワールド座標")] private Vector3 positionB;
    [SerializeField] [Tooltip("地点 C のワールド座標")] private Vector3 positionC;
    [SerializeField] [Tooltip("地点 D のワールド座標")] private Vector3 positionD;
    [SerializeField] [Range(0.1f, 10f)] [Tooltip("1区間の移動にかかる時間（秒）")] private float duration = 1.0f;

    [Header("Events (Common)")]
    [SerializeField] private UnityEvent onMovementStarted;
    [SerializeField] private UnityEvent onPreMovementCompleted;

    [Header("Advance Notification")]
    [SerializeField] [Range(0f, 5f)] [Tooltip("各地点への到着何秒前にイベントを発火するか（秒）")] 
    private float preCompletionTime = 0.2f;

    [Header("Events (Destination Specific)")]
    [SerializeField] private UnityEvent onReachedA;
    [SerializeField] private UnityEvent onReachedB;
    [SerializeField] private UnityEvent onReachedC;
    [SerializeField] private UnityEvent onReachedD;

    private Coroutine movementCoroutine;
    /// <summary>
    /// Index of the last requested target, kept even if that move is interrupted; with the initial
    /// 0, the first MoveNext goes to B.
    /// </summary>
    private int currentTargetIndex = 0; // 0:A, 1:B, 2:C, 3:D

    private void Awake()
    {
        // Guards the division by duration in MovementRoutine when the field is set to zero from
        // code.
        if (duration <= Mathf.Epsilon) duration = 0.01f;
    }

    private void OnDisable()
    {
        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
            movementCoroutine = null;
        }
    }

    // --- 公開メソッド：地点指定 ---
    public void MoveToA() { currentTargetIndex = 0; StartMoving(positionA, onReachedA); }
    public void MoveToB() { currentTargetIndex = 1; StartMoving(positionB, onReachedB); }
    public void MoveToC() { currentTargetIndex = 2; StartMoving(positionC, onReachedC); }
    public void MoveToD() { currentTargetIndex = 3; StartMoving(positionD, onReachedD); }

    // --- 公開メソッド：シーケンシャル ---
    public void MoveNext()
    {
        // From D (3), (3 + 1) % 4 wraps back to 0, so the object heads to A.
        currentTargetIndex = (currentTargetIndex + 1) % 4;
        switch (currentTargetIndex)
        {
            case 0: MoveToA(); break;
            case 1: MoveToB(); break;
            case 2: MoveToC(); break;
            case 3: MoveToD(); break;
        }
    }

    private void StartMoving(Vector3 target, UnityEvent destinationEvent)
    {
        // An interrupted move fires neither its pre-arrival nor its arrival event, and the new
        // move starts from wherever the object stopped.
        if (movementCoroutine != null) StopCoroutine(movementCoroutine);
        movementCoroutine = StartCoroutine(MovementRoutine(target, destinationEvent));
    }

    private IEnumerator MovementRoutine(Vector3 target, UnityEvent destinationEvent)
    {
        onMovementStarted?.Invoke();

        Vector3 startPos = transform.position;
        float elapsed = 0f;
        bool preEventFired = false;
        // Example: duration 1.0 and preCompletionTime 0.2 give 0.8 seconds; if preCompletionTime
        // exceeds duration, the threshold is 0 and the event fires on the first frame.
        float triggerThreshold = Mathf.Max(0f, duration - preCompletionTime);

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // Clamping keeps the last frame's overshoot from carrying the object past the target.
            float t = Mathf.Clamp01(elapsed / duration);
            transform.position = Vector3.Lerp(startPos, target, t);

            if (!preEventFired && elapsed >= triggerThreshold)
            {
                preEventFired = true;
                onPreMovementCompleted?.Invoke();
            }
            yield return null;
        }

        transform.position = target;
        if (!preEventFired) onPreMovementCompleted?.Invoke();
        
        // Cleared so OnDisable and StartMoving do not stop a coroutine that has already finished,
        // and before the event, so a move that a listener starts keeps its handle.
        movementCoroutine = null;

        // 到着イベントを発火
        destinationEvent?.Invoke();
    }

    // --- 座標キャプチャ用メソッド ---
    [ContextMenu("Set Position A from Current")]
    public void SetPositionA() => positionA = transform.position;

    [ContextMenu("Set Position B from Current")]
    public void SetPositionB() => positionB = transform.position;

    [ContextMenu("Set Position C from Current")]
    public void SetPositionC() => positionC = transform.position;

    [ContextMenu("Set Position D from Current")]
    public void SetPositionD() => positionD = transform.position;
}
