/*
 * Tracks where a target Transform lies along the line from _pointA to _pointB and fires OnReachedB
 * or OnReachedA as it reaches either end, strictly alternating. Update recomputes the normalized
 * progress each frame and checks only the threshold of the end currently awaited.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 掴んだ対象（手など）が始点と終点の間を移動し、
/// それぞれの地点に至った時点でイベントを実行する汎用コンポーネント。
/// </summary>
public class ProximityEventTrigger : MonoBehaviour
{
    [Header("Reference Points")]
    [SerializeField, Tooltip("始点となるTransform")]
    private Transform _pointA;

    [SerializeField, Tooltip("終点となるTransform")]
    private Transform _pointB;

    [SerializeField, Tooltip("追跡対象（手やオブジェクト）のTransform")]
    private Transform _targetTransform;

    [Header("Threshold Settings")]
    [Range(0f, 0.4f), Tooltip("A地点に到達したと判定する正規化閾値 (0.0 = A地点)")]
    [SerializeField] private float _thresholdA = 0.1f;

    [Range(0.6f, 1f), Tooltip("B地点に到達したと判定する正規化閾値 (1.0 = B地点)")]
    [SerializeField] private float _thresholdB = 0.9f;

    [Header("Events")]
    public UnityEvent OnReachedA;
    public UnityEvent OnReachedB;

    [Header("Debug Status (Read Only)")]
    [SerializeField] private float _currentProgress;
    /// <summary>
    /// The awaited end flips only when its threshold is met; the slider ranges keep _thresholdA at
    /// most 0.4 and _thresholdB at least 0.6, so the gap between them stops repeated firing near
    /// one end.
    /// </summary>
    [SerializeField] private bool _isWaitingForB = true;

    /// <summary>
    /// Missing references disable the component. The start state depends on which half the target
    /// is in: at 0.2 it waits for B, so reaching 0.9 fires OnReachedB, and it must then return to
    /// 0.1 or below for OnReachedA.
    /// </summary>
    private void Awake()
    {
        if (_pointA == null || _pointB == null || _targetTransform == null)
        {
            enabled = false;
            return;
        }

        // 初期位置に応じて待機状態を決定
        _isWaitingForB = CalculateProgress() < 0.5f;
    }

    private void Update()
    {
        _currentProgress = CalculateProgress();

        if (_isWaitingForB)
        {
            // B地点待機中
            if (_currentProgress >= _thresholdB)
            {
                _isWaitingForB = false;
                OnReachedB?.Invoke();
            }
        }
        else
        {
            // A地点待機中
            if (_currentProgress <= _thresholdA)
            {
                _isWaitingForB = true;
                OnReachedA?.Invoke();
            }
        }
    }

    private float CalculateProgress()
    {
        Vector3 lineVec = _pointB.position - _pointA.position;
        float sqrMag = lineVec.sqrMagnitude;

        if (sqrMag < Mathf.Epsilon) return 0f;

        // 内積を用いて始点からの投影比率を算出
        float dot = Vector3.Dot(_targetTransform.position - _pointA.position, lineVec);
        return Mathf.Clamp01(dot / sqrMag);
    }

    private void OnDrawGizmos()
    {
        if (_pointA == null || _pointB == null) return;
        Gizmos.color = Color.gray;
        Gizmos.DrawLine(_pointA.position, _pointB.position);
        if (_targetTransform != null)
        {
            Gizmos.color = _isWaitingForB ? Color.blue : Color.red;
            Gizmos.DrawWireSphere(_targetTransform.position, 0.05f);
        }
    }
}
