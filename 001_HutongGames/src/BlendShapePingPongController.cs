/*
 * Animates blend shape weights on one skinned mesh renderer every frame by mapping a sine wave
 * between each entry's fromValue and toValue. Start and OnValidate resolve each entry to a mesh
 * index, cached in resolvedIndex, and Update reads only that cache. Name or index edits therefore
 * take effect at the next resolution. Entries whose index is out of range for the mesh are skipped
 * each frame.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 任意数のBlendShapeを個別に0～100でピンポン制御する単体スクリプト。
/// BlendShape Index/Nameどちらもリストごとに指定可。InspectorからtoValue/周期などもリアルタイムで編集できる。
/// 位相ずらしによるアニメーションもパラメータで調整可能。Sin()で滑らかに増減する。
/// Unity 2020.3以降
/// </summary>
[DisallowMultipleComponent]
public class BlendShapePingPongController : MonoBehaviour
{
    [System.Serializable]
    public class BlendShapePingPong
    {
        [Tooltip("対象のBlendShape名（またはIndex）")]
        public string blendShapeName;         // Indexか名前どちらでも可
        [Tooltip("初期値（0～100）")]
        public float fromValue = 0f;
        [Tooltip("目標値（0～100）")]
        public float toValue = 100f;
        [Tooltip("ピンポン周期（秒）")]
        public float pingPongDuration = 1f;
        [Tooltip("ピンポンの位相オフセット（秒）")]
        public float phaseOffset = 0f;
        [Tooltip("BlendShape Index（0開始）。未指定の場合はName優先")]
        public int blendShapeIndex = -1;
        /// <summary>
        /// Cached index filled by ResolveBlendShapeIndices. A value of -1 or one past the mesh's
        /// blend shape count means the entry is skipped.
        /// </summary>
        [HideInInspector]
        public int resolvedIndex = -1;
    }

    [Tooltip("操作対象SkinnedMeshRenderer")]
    public SkinnedMeshRenderer targetRenderer;
    [Tooltip("制御するBlendShapeリスト")]
    public List<BlendShapePingPong> blendShapes = new List<BlendShapePingPong>();

    [Tooltip("Inspectorでリアルタイム調整用。ONで動作")]
    public bool enablePingPong = true;
    [Tooltip("全体のアニメーション速度倍率")]
    [Range(0.01f, 10f)]
    public float speed = 1f;

    [Tooltip("Playモードでのみ動作")]
    public bool onlyPlayMode = true;
    [Tooltip("Debug.Log出力ON/OFF")]
    public bool enableDebugLog = false;

    /// <summary>
    /// Unity calls Reset when the component is added or reset; it fills an empty renderer slot from
    /// the same GameObject.
    /// </summary>
    void Reset()
    {
        if (targetRenderer == null)
            targetRenderer = GetComponent<SkinnedMeshRenderer>();
    }

    void Start()
    {
        ResolveBlendShapeIndices();
    }

    void OnValidate()
    {
        ResolveBlendShapeIndices();
    }

    // 起動時・編集時にIndexを名前から解決
    void ResolveBlendShapeIndices()
    {
        if (targetRenderer == null)
            return;
        var mesh = targetRenderer.sharedMesh;
        if (mesh == null)
            return;
        for (int i = 0; i < blendShapes.Count; i++)
        {
            var b = blendShapes[i];
            // インデックス指定がある場合はそれを使う（0開始）
            b.resolvedIndex = b.blendShapeIndex;
            // Nameが指定されていればNameで解決
            if (!string.IsNullOrEmpty(b.blendShapeName))
            {
                int found = mesh.GetBlendShapeIndex(b.blendShapeName);
                if (found >= 0)
                    b.resolvedIndex = found;
                else if (enableDebugLog)
                    Debug.LogWarning($"[BlendShapePingPongController] BlendShape名 '{b.blendShapeName}' が見つかりません: " + mesh.name, this);
            }
        }
    }

    void Update()
    {
        if (!enablePingPong)
            return;
        if (onlyPlayMode && !Application.isPlaying)
            return;
        if (targetRenderer == null || blendShapes.Count == 0)
            return;

        // phaseOffset is added after this scaling, so it is not multiplied by speed.
        float t = Time.time * speed;

        foreach (var bs in blendShapes)
        {
            int idx = bs.resolvedIndex;
            if (idx < 0 || idx >= targetRenderer.sharedMesh.blendShapeCount)
                continue;

            float phase = (t + bs.phaseOffset) / Mathf.Max(0.01f, bs.pingPongDuration);
            // sin(phase·π) repeats every 2 units of phase, so a full from→to→from cycle takes
            // twice pingPongDuration. Example with duration 1, offset 0, speed 1 and 0→100: t=0
            // gives 50, t=0.5 gives 100, and t=1.5 gives 0.
            float pingpong = (Mathf.Sin(phase * Mathf.PI) + 1f) * 0.5f;
            float value = Mathf.Lerp(bs.fromValue, bs.toValue, pingpong);
            targetRenderer.SetBlendShapeWeight(idx, value);

            if (enableDebugLog)
                Debug.Log($"[BlendShapePingPongController] {bs.blendShapeName}({idx}) = {value:F2}", this);
        }
    }
}
