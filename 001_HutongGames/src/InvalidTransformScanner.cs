/*
 * Runs in edit and play mode and, every frame, logs an error for every Transform whose world
 * position has a NaN or infinite component.
 */
using UnityEngine;

[ExecuteAlways]
public class InvalidTransformScanner : MonoBehaviour
{
    void Update()
    {
        var transforms = FindObjectsOfType<Transform>();

        foreach (var t in transforms)
        {
            Vector3 pos = t.position;

            if (!IsValid(pos))
            {
                Debug.LogError($"[Transform異常] {t.name} の位置が無効です: {pos}", t);
            }
        }
    }

    /// <summary>
    /// Only the position is checked; rotation and scale are not examined.
    /// </summary>
    bool IsValid(Vector3 v)
    {
        return float.IsFinite(v.x) && float.IsFinite(v.y) && float.IsFinite(v.z);
    }
}
