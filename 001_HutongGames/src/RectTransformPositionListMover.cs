/*
 * Switches this object's RectTransform between named 2D poses, each an anchoredPosition plus a
 * rotation about Z, with per-entry flags for which part to apply. Poses are chosen by index or by
 * name in one of three ways: directly, through two UnityEvents it subscribes to while enabled, or
 * once in Start from the configured default. All of these paths go through ApplyPose. SetRotationZ
 * sets only the rotation, outside the list, and logLevel gates both the warnings for bad input and
 * the verbose log of each applied pose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// RectTransform の位置・Z回転 を切り替えるクラス（UI演出専用）
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(RectTransform))]
public sealed class RectTransformPositionListMover : MonoBehaviour
{
    /// <summary>
    /// The order matters: checks of the form &gt;= Error treat Verbose as including Error, so
    /// warnings show at both levels.
    /// </summary>
    public enum LogLevel
    {
        Off,
        Error,
        Verbose
    }

    [Serializable]
    public class NamedRectPose
    {
        [Tooltip("適用する回転（Z軸回転を想定 / 度数）")]
        public float rotationZ;
        [Tooltip("識別用の任意名")]
        public string name = "TargetName";

        [Tooltip("適用する anchoredPosition")]
        public Vector2 anchoredPosition = Vector2.zero;
        
        [Tooltip("このエントリで位置を適用するか")]
        public bool applyPosition = true;
        
        [Tooltip("このエントリで回転を適用するか")]
        public bool applyRotation = true;
    }

    [Header("📌 名前付きUI座標リスト")]
    public List<NamedRectPose> targetPoses = new List<NamedRectPose>();

    [Header("🚀 起動時のデフォルト適用")]
    public bool applyDefaultOnStart = true;
    public DefaultSelectMode defaultMode = DefaultSelectMode.None;
    public int defaultIndex = 0;
    public string defaultName = "";

    [Header("🐞 デバッグログ")]
    [Tooltip("Offを推奨。必要時のみVerboseへ。")]
    public LogLevel logLevel = LogLevel.Off;

    [Serializable]
    public class MoveToIndexEvent : UnityEngine.Events.UnityEvent<int> { }

    [Serializable]
    public class MoveToNameEvent : UnityEngine.Events.UnityEvent<string> { }

    public enum DefaultSelectMode
    {
        None,
        Index,
        Name
    }

    [Header("🔧 UnityEvent")]
    public MoveToIndexEvent onMoveToIndex;
    public MoveToNameEvent onMoveToName;

    private RectTransform _rectTransform;

    private void Awake()
    {
        // The RectTransform is cached once here, and the Move and rotation methods use this field
        // without a null check.
        _rectTransform = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        // Listeners are added here and removed in OnDisable, so the events drive this object only
        // while it is enabled.
        onMoveToIndex.AddListener(MoveToByIndex);
        onMoveToName.AddListener(MoveToByName);
    }

    private void OnDisable()
    {
        onMoveToIndex.RemoveListener(MoveToByIndex);
        onMoveToName.RemoveListener(MoveToByName);
    }

    private void Start()
    {
        if (!applyDefaultOnStart || defaultMode == DefaultSelectMode.None)
        {
            return;
        }

        // None was already handled above, so only Index and Name reach this switch.
        switch (defaultMode)
        {
            case DefaultSelectMode.Index:
                MoveToByIndex(defaultIndex);
                break;
            case DefaultSelectMode.Name:
                MoveToByName(defaultName);
                break;
        }
    }

    public void MoveToByIndex(int index)
    {
        if (!enabled)
        {
            return;
        }

        // An invalid index is logged as a warning at Error or Verbose level and is otherwise
        // ignored.
        if (index < 0 || index >= targetPoses.Count)
        {
            if (logLevel >= LogLevel.Error)
            {
                Debug.LogWarning($"[RectTransformPositionListMover] 無効なインデックス: {index}", this);
            }
            return;
        }

        ApplyPose(targetPoses[index], $"Index[{index}] '{targetPoses[index].name}'");
    }

    public void MoveToByName(string targetName)
    {
        if (!enabled)
        {
            return;
        }

        if (string.IsNullOrEmpty(targetName))
        {
            if (logLevel >= LogLevel.Error)
            {
                Debug.LogWarning("[RectTransformPositionListMover] 空の名前が指定されました。", this);
            }
            return;
        }

        // Null entries are skipped and the first matching name wins, so later entries with the
        // same name can't be reached by name.
        for (int i = 0; i < targetPoses.Count; i++)
        {
            NamedRectPose entry = targetPoses[i];
            if (entry != null && entry.name == targetName)
            {
                ApplyPose(entry, $"Name '{targetName}'");
                return;
            }
        }

        if (logLevel >= LogLevel.Error)
        {
            Debug.LogWarning($"[RectTransformPositionListMover] 指定名 '{targetName}' が見つかりません。", this);
        }
    }

    public void SetRotationZ(float zDegrees)
    {
        if (!enabled)
        {
            return;
        }

        // The X and Y rotations are reset to 0, and the position is not changed.
        _rectTransform.localRotation = Quaternion.Euler(0f, 0f, zDegrees);

        if (logLevel == LogLevel.Verbose)
        {
            Debug.Log($"[RectTransformPositionListMover] RotationZ 適用: {zDegrees}°", this);
        }
    }

    private void ApplyPose(NamedRectPose entry, string debugLabel)
    {
        if (entry == null)
        {
            return;
        }

        if (entry.applyPosition)
        {
            // anchoredPosition is measured from the anchors rather than the parent's pivot, so the
            // same value lands elsewhere if the anchors change.
            _rectTransform.anchoredPosition = entry.anchoredPosition;
        }

        if (entry.applyRotation)
        {
            // Only Z is kept, and any X or Y tilt on the object is replaced by 0.
            _rectTransform.localRotation = Quaternion.Euler(0f, 0f, entry.rotationZ);
        }

        // The label tells whether an index or a name lookup led to this pose.
        if (logLevel == LogLevel.Verbose)
        {
            Debug.Log($"[RectTransformPositionListMover] {gameObject.name} → {debugLabel} | " +
                      $"Pos {entry.anchoredPosition}, RotZ {entry.rotationZ}, " +
                      $"ApplyPos={entry.applyPosition}, ApplyRot={entry.applyRotation}", this);
        }
    }
}
