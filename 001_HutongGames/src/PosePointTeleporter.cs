/*
 * Moves a target Transform, or this object when none is set, to one of the position and Euler
 * rotation pairs in the inspector list, chosen by index through TeleportToPose. ApplyPose builds
 * the rotation, zeroes the velocities of a non-kinematic Rigidbody on the target, then writes
 * position and rotation together in local or world space. Yaw-only mode keeps the target's current
 * X and Z angles and replaces only Y.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// エディター上の数値リストから、対象のTransformへ瞬時にポーズを適用するコンポーネント。
/// 物理演算中のオブジェクトに対してもVelocityをリセットして適用することで正確な移動を保証します。
/// </summary>
[DisallowMultipleComponent]
public sealed class PosePointTeleporter : MonoBehaviour
{
    /// <summary> 適用空間の定義 </summary>
    public enum SpaceType { World, Local }

    /// <summary> ログ出力レベルの制御 </summary>
    public enum LogLevel { Off, Error, Verbose }

    [System.Serializable]
    public struct PoseData
    {
        [Tooltip("識別用ラベル")]
        public string label;
        [Tooltip("適用する座標数値")]
        public Vector3 position;
        [Tooltip("適用する回転数値（オイラー角）")]
        public Vector3 eulerAngles;
    }

    [Header("🐞 Debug")]
    [SerializeField] private LogLevel _logLevel = LogLevel.Off;

    [Header("🎯 Target & Mode")]
    [Tooltip("移動対象。Noneの場合は自身。")]
    [SerializeField] private Transform _targetObject;

    [Tooltip("数値をどう扱うか。\nLocal: インスペクター上の数値をそのまま上書き（親との相対位置）\nWorld: シーン全体の絶対座標として上書き")]
    [SerializeField] private SpaceType _space = SpaceType.Local;

    [Tooltip("回転適用時、Y軸(Yaw)のみを反映するか。")]
    [SerializeField] private bool _useYawOnly = false;

    [Header("📊 Pose Database")]
    [Tooltip("テレポート先の数値リスト。")]
    [SerializeField] private List<PoseData> _poseList = new List<PoseData>();

    private Transform _cachedTarget;
    /// <summary>
    /// Target and body are looked up once in Awake, so assigning _targetObject later has no effect.
    /// </summary>
    private Rigidbody _cachedRb;

    private void Awake()
    {
        // 参照をキャッシュして実行時のオーバーヘッドを最小化
        _cachedTarget = _targetObject != null ? _targetObject : transform;
        _cachedTarget.TryGetComponent<Rigidbody>(out _cachedRb);

        // Log checks rely on the enum order Off, Error, Verbose, so errors also show at Verbose.
        if (_poseList.Count == 0 && _logLevel >= LogLevel.Error)
            Debug.LogError($"[PosePointTeleporter] ポーズリストが未設定です: {gameObject.name}", this);
    }

    /// <summary>
    /// インデックスを指定してテレポートを実行。
    /// </summary>
    /// <param name="index">PoseListの配列番号</param>
    public void TeleportToPose(int index)
    {
        if (!this.enabled || _cachedTarget == null) return;

        // Out-of-range indices, including any index on an empty list, are rejected and logged only
        // at Error or Verbose.
        if (index < 0 || index >= _poseList.Count)
        {
            if (_logLevel >= LogLevel.Error) 
                Debug.LogError($"[PosePointTeleporter] 無効なインデックス: {index}", this);
            return;
        }

        ApplyPose(_poseList[index]);
    }

    /// <summary>
    /// 物理演算（Rigidbody）を配慮した座標設定処理。
    /// </summary>
    private void ApplyPose(PoseData data)
    {
        Vector3 targetPos = data.position;
        Quaternion targetRot = Quaternion.Euler(data.eulerAngles);

        // --- Rigidbody 衝突対策 ---
        // ワープ時の残存速度を強制リセットし、テレポート直後の吹き飛びを防止します。
        if (_cachedRb != null && !_cachedRb.isKinematic)
        {
            _cachedRb.velocity = Vector3.zero;
            _cachedRb.angularVelocity = Vector3.zero;
        }

        // 空間に応じた適用
        if (_space == SpaceType.Local)
        {
            if (_useYawOnly)
            {
                // ローカル空間でのYaw補正
                Vector3 curRot = _cachedTarget.localEulerAngles;
                // Only the rotation is reduced to yaw, e.g. current (10, 30, 0) with stored Y 90
                // becomes (10, 90, 0); the position is still the full stored value.
                targetRot = Quaternion.Euler(curRot.x, data.eulerAngles.y, curRot.z);
            }
            // ローカル座標系での同時更新
            _cachedTarget.SetLocalPositionAndRotation(targetPos, targetRot);
        }
        else // World
        {
            if (_useYawOnly)
            {
                // ワールド空間でのYaw補正
                Vector3 curRot = _cachedTarget.eulerAngles;
                targetRot = Quaternion.Euler(curRot.x, data.eulerAngles.y, curRot.z);
            }
            // ワールド座標系での同時更新
            _cachedTarget.SetPositionAndRotation(targetPos, targetRot);
        }

        // Verbose時のみ成功ログを出力
        if (_logLevel == LogLevel.Verbose)
            Debug.Log($"[PosePointTeleporter] '{_cachedTarget.name}' applied Pose[{data.label}] in {_space} space.", this);
    }
}
