/*
 * Measures the distance between an anchor Transform and a Rigidbody on each physics tick and
 * raises a release event whenever it exceeds a threshold.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 監視対象間の距離が閾値を超えた際に解放イベントを発火するコンポーネント。
/// </summary>
public class JointDistanceGuard: MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    [Tooltip("アバター側のアンカーTransform")]
    private Transform anchorTransform;

    [SerializeField]
    [Tooltip("Jointで繋がっているGrab対象のオブジェクト")]
    private Rigidbody connectedObject;

    [Header("Threshold Settings")]
    [SerializeField]
    [Range(0.01f, 0.5f)]
    [Tooltip("この距離（メートル）を超えたら強制解放します")]
    private float releaseDistanceThreshold = 0.2f;

    [Header("Events")]
    public UnityEvent OnForceReleaseRequested;

    /// <summary>
    /// The threshold is stored squared, so 0.2 m becomes 0.04 and the check needs no square root.
    /// </summary>
    private float _sqrThreshold;

    private void Awake()
    {
        if (anchorTransform == null || connectedObject == null)
        {
            Debug.LogError($"[{name}] References are missing.");
            enabled = false;
            return;
        }
        
        // 事前に二乗値を計算して平方根計算を回避
        _sqrThreshold = releaseDistanceThreshold * releaseDistanceThreshold;
    }

    private void FixedUpdate()
    {
        // 距離の二乗を計算
        Vector3 diff = anchorTransform.position - connectedObject.position;
        float sqrDistance = diff.sqrMagnitude;

        // The event fires on every tick the distance stays above the limit, not once per crossing.
        if (sqrDistance > _sqrThreshold)
        {
            OnForceReleaseRequested?.Invoke();
        }
    }

    private void OnValidate()
    {
        // Keeps the squared value in step when the threshold is edited in the inspector.
        _sqrThreshold = releaseDistanceThreshold * releaseDistanceThreshold;
    }
}
