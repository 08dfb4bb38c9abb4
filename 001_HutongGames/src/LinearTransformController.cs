/*
 * Moves a kinematic Rigidbody from its current pose to one of four serialized points over a fixed
 * duration, with one move running at a time. The MoveTo methods and MoveNext all go through
 * StartTransformation, which records the target index, stops any running move and starts
 * TransformRoutine. The routine steps position, and rotation if enabled, once per physics step and
 * fires a shared early-notice event shortly before arrival. It then snaps to the exact target and
 * fires that destination's own event. The setters only change stored data, so they affect the next
 * move started, not one already in progress.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Rigidbodyの移動を用いて、指定された座標へ段階的な移動を行うスクリプト。
/// Kinematicモードの制約を維持しつつ、均一な速度で移動します。
/// また、各地点への到着直前のイベント発火（プリ・イベント）機能を備えています。
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody))]
public class LinearTransformController : MonoBehaviour
{
    [Header("Transform Points")]
    [SerializeField] private TransformPoint pointA;
    [SerializeField] private TransformPoint pointB;
    [SerializeField] private TransformPoint pointC;
    [SerializeField] private TransformPoint pointD;

    [Header("Movement Settings")]
    [SerializeField, Range(0.1f, 10f), Tooltip("1区間の移動・回転にかかる時間（秒）")]
    private float duration = 1.0f;

    [SerializeField, Tooltip("回転制御を有効にするか")]
    private bool enableRotation;

    [Header("Advance Notification")]
    [SerializeField, Range(0f, 5f), Tooltip("各地点への到着何秒前にイベントを発火するか（秒）")]
    private float preCompletionTime = 0.2f;

    [Header("Events (Common)")]
    [SerializeField] private UnityEvent onTransformStarted;
    [SerializeField] private UnityEvent onPreTransformCompleted;

    [Header("Events (Destination Specific)")]
    [SerializeField] private UnityEvent onReachedA;
    [SerializeField] private UnityEvent onReachedB;
    [SerializeField] private UnityEvent onReachedC;
    [SerializeField] private UnityEvent onReachedD;

    private Rigidbody rb;
    /// <summary>
    /// Handle of the running move, kept so that a new request or OnDisable can stop it.
    /// </summary>
    private Coroutine transformCoroutine;
    /// <summary>
    /// Cached so every physics-step yield reuses one instance instead of allocating a new one.
    /// </summary>
    private WaitForFixedUpdate waitForFixedUpdate;
    
    /// <summary>
    /// Index 0–3 of the last requested point; MoveNext advances from this value.
    /// </summary>
    private int currentTargetIndex = 0;

    [System.Serializable]
    public struct TransformPoint
    {
        [Tooltip("目標のワールド座標")]
        public Vector3 position;
        [Tooltip("目標の回転角度（オイラー角）")]
        public Vector3 rotation;
    }

    private void Awake()
    {
        waitForFixedUpdate = new WaitForFixedUpdate();

        if (!TryGetComponent(out rb))
        {
            Debug.LogError($"Rigidbody not found on {gameObject.name}");
            enabled = false;
            return;
        }

        // Moves are driven by MovePosition and MoveRotation, so the body is forced kinematic;
        // interpolation smooths the physics-step updates between rendered frames.
        rb.isKinematic = true;
        rb.interpolation = RigidbodyInterpolation.Interpolate;

        // Keeps the divisor in TransformRoutine's elapsed / duration positive even if the
        // serialized value is outside the Inspector range.
        if (duration <= Mathf.Epsilon)
        {
            duration = 0.01f;
        }
    }

    /// <summary>
    /// Stopping here means that disabling mid-move leaves the body where it is, and none of that
    /// move's remaining events fire.
    /// </summary>
    private void OnDisable()
    {
        if (transformCoroutine != null)
        {
            StopCoroutine(transformCoroutine);
            transformCoroutine = null;
        }
    }

    // --- Public Methods ---

    public void MoveToA() => StartTransformation(pointA, onReachedA, 0);
    public void MoveToB() => StartTransformation(pointB, onReachedB, 1);
    public void MoveToC() => StartTransformation(pointC, onReachedC, 2);
    public void MoveToD() => StartTransformation(pointD, onReachedD, 3);

    public void MoveNext()
    {
        // Wraps around after D: from index 3, (3 + 1) % 4 = 0, so the next target is A.
        currentTargetIndex = (currentTargetIndex + 1) % 4;
        switch (currentTargetIndex)
        {
            case 0: MoveToA(); break;
            case 1: MoveToB(); break;
            case 2: MoveToC(); break;
            case 3: MoveToD(); break;
        }
    }

    // --- Internal Logic ---

    private void StartTransformation(TransformPoint target, UnityEvent destEvent, int index)
    {
        // Stored before the move starts, so MoveNext continues from the requested point even if
        // this move is later interrupted.
        currentTargetIndex = index;

        // A new request cancels the old move partway through; the new move then starts from
        // wherever the body currently is.
        if (transformCoroutine != null)
        {
            StopCoroutine(transformCoroutine);
        }

        transformCoroutine = StartCoroutine(TransformRoutine(target, destEvent));
    }

    private IEnumerator TransformRoutine(TransformPoint target, UnityEvent destEvent)
    {
        onTransformStarted?.Invoke();

        // The start pose is read fresh for each move, so an interrupted move continues from its
        // current position instead of jumping.
        Vector3 startPos = rb.position;
        Quaternion startRot = rb.rotation;
        Quaternion endRot = Quaternion.Euler(target.rotation);

        float elapsed = 0f;
        bool preEventFired = false;
        // Example: duration 1.0 and preCompletionTime 0.2 give 0.8 s. If preCompletionTime is
        // greater than duration, the threshold is 0 and the event fires on the first step.
        float triggerThreshold = Mathf.Max(0, duration - preCompletionTime);

        while (elapsed < duration)
        {
            // The loop yields WaitForFixedUpdate, so it advances by fixed steps; with 0.02 s
            // steps, a 1 s move takes 50 iterations.
            elapsed += Time.fixedDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);

            // Each step interpolates from the fixed start pose rather than the previous step, so
            // no error builds up across steps.
            rb.MovePosition(Vector3.Lerp(startPos, target.position, t));

            if (enableRotation)
            {
                rb.MoveRotation(Quaternion.Slerp(startRot, endRot, t));
            }

            if (!preEventFired && elapsed >= triggerThreshold)
            {
                preEventFired = true;
                onPreTransformCompleted?.Invoke();
            }

            yield return waitForFixedUpdate;
        }

        // Writes the exact target once the loop ends.
        rb.MovePosition(target.position);
        if (enableRotation)
        {
            rb.MoveRotation(endRot);
        }

        // Fallback that ensures the early-notice event fires exactly once for each move that
        // completes.
        if (!preEventFired)
        {
            onPreTransformCompleted?.Invoke();
        }

        // Cleared only on a normal finish; a stopped routine never gets here. It is cleared before
        // the arrival event, so a move that a listener starts keeps its handle.
        transformCoroutine = null;

        // Fires last, after the handle is cleared and the final pose has been applied.
        destEvent?.Invoke();
    }

    // --- Configuration Setters ---

    public void SetPointA(Vector3 pos, Vector3 rot) { pointA.position = pos; pointA.rotation = rot; }
    public void SetPointB(Vector3 pos, Vector3 rot) { pointB.position = pos; pointB.rotation = rot; }
    public void SetPointC(Vector3 pos, Vector3 rot) { pointC.position = pos; pointC.rotation = rot; }
    public void SetPointD(Vector3 pos, Vector3 rot) { pointD.position = pos; pointD.rotation = rot; }
    public void SetRotationEnable(bool isEnabled) => enableRotation = isEnabled;
}
