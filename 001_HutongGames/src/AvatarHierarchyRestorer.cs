/*
 * Copies local position, rotation and scale from a source avatar onto this object's hierarchy,
 * matching transforms by name, through an inspector context menu. The source is flattened into a
 * name map first, then the target is walked recursively; any matched Rigidbody has its velocity
 * and angular velocity zeroed, and the matched count is logged.
 */
using System.Collections.Generic;
using UnityEngine;

public class AvatarHierarchyRestorer : MonoBehaviour
{
    [Header("Source Avatar (正常なアバター)")]
    [SerializeField] [Tooltip("正常な姿勢のボーンを持つアバターのRoot")]
    private GameObject _sourceRoot;

    [ContextMenu("Restore Hierarchy from Source")]
    public void RestoreFromSource()
    {
        if (_sourceRoot == null)
        {
            Debug.LogError("Source Root is not assigned!");
            return;
        }

        Dictionary<string, Transform> sourceMap = new Dictionary<string, Transform>();
        BuildTransformMap(_sourceRoot.transform, sourceMap);

        int count = 0;
        ApplySourceToTarget(transform, sourceMap, ref count);

        Debug.Log($"<color=cyan>Restored {count} transforms from {_sourceRoot.name}</color>");
    }

    private void BuildTransformMap(Transform current, Dictionary<string, Transform> map)
    {
        // On duplicate names the first one reached in depth-first order wins.
        if (!map.ContainsKey(current.name)) map.Add(current.name, current);
        foreach (Transform child in current) BuildTransformMap(child, map);
    }

    private void ApplySourceToTarget(Transform target, Dictionary<string, Transform> sourceMap, ref int count)
    {
        // Unmatched target transforms are left as they are, but their children are still visited.
        if (sourceMap.TryGetValue(target.name, out Transform sourceTran))
        {
            target.localPosition = sourceTran.localPosition;
            target.localRotation = sourceTran.localRotation;
            target.localScale = sourceTran.localScale;

            if (target.TryGetComponent(out Rigidbody rb))
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
            count++;
        }

        foreach (Transform child in target)
        {
            ApplySourceToTarget(child, sourceMap, ref count);
        }
    }
}
