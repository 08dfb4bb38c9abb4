/*
 * Drives blend-shape weights on a SkinnedMeshRenderer from a serialized list of name-and-weight
 * entries. Awake finds the renderer, resolves each entry's mesh index once and builds a name
 * lookup. The Set and Add methods clamp a stored weight to 0–100 and write it at once. When
 * updateEveryFrame is on, LateUpdate also rewrites all stored weights after animation has run each
 * frame. Callers address entries by shape name or by list position, and a stored target list index
 * lets parameterless event hooks act on one chosen entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SkinnedMeshRenderer))]
public class VRBlendShapeAnimatorLinker : MonoBehaviour
{
    [Header("Target Configuration")]
    [SerializeField]
    private SkinnedMeshRenderer targetRenderer;

    [Tooltip("毎フレームLateUpdateで強制上書きするか（Animatorの値を常時上書きする場合のみTrue、イベント駆動にする場合はFalse）")]
    [SerializeField]
    private bool updateEveryFrame = true;

    [Header("Registration")]
    [SerializeField]
    private List<BlendShapeMap> controlledShapes = new List<BlendShapeMap>();

    [Header("Dynamic Event Settings")]
    [Tooltip("トリガー実行時に加算されるウェイトの増分値（デフォルト: 10 / 最終ウェイトはMin 0〜Max 100に自動制限されます）")]
    [SerializeField]
    [Range(0f, 100f)]
    private float incrementValue = 10f;

    [Tooltip("UnityEventから制御、または加算処理（AddWeight系）を行う対象のリストインデックス")]
    [SerializeField]
    private int targetListIndex = 0;

    [Serializable]
    public class BlendShapeMap
    {
        [Tooltip("BlendShapeの正確な名称（大文字小文字を区別）")]
        public string shapeName;

        [Range(0f, 100f)]
        [Tooltip("固定または動的に変更したいウェイト値")]
        public float weight;

        [HideInInspector]
        public int index = -1;
    }

    /// <summary>
    /// Maps a shape name to its list entry. Only entries whose shape exists in the mesh are added,
    /// and on duplicate names the first entry wins, so SetWeight by name reaches only that one.
    /// </summary>
    private readonly Dictionary<string, BlendShapeMap> _lookupTable = new Dictionary<string, BlendShapeMap>();

    private void Awake()
    {
        if (targetRenderer == null)
        {
            if (!TryGetComponent(out targetRenderer))
            {
                Debug.LogError($"[{name}] SkinnedMeshRenderer is missing.");
                enabled = false;
                return;
            }
        }

        SetupCache();
    }

    private void SetupCache()
    {
        var mesh = targetRenderer.sharedMesh;
        // Without a shared mesh no index is resolved and the lookup stays empty, so SetWeight by
        // name does nothing.
        if (mesh == null) return;

        _lookupTable.Clear();

        for (var i = 0; i < controlledShapes.Count; i++)
        {
            var map = controlledShapes[i];
            map.index = mesh.GetBlendShapeIndex(map.shapeName);

            if (map.index != -1)
            {
                if (!_lookupTable.ContainsKey(map.shapeName))
                {
                    _lookupTable.Add(map.shapeName, map);
                }
            }
            else
            {
                Debug.LogWarning($"[{name}] BlendShape '{map.shapeName}' not found in Mesh.");
            }
        }
    }

    private void LateUpdate()
    {
        if (!updateEveryFrame) return;

        // Running in LateUpdate lets the stored weights win over values the Animator wrote during
        // this frame's animation update.
        ApplyAll();
    }

    public void ApplyAll()
    {
        if (targetRenderer == null) return;

        for (var i = 0; i < controlledShapes.Count; i++)
        {
            var map = controlledShapes[i];
            if (map.index != -1)
            {
                targetRenderer.SetBlendShapeWeight(map.index, map.weight);
            }
        }
    }

    /// <summary>
    /// UnityEvent対応：指定したBlendShape名のウェイト値を変更し、直ちに適用する
    /// </summary>
    public void SetWeight(string shapeName, float value)
    {
        if (_lookupTable.TryGetValue(shapeName, out var map))
        {
            // Values outside 0–100 are clamped before they are stored; for example, 130 becomes
            // 100.
            map.weight = Mathf.Clamp(value, 0f, 100f);

            if (targetRenderer != null && map.index != -1)
            {
                targetRenderer.SetBlendShapeWeight(map.index, map.weight);
            }
        }
    }

    /// <summary>
    /// UnityEvent対応：リスト番号を直接指定してウェイト値を変更し、即座に適用する
    /// </summary>
    public void SetWeightByIndex(int listIndex, float value)
    {
        // A list position counts every entry, including ones whose shape was not found; those get
        // their weight stored, but nothing is written to the renderer.
        if (listIndex >= 0 && listIndex < controlledShapes.Count)
        {
            var map = controlledShapes[listIndex];
            map.weight = Mathf.Clamp(value, 0f, 100f);

            if (targetRenderer != null && map.index != -1)
            {
                targetRenderer.SetBlendShapeWeight(map.index, map.weight);
            }
        }
    }

    /// <summary>
    /// 【固定実行用】Inspectorで Target List Index に設定された、固定インデックスの現在ウェイト値に incrementValue を加算して実行します
    /// </summary>
    public void AddWeightToTargetIndex()
    {
        AddWeightByIndex(targetListIndex);
    }

    /// <summary>
    /// UnityEvent対応：指定したリスト番号の現在ウェイト値に、incrementValue の値を加算して実行します
    /// </summary>
    public void AddWeightByIndex(int listIndex)
    {
        if (listIndex >= 0 && listIndex < controlledShapes.Count)
        {
            var map = controlledShapes[listIndex];

            // 現在のウェイトに増分値を加算し、0〜100の範囲に自動でクランプ（制限）して即時反映
            map.weight = Mathf.Clamp(map.weight + incrementValue, 0f, 100f);

            if (targetRenderer != null && map.index != -1)
            {
                targetRenderer.SetBlendShapeWeight(map.index, map.weight);
            }
        }
    }

    /// <summary>
    /// ターゲットとなるインデックスを動的に指定・更新するためのメソッド
    /// </summary>
    public void SetTargetListIndex(int listIndex)
    {
        // The index is not range-checked here; an out-of-range value makes AddWeightToTargetIndex
        // and SetWeightToTargetIndex do nothing.
        targetListIndex = listIndex;
    }

    /// <summary>
    /// 設定されているターゲットインデックスに対して、指定したウェイト値（0〜100）を直接適用するヘルパーメソッド
    /// </summary>
    public void SetWeightToTargetIndex(float value)
    {
        SetWeightByIndex(targetListIndex, value);
    }

    /// <summary>
    /// 同期タイミング変更
    /// </summary>
    public void SetUpdateEveryFrame(bool enable)
    {
        // With this off, renderer weights change only through the Set and Add calls or an explicit
        // ApplyAll, so the Animator's own values are no longer overwritten each frame.
        updateEveryFrame = enable;
    }
}
