/*
 * Holds display options for gizmos (wire and solid toggles, colors, thickness, hit limits) and
 * resolves which object and transform they refer to. ExecuteAlways lets its Unity callbacks run in
 * edit mode as well as play mode.
 */
using UnityEngine;

[ExecuteAlways]
public class MultiTagOverlapPointAccumulatorGizmo : MonoBehaviour
{
    [Header("参照（どちらか一方を指定）")]
    [Tooltip("従来どおり：Accumulator を直接指定")]
    public MultiTagOverlapPointAccumulatorSimple accumulator;

    [Tooltip("任意のコンポーネント（例：AwakenOnLayerOverlapSphere）")]
    public Component probeComponent;

    [Header("中心オーバーライド（未指定なら対象の transform ）")]
    public Transform centerOverride;

    // ---- 内部：対象オブジェクト & Transform 取得 ----
    private Object TargetObject
    {
        // probeComponent takes precedence over accumulator when both are set; the result is null
        // when neither is.
        get
        {
            if (probeComponent) return probeComponent;
            if (accumulator) return accumulator;
            return null;
        }
    }

    private Transform TargetTransform
    {
        // The center is chosen in this order: centerOverride, then probeComponent, then
        // accumulator, and finally this object's own transform, so the result is never null.
        get
        {
            if (centerOverride) return centerOverride;
            if (probeComponent) return probeComponent.transform;
            if (accumulator) return accumulator.transform;
            return transform;
        }
    }

    [Header("表示切り替え")]
    public bool drawOnlyWhenSelected = true;
    public bool drawWire   = true;
    public bool drawSolid  = true;

    [Header("（任意）重なりコライダの可視化 ※Editorのみ")]
    public bool visualizeOverlaps = false;

    [Header("色・スタイル")]
    public Color wireColor  = new Color(0.1f, 0.8f, 1f, 0.9f);
    public Color solidColor = new Color(0.1f, 0.8f, 1f, 0.15f);

    [Range(0.5f, 4f)]
    public float wireThickness = 1.5f;

    [Range(4, 128)]
    public int maxHits = 32;

    [Range(0.001f, 0.05f)]
    public float hitGizmoSize = 0.01f;

    public Color hitPointColor = new Color(1f, 0.5f, 0.2f, 0.9f);

    private Collider[] _hits;

}
