/*
 * Reads per-tag points from a MultiTagOverlapPointAccumulator every frame and turns them into
 * one-shot events and blend shape weights. Awake trims the configured tags and names, then
 * resolves each blend shape name to an index once. Update fires any event whose tag's point has
 * reached its threshold and has not fired yet. It also sets each resolved blend shape weight from
 * its tag's point. ResetAllTriggers re-arms the events.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class TagPointThresholdWithBlendShapes : MonoBehaviour
{
    [Header("監視対象のPoint保持スクリプト")]
    public MultiTagOverlapPointAccumulator pointSource;

    [Header("各タグのしきい値イベント")]
    public List<TagThresholdEvent> thresholdEvents = new List<TagThresholdEvent>();

    [System.Serializable]
    public class TagThresholdEvent
    {
        public string targetTag = "Target";
        public float triggerThreshold = 50f;
        public UnityEvent onThresholdReached;
        /// <summary>
        /// Latches after the first firing, so the event runs once even while the point stays high,
        /// until ResetAllTriggers.
        /// </summary>
        [HideInInspector] public bool hasTriggered = false;
    }

    [Header("BlendShape連動設定（複数可）")]
    public List<BlendShapeMapping> blendShapeMappings = new List<BlendShapeMapping>();

    [System.Serializable]
    public class BlendShapeMapping
    {
        public SkinnedMeshRenderer skinnedMeshRenderer;
        public string targetTag = "Smile";
        public string blendShapeName = "Smile";
        /// <summary>
        /// -1 means unresolved: no renderer, an empty name, or a name not found on the shared mesh.
        /// Update skips such mappings.
        /// </summary>
        [HideInInspector] public int blendShapeIndex = -1;
    }

    [Tooltip("デバッグログ出力")]
    public bool enableDebugLog = false;

    private void Awake()
    {
        foreach (var map in blendShapeMappings)
        {
            if (map.skinnedMeshRenderer != null && !string.IsNullOrEmpty(map.blendShapeName))
            {
                // Tags and blend shape names are matched exactly, so stray spaces typed in the
                // Inspector are removed first.
                map.blendShapeName = map.blendShapeName.Trim();
                map.targetTag = map.targetTag.Trim();
                map.blendShapeIndex = map.skinnedMeshRenderer.sharedMesh.GetBlendShapeIndex(map.blendShapeName);

                if (map.blendShapeIndex < 0)
                {
                    Debug.LogWarning($"[TagPointThreshold] BlendShape '{map.blendShapeName}' が見つかりません");
                }
            }
        }

        foreach (var evt in thresholdEvents)
        {
            evt.targetTag = evt.targetTag.Trim();
        }
    }

    private void Update()
    {
        if (pointSource == null) return;

        // しきい値イベント
        foreach (var evt in thresholdEvents)
        {
            float point = pointSource.GetCurrentPoint(evt.targetTag);

            // There is no downward check, so the point falling below the threshold does not re-arm
            // the event.
            if (!evt.hasTriggered && point >= evt.triggerThreshold)
            {
                evt.hasTriggered = true;
                if (enableDebugLog)
                    Debug.Log($"[TagPointThreshold] {evt.targetTag} がしきい値 {evt.triggerThreshold} に達しました");

                evt.onThresholdReached?.Invoke();
            }
        }

        // BlendShape連動
        foreach (var map in blendShapeMappings)
        {
            if (map.skinnedMeshRenderer == null || map.blendShapeIndex < 0) continue;

            float point = pointSource.GetCurrentPoint(map.targetTag);
            // Maps points 0 to 100 onto weights 0 to 100 and clamps beyond that: point 42 gives
            // 42, point 130 gives 100, and a negative point gives 0.
            float weight = Mathf.Clamp01(point / 100f) * 100f;
            map.skinnedMeshRenderer.SetBlendShapeWeight(map.blendShapeIndex, weight);

            if (enableDebugLog)
                Debug.Log($"[BlendShape] {map.targetTag} → {map.blendShapeName} を {weight}% に設定");
        }
    }

    public void ResetAllTriggers()
    {
        foreach (var evt in thresholdEvents)
        {
            evt.hasTriggered = false;
        }
    }
}
