/*
 * In LateUpdate, places this object at the anchor's position plus an offset and forces a fixed
 * world rotation and local scale. UpdateSettings replaces all four values at once.
 */
using UnityEngine;

public class FollowParentAnchor : MonoBehaviour
{
    [Tooltip("追従するターゲットオブジェクト")]
    public Transform anchorPoint;

    [Tooltip("アンカーからのオフセット")]
    public Vector3 offset = Vector3.zero;

    [Tooltip("親オブジェクトのスケール")]
    public Vector3 scale = Vector3.one;

    [Tooltip("親オブジェクトの回転")]
    public Vector3 rotation = Vector3.zero;

    /// <summary>
    /// Runs in LateUpdate so the anchor has already moved this frame; the anchor's rotation is
    /// ignored, and with no anchor the object stays where it is.
    /// </summary>
    void LateUpdate()
    {
        if (anchorPoint != null)
        {
            transform.position = anchorPoint.position + offset;
            transform.localScale = scale;
            transform.rotation = Quaternion.Euler(rotation);
        }
    }

    /// <summary>
    /// 追従設定を更新
    /// </summary>
    public void UpdateSettings(Transform newAnchor, Vector3 newOffset, Vector3 newScale)
    {
        // This overload always resets the rotation to zero, discarding any rotation set earlier.
        UpdateSettings(newAnchor, newOffset, newScale, Vector3.zero);
    }

    /// <summary>
    /// 追従設定を更新（回転も含む）
    /// </summary>
    public void UpdateSettings(Transform newAnchor, Vector3 newOffset, Vector3 newScale, Vector3 newRotation)
    {
        anchorPoint = newAnchor;
        offset = newOffset;
        scale = newScale;
        rotation = newRotation;
    }
}
