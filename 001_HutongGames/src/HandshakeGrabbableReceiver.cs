/*
 * Forwards a grab attempt to HandshakeSystem.InitiateHandshake only when the grabbing transform is
 * close enough to this object. Awake disables the component and logs an error when no
 * HandshakeSystem is assigned.
 */
using UnityEngine;

/// <summary>
/// 掴み判定を受け取り、HandshakeSystemに握手開始を指示する中継コンポーネント。
/// AutoHandなどのグラブシステムから呼び出される。
/// </summary>
public class HandshakeGrabbableReceiver : MonoBehaviour
{
    [Header("Integration")]
    [SerializeField] private HandshakeSystem handshakeSystem;

    [Header("Settings")]
    [Tooltip("握手が成立する距離の二乗")]
    [SerializeField] private float activationSqrDistance = 0.04f; // 0.2m^2

    private void Awake()
    {
        if (handshakeSystem == null)
        {
            Debug.LogError($"[{name}] HandshakeSystem is not assigned.");
            enabled = false;
        }
    }

    /// <summary>
    /// 掴み判定のメッセージを受け取った際に呼び出されます。
    /// </summary>
    public void OnGrabAttempt(Transform interactorTransform)
    {
        if (interactorTransform == null) return;

        // 距離チェック
        float sqrDist = (transform.position - interactorTransform.position).sqrMagnitude;
        // Squared distances are compared, so no square root is needed. With 0.04, meaning 0.2 m, a
        // hand 0.15 m away gives 0.0225 and starts the handshake.
        if (sqrDist <= activationSqrDistance)
        {
            // HandshakeSystemに握手の開始を委譲
            handshakeSystem.InitiateHandshake();
        }
    }
}
