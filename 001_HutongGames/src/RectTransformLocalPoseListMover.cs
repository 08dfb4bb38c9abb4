/*
 * Snaps this object's RectTransform to one of a list of stored local poses. Each pose holds a
 * local position, Euler rotation and flags choosing which of the two to apply. A pose is picked by
 * list index or by name in one of three ways: directly, through the two UnityEvents this component
 * subscribes to while enabled, or once in Start from the configured default. Every path ends in
 * ApplyPose, and AddCurrentPoseToList records the current transform as a new entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 推奨：UIアニメーション代わりにRectTransformの localPosition / localRotation を切り替えるクラス
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(RectTransform))]
public sealed class RectTransformLocalPoseListMover : MonoBehaviour
{
    public enum LogLevel
    {
        Off,
        Error,
        Verbose
    }

    [Serializable]
    public class NamedRectLocalPose
    {
        public string name = "TargetName";
        public Vector3 localPosition = Vector3.zero;
        public Vector3 localEulerAngles = Vector3.zero; 
        public bool applyPosition = true;
        public bool applyRotation = true;
    }

    [Header("📌 名前付き RectTransform ローカル姿勢リスト")]
    public List<NamedRectLocalPose> targetPoses = new List<NamedRectLocalPose>();

    [Header("🚀 起動時のデフォルト適用")]
    public bool applyDefaultOnStart = true;
    public DefaultSelectMode defaultMode = DefaultSelectMode.None;
    public int defaultIndex = 0;
    public string defaultName = "";

    [Header("🐞 デバッグログ")]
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
        // If no RectTransform is found, the component turns itself off and the Move methods return
        // early.
        if (!TryGetComponent(out _rectTransform))
        {
            enabled = false;
        }
    }

    private void OnEnable()
    {
        // Listeners are added here and removed in OnDisable, so invoking these events moves the
        // object only while it is enabled.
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

        // Start runs after Awake and OnEnable, so the RectTransform is already cached when the
        // default pose is applied.
        if (defaultMode == DefaultSelectMode.Index)
        {
            MoveToByIndex(defaultIndex);
        }
        else if (defaultMode == DefaultSelectMode.Name)
        {
            MoveToByName(defaultName);
        }
    }

    public void MoveToByIndex(int index)
    {
        // Invalid indices are ignored without logging.
        if (!enabled || index < 0 || index >= targetPoses.Count)
        {
            return;
        }

        ApplyPose(targetPoses[index]);
    }

    public void MoveToByName(string targetName)
    {
        if (!enabled || string.IsNullOrEmpty(targetName))
        {
            return;
        }

        for (int i = 0; i < targetPoses.Count; i++)
        {
            // Null entries are skipped, and with duplicate names the first match wins.
            if (targetPoses[i] != null && targetPoses[i].name == targetName)
            {
                ApplyPose(targetPoses[i]);
                return;
            }
        }
    }

    public void AddCurrentPoseToList()
    {
        // The RectTransform is fetched lazily so this method also works before Awake has run.
        if (_rectTransform == null)
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        // The name uses the current count, so it can repeat an existing name. For example, after
        // Pose_1 is removed from Pose_0..Pose_2, the count is 2 and the new entry is named Pose_2
        // again, which MoveToByName can never reach.
        NamedRectLocalPose newPose = new NamedRectLocalPose
        {
            name = $"Pose_{targetPoses.Count}",
            localPosition = _rectTransform.localPosition,
            localEulerAngles = _rectTransform.localEulerAngles,
            applyPosition = true,
            applyRotation = true
        };

        targetPoses.Add(newPose);
    }

    private void ApplyPose(NamedRectLocalPose entry)
    {
        if (entry == null)
        {
            return;
        }

        if (entry.applyPosition)
        {
            _rectTransform.localPosition = entry.localPosition;
        }

        if (entry.applyRotation)
        {
            // The stored Euler angles are rebuilt into a quaternion, so the X, Y and Z rotations
            // are all applied.
            _rectTransform.localRotation = Quaternion.Euler(entry.localEulerAngles);
        }
    }
}
