/*
 * Sets one Transform's position, rotation and scale to a preset from positions chosen by index.
 * MoveTo is called directly or through onMoveRequest, which Awake wires to it.
 */
using UnityEngine;
using UnityEngine.Events;

public class ObjectMover : MonoBehaviour
{
    [SerializeField]
    private Transform targetObject;  // 動かす対象のオブジェクト

    [SerializeField]
    private TransformData[] positions;  // 位置情報リスト

    public UnityEvent<int> onMoveRequest;

    private void Awake()
    {
        //nullの場合はnewを行う
        if (onMoveRequest == null) onMoveRequest = new UnityEvent<int>();

        onMoveRequest.AddListener(MoveTo);
    }

    /// <summary>
    /// 指定インデックスの位置へ移動させる
    /// </summary>
    /// <param name="index"></param>
    public void MoveTo(int index)
    {
        // An out-of-range index is ignored, leaving the object where it is.
        if (index < 0 || index >= positions.Length) return;

        TransformData pos = positions[index];

        targetObject.position = pos.position;
        // The stored rotation is read as Euler angles in degrees.
        targetObject.rotation = Quaternion.Euler(pos.rotation);
        targetObject.localScale = pos.scale;
    }
}
