/*
 * Saves a target's world position and rotation in Awake and puts them back when
 * ResetToInitialTransform is called. It can also zero the linked Rigidbody's velocities and put it
 * to sleep. The isKinematic setting is left alone, and position and rotation can each be turned
 * off separately.
 */
using UnityEngine;

/// <summary>
/// モーションコンポーネントが触れない Rigidbody / Transform を対象に、
/// 初期 Transform 状態へ復帰させる。
/// 参照前提ゲームオブジェクトはシーンビルダーが配置するため、
/// 組み込み用プレハブには Rigidbody を持たせないこと。
/// </summary>
public class ExternalRigidbodyTransformReset : MonoBehaviour
{
    [Header("Reset Target")]
    [Tooltip("位置・回転を戻したい Transform（未設定時はこの GameObject）")]
    [SerializeField] private Transform resetTarget;

    [Tooltip("物理リセット対象の Rigidbody（未設定時は resetTarget から取得）")]
    [SerializeField] private Rigidbody targetRigidbody;

    [Header("Reset Options")]
    [SerializeField] private bool resetPosition = true;
    [SerializeField] private bool resetRotation = true;

    [Header("Physics Reset (Kinematic変更なし)")]
    [SerializeField] private bool resetVelocity = true;
    [SerializeField] private bool forceSleep = true;

    [Header("Debug")]
    [SerializeField] private bool enableDebugLog = false;

    private Vector3 _initialPosition;
    private Quaternion _initialRotation;

    private void Awake()
    {
        if (resetTarget == null)
        {
            resetTarget = transform;
        }

        if (targetRigidbody == null)
        {
            // The Rigidbody is looked up on the reset target, not on this object, and may stay
            // null.
            targetRigidbody = resetTarget.GetComponent<Rigidbody>();
        }

        // World-space values are saved, so moving the parent later still restores the same world
        // pose.
        _initialPosition = resetTarget.position;
        _initialRotation = resetTarget.rotation;
    }

    /// <summary>
    /// 外部から呼ぶリセット処理
    /// </summary>
    public void ResetToInitialTransform()
    {
        // Velocities are cleared before the transform is written, so the body does not carry old
        // momentum away from the restored pose.
        if (targetRigidbody != null && resetVelocity)
        {
            targetRigidbody.velocity = Vector3.zero;
            targetRigidbody.angularVelocity = Vector3.zero;

            // Sleep runs only when velocity reset is also enabled.
            if (forceSleep)
            {
                targetRigidbody.Sleep();
            }
        }

        // Transform 復元（Motion 以降に適用する前提）
        if (resetPosition)
        {
            resetTarget.position = _initialPosition;
        }

        if (resetRotation)
        {
            resetTarget.rotation = _initialRotation;
        }

        if (enableDebugLog)
        {
            Debug.Log($"[{nameof(ExternalRigidbodyTransformReset)}] Reset executed for {resetTarget.name}");
        }
    }
}
