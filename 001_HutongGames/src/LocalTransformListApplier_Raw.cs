/*
 * Applies one entry from a serialized list of named local poses to a target Transform by writing
 * localPosition and localRotation directly. The world result therefore depends on the parent's
 * scale and rotation. Entries are chosen by index or by name. Both selectors do nothing while the
 * component is disabled, and both use Apply, which writes only the parts an entry enables and then
 * fires that entry's onApplied event. Start applies defaultIndex once when it is zero or more.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// localPosition / localRotation を直接代入する（親スケールの影響あり）
/// 補正なしモデル向け（リストの値をそのまま適用）
/// </summary>
[DisallowMultipleComponent]
public class LocalTransformListApplier_Raw : MonoBehaviour
{
    [Header("■ 対象（未指定ならこのTransform）")]
    [SerializeField] private Transform target;

    [Header("■ LocalTransform リスト（RAW）")]
    [SerializeField] private NamedLocalTransform[] transforms;

    [Header("■ デバッグ")]
    [SerializeField] private bool enableDebugLog;

    [Header("■ デフォルト適用")]
    [SerializeField] private int defaultIndex = -1;

    /*───────────────────────────────*/

    private void Reset() => target = transform;

    private void Awake()
    {
        if (target == null)
            target = transform;
    }

    private void Start()
    {
        if (defaultIndex >= 0)
            ApplyIndex(defaultIndex);
    }

    /*───────────────────────────────*/

    public void ApplyIndex(int index)
    {
        if (!enabled) return;

        // A missing list or an out-of-range index is ignored; the warning appears only when debug
        // logging is on.
        if (transforms == null ||
            index < 0 ||
            index >= transforms.Length)
        {
            if (enableDebugLog)
                Debug.LogWarning("[LocalTransformListApplier_Raw] Index out of range", this);
            return;
        }

        Apply(transforms[index]);
    }

    public void ApplyByName(string transformName)
    {
        if (!enabled) return;
        if (transforms == null) return;

        for (int i = 0; i < transforms.Length; i++)
        {
            // The first entry with a matching name wins, so later duplicates are never reached;
            // string == compares ordinally and is case-sensitive.
            if (transforms[i].name == transformName)
            {
                Apply(transforms[i]);
                return;
            }
        }

        if (enableDebugLog)
            Debug.LogWarning($"[LocalTransformListApplier_Raw] Name not found: {transformName}", this);
    }

    /*───────────────────────────────*/

    private void Apply(NamedLocalTransform entry)
    {
        if (target == null)
            return;

        // ---------- Position（Raw代入） ----------
        if (entry.applyPosition)
        {
            // Example: under a parent scaled 2, a localPosition of (0,1,0) places the target 2
            // world units above the parent.
            target.localPosition = entry.localPosition;
        }

        // ---------- Rotation（Raw代入・親基準Local） ----------
        if (entry.applyRotation)
        {
            // Euler angles in degrees, relative to the parent's rotation.
            target.localRotation =
                Quaternion.Euler(entry.localEulerAngles);
        }

        if (enableDebugLog)
        {
            Debug.Log(
                $"[LocalTransformListApplier_Raw] Applied : {entry.name}\n" +
                $" localPosition={entry.localPosition}\n" +
                $" localRotationEuler={entry.localEulerAngles}\n" +
                $" parentScale=" +
                (target.parent != null ? target.parent.localScale.ToString() : "none"),
                this);
        }

        // Fires even if the entry applied neither position nor rotation.
        entry.onApplied?.Invoke();
    }

    /*===============================*/

    [Serializable]
    public class NamedLocalTransform
    {
        public string name;

        [Header("■ localPosition（そのまま代入）")]
        public Vector3 localPosition;

        [Header("■ localRotation（Euler・そのまま代入）")]
        public Vector3 localEulerAngles;

        [Tooltip("適用後に呼ばれるイベント")]
        public UnityEvent onApplied;

        [Tooltip("位置を適用する")]
        public bool applyPosition = true;
        [Tooltip("回転を適用する")]
        public bool applyRotation = true;
    }
}
