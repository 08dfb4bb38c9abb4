/*
 * Sorts each entry of one specific GameObject into this trigger by the speed of the Rigidbody on
 * this object or an ancestor, then invokes the high, medium or low event. An entry counts only if
 * the target is not already inside and the cooldown since the last firing has passed. Leaving the
 * trigger clears only the inside flag.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 接触したGameObjectの移動速度を判定し、指定された速度に応じて3つの異なるイベントを呼び出すスクリプト
/// </summary>
public class SpeedBasedTriggerHandler : MonoBehaviour
{
    [Header("Trigger Settings")]
    [Tooltip("接触を判定したい特定のゲームオブジェクト")]
    [SerializeField] private GameObject targetObject;

    [Header("Speed Thresholds (速度の閾値)")]
    [SerializeField] private float highSpeedThreshold = 5.0f;
    [SerializeField] private float mediumSpeedThreshold = 2.0f;

    [SerializeField] private float coolDownTime = 1.0f;

    [Header("Events")]
    // 判定1：速度が highSpeedThreshold 以上だった時に実行
    public UnityEvent onHighSpeedTrigger;
    
    // 判定2：速度が mediumSpeedThreshold 以上 highSpeedThreshold 未満だった時に実行
    public UnityEvent onMediumSpeedTrigger;
    
    // 判定3：速度が mediumSpeedThreshold 未満だった時に実行
    public UnityEvent onLowSpeedTrigger;

    [Header("Debug")]
    [Tooltip("当たった瞬間の速度（インスペクター確認用）")]
    [SerializeField] private float lastHitSpeedDebug;

    private bool _isInside = false;
    private float _nextCanFireTime = 0f;
    /// <summary>
    /// Found in Start on this object or an ancestor. When none exists, every hit measures 0 and
    /// goes to the low event.
    /// </summary>
    private Rigidbody _parentRigidbody;

    private void Start()
    {
        _parentRigidbody = GetComponentInParent<Rigidbody>();

        if (_parentRigidbody == null)
        {
            Debug.LogWarning($"[{gameObject.name}] Rigidbodyが見つかりません！親オブジェクトにRigidbodyが付いているか確認してください。");
        }
    }

    /// <summary>
    /// 対象オブジェクトが接触した時の処理
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        // ターゲットの判定、重複防止、クールダウンの確認
        if (targetObject != null && other.gameObject == targetObject && !_isInside && Time.time >= _nextCanFireTime)
        {
            // --- 速度の計測 ---
            float currentSpeed = 0f;
            if (_parentRigidbody != null)
            {
                // 親オブジェクトの速度ベクトルの大きさ（magnitude）を取得
                currentSpeed = _parentRigidbody.GetPointVelocity(transform.position).magnitude;
            }
            lastHitSpeedDebug = currentSpeed;

            // --- 速度に基づいた処理を実行 ---
            FireEventBasedOnSpeed(currentSpeed);

            // --- クールダウン処理 ---
            _isInside = true;
            // With coolDownTime 1, an entry within one second of a hit is ignored even if the
            // target exited in between.
            _nextCanFireTime = Time.time + coolDownTime;
        }
    }

    /// <summary>
    /// 対象オブジェクトが離れた時の処理
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        // ターゲットが離れたら「中にいない」状態にリセット
        if (targetObject != null && other.gameObject == targetObject)
        {
            // Exiting leaves the cooldown time untouched, so a re-entry still waits for it.
            _isInside = false;
        }
    }

    /// <summary>
    /// 速度（magnitude）に応じて適切なUnityEventを発火させるメソッド
    /// </summary>
    /// <param name="speed">検知された速度（magnitude）</param>
    private void FireEventBasedOnSpeed(float speed)
    {
        // 1. highSpeedThreshold 以上の速度だった場合
        if (speed >= highSpeedThreshold)
        {
            onHighSpeedTrigger?.Invoke();
            Debug.Log($"[High Speed] Triggered! Speed: {speed:F2}");
        }
        // 2. mediumSpeedThreshold 以上 highSpeedThreshold 未満の速度だった場合
        // (前のifブロックで highSpeedThreshold 未満が確定しているため、ここでは mediumSpeedThreshold 以上という条件だけを判定すればOK)
        else if (speed >= mediumSpeedThreshold)
        {
            onMediumSpeedTrigger?.Invoke();
            Debug.Log($"[Medium Speed] Triggered! Speed: {speed:F2}");
        }
        // 3. mediumSpeedThreshold 未満の速度だった場合
        // (前のifブロックで mediumSpeedThreshold 未満が確定しているため、ここに来た時点でLow確定)
        else
        {
            onLowSpeedTrigger?.Invoke();
            Debug.Log($"[Low Speed] Triggered! Speed: {speed:F2}");
        }
    }
}
