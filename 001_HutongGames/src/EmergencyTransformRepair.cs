/*
 * Restores a saved local position, rotation and scale whenever the local position becomes NaN or
 * infinite. Awake saves the starting values if they are finite. Update checks each frame, also in
 * edit mode because of ExecuteAlways. ForceRestore writes the saved values back and stops any
 * Rigidbody.
 */
using UnityEngine;

/// <summary>
/// 物理演算による異常値を検知し、指定したトランスフォーム情報を強制的に復元するクラス。
/// </summary>
[ExecuteAlways]
public class EmergencyTransformRepair : MonoBehaviour
{
    [Header("Saved Transform")]
    [SerializeField] private Vector3 _targetPosition;
    /// <summary>
    /// These defaults stay in use until something is recorded, so a restore before any recording
    /// applies them.
    /// </summary>
    [SerializeField] private Quaternion _targetRotation = Quaternion.identity;
    [SerializeField] private Vector3 _targetScale = Vector3.one;

    /// <summary>
    /// 開始時の正常な値を保存します。
    /// </summary>
    private void Awake()
    {
        // 初期チェック
        if (!IsInvalid(transform.localPosition))
        {
            // An invalid position at startup is not saved, so the earlier serialized values stay
            // as the restore target.
            RecordCurrentTransform();
        }
    }

    /// <summary>
    /// 現在のトランスフォーム情報を「正しい位置」として記録します。
    /// 競技開始前やエディタ上で配置完了時に手動（またはボタンから）呼び出します。
    /// </summary>
    public void RecordCurrentTransform()
    {
        _targetPosition = transform.localPosition;
        _targetRotation = transform.localRotation;
        _targetScale = transform.localScale;
        Debug.Log($"[{name}] Current Transform Recorded.");
    }

    /// <summary>
    /// 保存されたトランスフォーム情報を強制的に適用します。
    /// </summary>
    public void ForceRestore()
    {
        transform.localPosition = _targetPosition;
        transform.localRotation = _targetRotation;
        transform.localScale = _targetScale;
        
        // 速度を殺して完全に復元する
        if (TryGetComponent<Rigidbody>(out var rb))
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            // Sleep keeps the body still until a collision or a force wakes it.
            rb.Sleep(); // 物理演算を一度休ませる
        }
        
        Debug.Log($"[{name}] Transform Restored to Saved Position.");
    }

    private void Update()
    {
        // 座標が異常（削除ボタンを押された、物理破綻した等）であれば即座に復元
        if (IsInvalid(transform.localPosition))
        {
            // Only the local position is tested; rotation and scale are restored but not checked.
            ForceRestore();
        }
    }

    /// <summary>
    /// NaNや無限大の異常値がないかチェックします。
    /// </summary>
    private bool IsInvalid(Vector3 v)
    {
        return float.IsNaN(v.x) || float.IsInfinity(v.x) ||
               float.IsNaN(v.y) || float.IsInfinity(v.y) ||
               float.IsNaN(v.z) || float.IsInfinity(v.z);
    }
}
