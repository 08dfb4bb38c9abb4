/*
 * Reports a grabbed handle's position along the line from anchorA to anchorB to a
 * PistonController, registering under its handle name in Awake and, with autoActivateOnGrab on,
 * making itself the active handle on each grab. While held, Update sends the current progress
 * every frame.
 */
using UnityEngine;
using Autohand;

[RequireComponent(typeof(Grabbable))]
public class PistonGrabBridge : MonoBehaviour
{
    [Header("Identity")]
    [SerializeField] private string myHandleName = "Handle_A";

    [Header("References")]
    [SerializeField] private PistonController controller;
    [SerializeField] private Transform anchorA;
    [SerializeField] private Transform anchorB;

    [Header("Settings")]
    [SerializeField, Tooltip("掴んだ瞬間に自動でこのハンドルをアクティブにするか")] 
    private bool autoActivateOnGrab = true;

    [Header("Debug View (Scene Only)")]
    [SerializeField] private bool showGizmos = true;
    [SerializeField, ColorUsage(false)] private Color gizmoColor = Color.cyan;

    private Grabbable _grabbable;
    
    // 計算の最適化用
    private Vector3 _abVec;
    private float _invSqrMag;

    private void Awake()
    {
        if (!TryGetComponent(out _grabbable)) return;
        
        InitializeCalculations();
        
        // コントローラーに自身をハンドル名で登録する
        controller.RegisterBridge(myHandleName, this);
    }

    private void InitializeCalculations()
    {
        if (anchorA == null || anchorB == null) return;
        _abVec = anchorB.position - anchorA.position;
        float sqrMag = _abVec.sqrMagnitude;
        // Anchor positions are read only here, so moving them later does not change the line; a
        // zero-length line or missing anchor leaves the factor 0 and progress 0.
        _invSqrMag = sqrMag > Mathf.Epsilon ? 1.0f / sqrMag : 0f;
    }

    private void OnEnable() => _grabbable.OnGrabEvent += OnGrab;
    private void OnDisable() => _grabbable.OnGrabEvent -= OnGrab;

    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        if (autoActivateOnGrab)
        {
            controller.SetTargetByName(myHandleName);
        }
    }

    private void Update()
    {
        if (!_grabbable.IsHeld()) return;
        
        // 操作が行われた時、その情報を「キー」と共に送る
        controller.ReceiveProgress(myHandleName, CalculateCurrentProgress());
    }

    public float CalculateCurrentProgress()
    {
        if (anchorA == null) return 0f;
        // Offset projected onto AB, e.g. A at the origin, B at (0,0,2), handle at (0,0,0.5) gives
        // 1 × 0.25 = 0.25; clamping holds positions past either anchor at 0 or 1.
        float progress = Vector3.Dot(transform.position - anchorA.position, _abVec) * _invSqrMag;
        return Mathf.Clamp01(progress);
    }
}
