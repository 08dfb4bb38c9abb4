/*
 * Every frame, finds every Renderer whose bounds have a non-finite center x or zero size and logs
 * a warning; for skinned mesh renderers it also resets the local bounds to a 5-unit cube at the
 * origin.
 */
using UnityEngine;

public class RendererBoundsFixer : MonoBehaviour
{
    void Update()
    {
        var renderers = FindObjectsOfType<Renderer>();
        foreach (var r in renderers)
        {
            Bounds b = r.bounds;
            // Only the x component of the center is checked for non-finite values.
            if (!float.IsFinite(b.center.x) || b.size == Vector3.zero)
            {
                Debug.LogWarning($"[Bounds異常] {r.name} の描画範囲が壊れています: {b}", r);
                if (r is SkinnedMeshRenderer smr)
                {
                    // The reset bounds are used from the next bounds query, so the warning can
                    // stop on later frames.
                    smr.localBounds = new Bounds(Vector3.zero, Vector3.one * 5f);
                    Debug.Log($"[修正] {smr.name} の localBounds を強制リセット", smr);
                }
            }
        }
    }
}
