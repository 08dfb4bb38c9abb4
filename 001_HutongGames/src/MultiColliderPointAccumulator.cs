/*
 * Accumulates a 0–100 point total while tagged colliders overlap any of several source colliders
 * and are also listed as targets. Each source gets a ColliderTriggerRelay, which forwards its
 * enter and exit callbacks to HandleTriggerEvent. That handler keeps the (source, other) pairs in
 * overlapPairs and the distinct overlapping colliders in activeOverlaps. Each frame Update reads
 * that set: after a start delay, it adds pointIncreaseRate per second whenever an overlapping
 * collider appears in targetColliders. GetCurrentPoint exposes the total.
 */
using UnityEngine;

public class MultiColliderPointAccumulator : MonoBehaviour
{
    [Header("設定項目")]
    [SerializeField] private Collider[] sourceColliders;        // 監視対象（複数）
    [SerializeField] private Collider[] targetColliders;        // 重なってるかチェック対象
    [SerializeField] private string targetTag = "Target";      // 条件となるタグ
    [SerializeField] private float pointIncreaseRate = 10f;    // 1秒あたりの加算値
    [SerializeField] private float delayBeforeAdding = 1f;     // 加算開始までの遅延(秒)
    /// <summary>
    /// The Range attribute only limits editing in the Inspector; Update keeps the same 0..100
    /// bounds with Mathf.Clamp.
    /// </summary>
    [SerializeField, Range(0f, 100f)] private float currentPoint; // 現在のポイント

    /// <summary>
    /// isAddingPoints is true while at least one matching collider overlaps. delayTimer counts down
    /// from delayBeforeAdding each time that flag turns true.
    /// </summary>
    private bool isAddingPoints = false;
    private float delayTimer = 0f;

    private readonly System.Collections.Generic.HashSet<Collider> activeOverlaps = new System.Collections.Generic.HashSet<Collider>();

    // 各 (source, other) の重なりを保持
    private readonly System.Collections.Generic.HashSet<(Collider, Collider)> overlapPairs = new System.Collections.Generic.HashSet<(Collider, Collider)>();

    #region UnityLifecycle

    void OnEnable()
    {
        // Subscribing on enable and unsubscribing on disable keeps a disabled accumulator from
        // receiving relay events.
        RegisterTriggers(true);
    }

    void OnDisable()
    {
        RegisterTriggers(false);
    }

    #endregion

    #region TriggerHandling

    private void RegisterTriggers(bool enable)
    {
        foreach (var source in sourceColliders)
        {
            if (source != null)
            {
                // A relay is added to any source that lacks one. It stays on that object after
                // this component is disabled; only the handler is removed.
                var relay = source.GetComponent<ColliderTriggerRelay>();
                if (relay == null)
                    relay = source.gameObject.AddComponent<ColliderTriggerRelay>();

                if (enable)
                    relay.OnTriggerEvent += HandleTriggerEvent;
                else
                    relay.OnTriggerEvent -= HandleTriggerEvent;
            }
        }
    }

    private void HandleTriggerEvent(Collider source, Collider other, bool isEnter)
    {
        Debug.Log("[DEBUG] " + source.name + (isEnter ? " に" : " から") + " " + other.name + (isEnter ? " 入った" : " 出た"));

        // An empty targetTag accepts every collider. Ignored colliders are never recorded, so
        // their exits fail the Contains check and change nothing.
        if (!IsTagMatch(other))
        {
            Debug.Log("[DEBUG] 無視: " + other.name + " は Tag " + targetTag + " ではない");
            return;
        }

        if (isEnter)
        {
            overlapPairs.Add((source, other));
            activeOverlaps.Add(other);
            Debug.Log("[DEBUG] 重なり追加");

            // An overlap that arrives while points are already being added does not restart the
            // delay.
            if (!isAddingPoints)
            {
                delayTimer = delayBeforeAdding;
                isAddingPoints = true;
            }
        }
        else
        {
            if (activeOverlaps.Contains(other))
            {
                overlapPairs.Remove((source, other));
                // Any remaining pair for the same collider ends the handler early, so that
                // collider is not removed.
                foreach (var pair in overlapPairs)
                {
                    if (pair.Item2 == other)
                        return;
                }
                activeOverlaps.Remove(other);
                Debug.Log("[DEBUG] 重なり解除");

                // Scoring stops only when the last overlap leaves. When two sources touch one
                // collider, it stays until it has left both.
                if (activeOverlaps.Count == 0)
                {
                    isAddingPoints = false;
                }
            }
        }
    }

    void Update()
    {
        if (isAddingPoints)
        {
            // The frame that brings delayTimer to zero or below still returns, so adding starts on
            // the next frame.
            if (delayTimer > 0f)
            {
                delayTimer -= Time.deltaTime;
                return; // 遅延中は加算しない
            }

            // 対象コライダー内に重なっている対象があれば加算
            bool isInTarget = false;
            // Overlap alone is not enough: only colliders also listed in targetColliders earn
            // points. Any tagged overlap still keeps the adding state and the delay running.
            foreach (var col in activeOverlaps)
            {
                if (IsTargetCollider(col))
                {
                    isInTarget = true;
                    break;
                }
            }

            if (isInTarget)
            {
                // Example: a rate of 10 and a 0.02 s frame add 0.2. Starting from 0, the total
                // reaches the cap of 100 after 10 seconds of overlap.
                float increase = pointIncreaseRate * Time.deltaTime;
                currentPoint = Mathf.Clamp(currentPoint + increase, 0f, 100f);

                Debug.Log($"[DEBUG] ポイント加算: {increase:F2} => 現在 {currentPoint:F2}");
            }
        }
    }

    #endregion

    #region CheckMethods

    private bool IsTagMatch(Collider other)
    {
        return string.IsNullOrEmpty(targetTag) || other.CompareTag(targetTag);
    }

    private bool IsTargetCollider(Collider other)
    {
        foreach (var col in targetColliders)
        {
            if (col != null && other == col)
                return true;
        }
        return false;
    }


    public float GetCurrentPoint()
    {
        return currentPoint;
    }
    #endregion
}

public class ColliderTriggerRelay : MonoBehaviour
{
    public delegate void TriggerEvent(Collider source, Collider other, bool isEnter);
    public event TriggerEvent OnTriggerEvent;

    void OnTriggerEnter(Collider other)
    {
        Debug.Log("[DEBUG] " + this.name + " に " + other.name + " が入った");
        // The source passed on is the first Collider that GetComponent finds on this GameObject.
        OnTriggerEvent?.Invoke(this.GetComponent<Collider>(), other, true);
    }

    void OnTriggerExit(Collider other)
    {
        Debug.Log("[DEBUG] " + this.name + " から " + other.name + " が出た");
        OnTriggerEvent?.Invoke(this.GetComponent<Collider>(), other, false);
    }
}
