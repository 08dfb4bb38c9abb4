/*
 * In LateUpdate, turns the object so its forward axis points away from the camera and, with
 * followPosition on, pins it at a camera-relative offset.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class BillboardSpriteFollowCamera : MonoBehaviour
{
    [Tooltip("追従するカメラ（空欄ならMainCamera）")]
    public Camera targetCamera;
    [Tooltip("カメラに追従する（ON=カメラ座標と同じ位置にアイコンが常に来る）")]
    public bool followPosition = false;
    /// <summary>
    /// The offset is rotated by the camera, so the default (0, 0, 2) stays two units along the
    /// camera's forward axis wherever the camera turns.
    /// </summary>
    [Tooltip("カメラからの相対オフセット（追従時のみ有効）")]
    public Vector3 offset = new Vector3(0, 0, 2);

    void Start()
    {
        if (!targetCamera) targetCamera = Camera.main;
    }

    void LateUpdate()
    {
        if (!targetCamera) return;
        // いつでもカメラを向く
        transform.forward = (transform.position - targetCamera.transform.position).normalized;
        // オプションでカメラ追従
        if (followPosition)
            transform.position = targetCamera.transform.position + targetCamera.transform.rotation * offset;
    }
}
