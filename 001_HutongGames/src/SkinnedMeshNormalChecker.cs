/*
 * Every frame, checks the shared mesh normals of every SkinnedMeshRenderer and logs an error for
 * any normal whose length differs from 1 by more than 0.001.
 */
using UnityEngine;

public class SkinnedMeshNormalChecker : MonoBehaviour
{
    void Update()
    {
        var renderers = FindObjectsOfType<SkinnedMeshRenderer>();
        foreach (var r in renderers)
        {
            if (r.sharedMesh == null) continue;

            var normals = r.sharedMesh.normals;
            foreach (var n in normals)
            {
                if (!IsNormalized(n))
                {
                    Debug.LogError($"[法線異常] {r.name} の法線が未正規化: {n}", r);
                    // Stops at the first bad normal, so each renderer gives at most one error per
                    // frame.
                    break;
                }
            }
        }
    }

    bool IsNormalized(Vector3 v)
    {
        return Mathf.Abs(v.magnitude - 1.0f) <= 0.001f;
    }
}
