/*
 * Holds one Transform and the local position, Euler rotation and scale to give it, serialized for
 * the Inspector and exposed through read-only properties to the applier.
 */
using UnityEngine;

[System.Serializable]
public class TransformPresetData
{
    [SerializeField, Tooltip("一括適用の対象となるTransform")] 
    private Transform targetTransform;
    
    [SerializeField, Tooltip("適用するローカル位置（Local Position）")] 
    private Vector3 localPosition = Vector3.zero;
    
    [SerializeField, Tooltip("適用するローカル回転（オイラー角 / Local Euler Angles）")] 
    private Vector3 localRotation = Vector3.zero;
    
    [SerializeField, Tooltip("適用するローカルスケール（Local Scale）")] 
    private Vector3 localScale = Vector3.one;

    // 外部からの参照用プロパティ
    public Transform TargetTransform => targetTransform;
    public Vector3 LocalPosition => localPosition;
    public Vector3 LocalRotation => localRotation;
    public Vector3 LocalScale => localScale;

    // Transformが正しく設定されているか確認する用
    public bool IsValid => targetTransform != null;

    // コンストラクタ
    public TransformPresetData(Transform source)
    {
        // Captures the source's current local values as the preset; source must not be null, since
        // its fields are read at once.
        targetTransform = source;
        localPosition = source.localPosition;
        // Rotation is stored as Euler angles and turned back into a quaternion by the applier.
        localRotation = source.localEulerAngles;
        localScale = source.localScale;
    }
}
