/*
 * Each LateUpdate copies the target's pose onto this object with a fixed offset in the target's
 * local space. The position offset goes through TransformPoint, so the target's rotation and scale
 * apply: e.g. offset (0, 1, 0) on a target scaled 2 lands 2 units along its up axis.
 */
using UnityEngine;

public class TransformFollowerWithOffset : MonoBehaviour
{
    [Header("追従対象のTransform")]
    public Transform target;

    [Header("位置オフセット（ローカル空間）")]
    public Vector3 positionOffset = Vector3.zero;

    [Header("回転オフセット（ローカル空間）")]
    public Vector3 rotationOffsetEuler = Vector3.zero;

    [Header("デバッグログ出力")]
    public bool enableDebugLog = false;

    private Quaternion rotationOffset;

    void Start()
    {
        if (target == null)
        {
            Debug.LogError("[TransformFollowerWithOffset] 追従対象が未設定です。Inspectorで設定してください。");
            enabled = false;
            return;
        }

        // Computed once here, so later edits to rotationOffsetEuler are not picked up, unlike
        // positionOffset, which is read every frame.
        rotationOffset = Quaternion.Euler(rotationOffsetEuler);

        if (enableDebugLog)
            Debug.Log("[TransformFollowerWithOffset] 追従開始: " + target.name);
    }

    void LateUpdate()
    {
        if (target == null)
            return;

        // 位置追従（ローカルオフセットをワールド空間に変換して加算）
        transform.position = target.TransformPoint(positionOffset);

        // 回転追従（ターゲットの回転にオフセット回転を合成）
        transform.rotation = target.rotation * rotationOffset;
    }
}
