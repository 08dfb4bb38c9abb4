/*
 * Snaps this object's world position and rotation to an entry from a list of named poses, chosen
 * by index or by the first entry whose name matches. OnEnable subscribes the move methods to the
 * two UnityEvents and OnDisable removes them, so invoking those events moves the object only while
 * the component is enabled. Start can apply one default entry by index or by name. Each entry
 * decides separately whether position, rotation or only yaw is applied. logLevel controls warnings
 * for bad lookups and a log line for each applied pose.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Execution order 51 runs this component's callbacks, including the Start default pose, after
/// those of scripts with lower order values.
/// </summary>
[DefaultExecutionOrder(51)]
[DisallowMultipleComponent]
public sealed class WorldPositionListMover : MonoBehaviour
{
    [System.Serializable]
    public class NamedPosition
    {
        [Tooltip("識別用の任意名")]
        public string name = "TargetName";

        [Tooltip("適用するワールド座標")]
        public Vector3 position = Vector3.zero;

        [Tooltip("適用する回転（ワールドのオイラー角）")]
        public Vector3 eulerAngles = Vector3.zero;

        [Tooltip("このエントリで位置を適用するか")]
        public bool applyPosition = true;

        [Tooltip("このエントリで回転を適用するか")]
        public bool applyRotation = true;

        [Tooltip("回転適用をYaw(Y軸)のみに制限。trueの場合、X/Z回転は無視してYのみ適用。")]
        public bool rotationYawOnly = false;
    }

    [System.Serializable]
    public class MoveToIndexEvent : UnityEvent<int> { }

    [System.Serializable]
    public class MoveToNameEvent : UnityEvent<string> { }

    public enum DefaultSelectMode { None, Index, Name }
    /// <summary>
    /// Order matters: the checks use &gt;= Error, so Verbose also logs warnings.
    /// </summary>
    public enum LogLevel { Off, Error, Verbose }

    [Header("📌 名前付きワールド座標リスト")]
    public List<NamedPosition> targetPositions = new List<NamedPosition>();

    [Header("🐞 デバッグログ")]
    [Tooltip("Offを推奨。必要時のみVerboseへ。")]
    public LogLevel logLevel = LogLevel.Off;

    [Header("🚀 起動時のデフォルト適用")]
    public bool applyDefaultOnStart = true;
    public DefaultSelectMode defaultMode = DefaultSelectMode.None;
    public int defaultIndex = 0;
    public string defaultName = "";

    [Header("🔧 インデックス指定で移動")]
    public MoveToIndexEvent onMoveToIndex;

    [Header("🔧 名前指定で移動")]
    public MoveToNameEvent onMoveToName;

    void OnEnable()
    {
        // Adding here and removing in OnDisable keeps enable and disable cycles from stacking
        // duplicate listeners.
        onMoveToIndex.AddListener(MoveToPositionByIndex);
        onMoveToName.AddListener(MoveToPositionByName);
    }

    void OnDisable()
    {
        onMoveToIndex.RemoveListener(MoveToPositionByIndex);
        onMoveToName.RemoveListener(MoveToPositionByName);
    }

    void Start()
    {
        if (!applyDefaultOnStart || defaultMode == DefaultSelectMode.None) return;

        switch (defaultMode)
        {
            case DefaultSelectMode.Index:
                MoveToPositionByIndex(defaultIndex);
                break;
            case DefaultSelectMode.Name:
                MoveToPositionByName(defaultName);
                break;
        }
    }

    /// <summary>
    /// インデックスで指定（Off/Verboseのログ切替対応）
    /// </summary>
    public void MoveToPositionByIndex(int index)
    {
        if (!enabled) return; // 無効なら何もしない

        // With three entries, valid indices are 0 to 2, and 3 is rejected.
        if (index < 0 || index >= targetPositions.Count)
        {
            if (logLevel >= LogLevel.Error)
                Debug.LogWarning($"[WorldPositionListMover] 無効なインデックス: {index}", this);
            return;
        }

        ApplyPose(targetPositions[index], $"Index[{index}] '{targetPositions[index].name}'");
    }

    /// <summary>
    /// 名前で指定（Off/Verboseのログ切替対応）
    /// </summary>
    public void MoveToPositionByName(string targetName)
    {
        if (!enabled) return;
        // Empty names return without a warning, even when logging is on.
        if (string.IsNullOrEmpty(targetName)) return;

        for (int i = 0; i < targetPositions.Count; i++)
        {
            var entry = targetPositions[i];
            // Names compare exactly and case-sensitively; null entries are skipped, and among
            // duplicates the first wins.
            if (entry != null && entry.name == targetName)
            {
                ApplyPose(entry, $"Name '{targetName}'");
                return;
            }
        }

        if (logLevel >= LogLevel.Error)
            Debug.LogWarning($"[WorldPositionListMover] 指定名 '{targetName}' は見つかりませんでした。", this);
    }

    /// <summary>
    /// Y軸のみで回転（Yaw設定）
    /// </summary>
    public void SetYawOnly(float yawDegrees)
    {
        if (!enabled) return;

        // X and Z come from Unity's Euler decomposition of the current rotation, not from any
        // stored values.
        Vector3 currentEuler = transform.rotation.eulerAngles;
        currentEuler.y = yawDegrees;
        transform.rotation = Quaternion.Euler(currentEuler);
    }

    /// <summary>
    /// 現在のワールド位置と回転をリストに追加（任意用途）
    /// </summary>
    public void AddCurrentPoseToList()
    {
        // Names use the count before adding, so three entries give Pos_3; this can repeat a name
        // if entries were removed earlier.
        var newEntry = new NamedPosition
        {
            name = $"Pos_{targetPositions.Count}",
            position = transform.position,
            eulerAngles = transform.eulerAngles,
            applyPosition = true,
            applyRotation = true,
            rotationYawOnly = false
        };
        targetPositions.Add(newEntry);
    }

    /// <summary>
    /// 内部適用処理（Off/Verboseのログ切替対応）
    /// </summary>
    private void ApplyPose(NamedPosition entry, string debugLabel)
    {
        if (entry == null) return;

        if (entry.applyPosition)
        {
            transform.position = entry.position;
        }

        if (entry.applyRotation)
        {
            if (entry.rotationYawOnly)
            {
                Vector3 current = transform.rotation.eulerAngles;
                // Yaw-only keeps the current X and Z angles and takes only Y from the entry.
                transform.rotation = Quaternion.Euler(current.x, entry.eulerAngles.y, current.z);
            }
            else
            {
                transform.rotation = Quaternion.Euler(entry.eulerAngles);
            }
        }

        if (logLevel == LogLevel.Verbose)
            Debug.Log($"[WorldPositionListMover] {gameObject.name} → {debugLabel} | Pos {entry.position}, Rot {entry.eulerAngles}", this);
    }
}
