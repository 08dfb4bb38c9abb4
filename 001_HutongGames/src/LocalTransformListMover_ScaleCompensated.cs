/*
 * Moves a target Transform to entries from a serialized list of named poses. Each position is
 * given in parent-oriented units intended to be unaffected by the parent's scale. MoveToIndex and
 * MoveToName select an entry and pass it to ApplyTransform. ApplyTransform converts the position
 * through the parent when there is one, sets the local rotation, optionally logs, and fires the
 * entry's onApplied event. Both selectors do nothing while the component is disabled, and Start
 * applies defaultIndex once when it is zero or more.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 親 scale に非依存でローカル座標（m 感覚）へ移動する
/// </summary>
[DisallowMultipleComponent]
public class LocalTransformListMover_ScaleCompensated : MonoBehaviour
{
    [Header("■ 対象（未指定ならこのTransform）")]
    [SerializeField] private Transform target;

    [Header("■ ローカルTransformリスト（scale補正あり）")]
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
            MoveToIndex(defaultIndex);
    }

    /*───────────────────────────────*/

    public void MoveToIndex(int index)
    {
        if (!enabled) return;

        if (transforms == null ||
            index < 0 ||
            index >= transforms.Length)
        {
            if (enableDebugLog)
                Debug.LogWarning("[LocalTransformListMover_ScaleCompensated] Index out of range", this);
            return;
        }

        ApplyTransform(transforms[index]);
    }

    public void MoveToName(string transformName)
    {
        if (!enabled) return;

        if (transforms == null) return;

        // The first entry with a matching name is used; string == compares ordinally and is
        // case-sensitive.
        for (int i = 0; i < transforms.Length; i++)
        {
            if (transforms[i].name == transformName)
            {
                ApplyTransform(transforms[i]);
                return;
            }
        }

        if (enableDebugLog)
            Debug.LogWarning($"[LocalTransformListMover_ScaleCompensated] Name not found: {transformName}", this);
    }

    /*───────────────────────────────*/

    private void ApplyTransform(NamedLocalTransform entry)
    {
        if (target == null) return;

        // Read once and used for both the conversion and the log.
        Transform parent = target.parent;

        // ---------- Position（scale補正あり） ----------
        if (entry.applyPosition)
        {
            // With no parent, local and world space are the same, so the value is written directly
            // as the world position.
            if (parent == null)
            {
                target.position = entry.localMeters;
            }
            else
            {
                // 1. ローカル移動量を方向ベクトルとして変換（スケールの影響を受けない世界方向）
                Vector3 direction =
                    parent.TransformDirection(entry.localMeters);

                // 2. 親位置から加算した世界座標を算出
                Vector3 worldPoint =
                    parent.position + direction;

                // 3. 親の座標系(親スケール含む)で解釈し直して強制的に localPosition に代入
                Vector3 localPosition =
                    parent.InverseTransformPoint(worldPoint);
                
                // Example: with the parent scaled 2 and unrotated, localMeters (0,1,0) becomes a
                // world offset of (0,1,0) and a localPosition of (0,0.5,0), leaving the target 1
                // world unit above the parent.
                target.localPosition = localPosition;
            }
        }

        // ---------- Rotation（親基準） ----------
        if (entry.applyRotation)
        {
            // Rotation is not compensated: it is a plain local Euler rotation in degrees relative
            // to the parent.
            target.localRotation =
                Quaternion.Euler(entry.localEulerAngles);
        }

        if (enableDebugLog)
        {
            // lossyScale is the parent's accumulated world scale, which is the scale the position
            // conversion compensates for.
            var p = parent != null ? parent.lossyScale.ToString() : "none";
            Debug.Log(
                $"[LocalTransformListMover_ScaleCompensated] Applied : {entry.name}\n" +
                $" parentScale={p}\n" +
                $" localMeters={entry.localMeters}\n" +
                $" localEulerAngles={entry.localEulerAngles}\n" +
                $" resultLocalPos={target.localPosition}\n" +
                $" resultLocalRot={target.localRotation.eulerAngles}",
                this);
        }

        // 適用後イベント
        entry.onApplied?.Invoke();
    }

    /*===============================*/

    [Serializable]
    public class NamedLocalTransform
    {
        public string name;

        [Header("■ 位置（親scale非依存・m感覚）")]
        public Vector3 localMeters;

        [Header("■ 回転（親基準ローカル回転）")]
        public Vector3 localEulerAngles;

        [Tooltip("このエントリ適用後に呼ばれるイベント")]
        public UnityEvent onApplied;

        [Tooltip("位置を適用する")]
        public bool applyPosition = true;
        [Tooltip("回転を適用する")]
        public bool applyRotation = true;
    }
}
