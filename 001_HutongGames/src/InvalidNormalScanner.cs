/*
 * Runs in edit and play mode and, every frame, checks every normal of every MeshFilter's shared
 * mesh, logging one error per normal whose length differs from 1 by more than 0.001.
 */
using UnityEngine;

[ExecuteAlways]
public class InvalidNormalScanner : MonoBehaviour
{
    void Update()
    {
        var meshFilters = FindObjectsOfType<MeshFilter>();
        foreach (var mf in meshFilters)
        {
            if (mf.sharedMesh == null) continue;
            var normals = mf.sharedMesh.normals;
            for (int i = 0; i < normals.Length; i++)
            {
                if (!IsNormalized(normals[i]))
                {
                    Debug.LogError($"[Mesh法線異常] {mf.name} の法線[{i}] が未正規化: {normals[i]}", mf);
                }
            }
        }
    }

    /// <summary>
    /// Example: (0, 0, 0.9) has length 0.9, off by 0.1, so it fails; a zero normal also fails.
    /// </summary>
    bool IsNormalized(Vector3 v)
    {
        return Mathf.Abs(v.magnitude - 1f) <= 0.001f;
    }
}
