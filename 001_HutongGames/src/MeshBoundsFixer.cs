/*
 * Repairs this object's Transform whenever its local position or scale contains NaN or infinity,
 * or its rotation contains NaN, substituting the configured fallbacks. The renderers come from the
 * inspector or, if that list is empty, from this object and its children. The transform is checked
 * once in Awake, and RequestFix repeats that check and also recalculates renderer bounds.
 */
using UnityEngine;

/// <summary>
/// シミュレーション崩壊防止コンポーネント。
/// 同一GameObject内のRendererからMeshを動的参照し、Bounds再計算と空間異常の修復を行う。
/// </summary>
[DisallowMultipleComponent]
public class MeshBoundsFixer : MonoBehaviour {
    [Header("Target Renderers")]
    [SerializeField, Tooltip("修復対象のRenderer（未指定時は自身から取得）")]
    private Renderer[] _targetRenderers;

    [Header("Settings")]
    [SerializeField, Tooltip("異常検知時にリセットする座標")]
    private Vector3 _fallbackPosition = Vector3.zero;

    [SerializeField, Tooltip("異常検知時にリセットするスケール")]
    private Vector3 _fallbackScale = Vector3.one;

    private void Awake() {
        if (_targetRenderers == null || _targetRenderers.Length == 0) {
            // Includes inactive children.
            _targetRenderers = GetComponentsInChildren<Renderer>(true);
        }

        if (_targetRenderers.Length == 0) {
            Debug.LogError($"[{name}] No Renderers found. Disabling component.");
            // Only stops Unity callbacks; RequestFix still works when called on the disabled
            // component.
            enabled = false;
            return;
        }

        // 初回実行
        ValidateAndFixTransform();
    }

    /// <summary>
    /// 他スクリプトから同期的に呼び出し可能な修復リクエスト
    /// </summary>
    public void RequestFix() {
        ValidateAndFixTransform();
        FixMeshBounds();
    }

    private void ValidateAndFixTransform() {
        // 1. Transformの座標・スケール異常チェック
        if (IsInvalidVector(transform.localPosition)) {
            transform.localPosition = _fallbackPosition;
        }

        if (IsInvalidVector(transform.localScale)) {
            transform.localScale = _fallbackScale;
        }

        // 回転の異常チェック
        Quaternion q = transform.localRotation;
        // Rotation is only tested for NaN, not for infinity.
        if (float.IsNaN(q.x) || float.IsNaN(q.y) || float.IsNaN(q.z) || float.IsNaN(q.w)) {
            transform.localRotation = Quaternion.identity;
        }
    }

    private bool IsInvalidVector(Vector3 v) {
        // True when any component is NaN or positive or negative infinity.
        return float.IsNaN(v.x) || float.IsInfinity(v.x) ||
               float.IsNaN(v.y) || float.IsInfinity(v.y) ||
               float.IsNaN(v.z) || float.IsInfinity(v.z);
    }

    private void FixMeshBounds() {
        for (int i = 0, count = _targetRenderers.Length; i < count; i++) {
            Renderer renderer = _targetRenderers[i];
            if (renderer == null) continue;

            if (renderer is MeshRenderer) {
                // MeshRendererはMeshFilterに依存するため、Bounds再計算のみ
                if (renderer.TryGetComponent<MeshFilter>(out MeshFilter meshFilter) && meshFilter.sharedMesh != null) {
                    // Recalculating the shared mesh changes the bounds of the mesh asset itself,
                    // for every renderer that uses it.
                    meshFilter.sharedMesh.RecalculateBounds();
                }
            }
            else if (renderer is SkinnedMeshRenderer smr) {
                // SkinnedMeshRendererは自身でMeshを保持するため、直接操作
                if (smr.sharedMesh != null) {
                    smr.sharedMesh.RecalculateBounds();
                }
                // A fixed 10×10×10 box centred on the local origin, reaching 5 units along each
                // axis.
                smr.localBounds = new Bounds(Vector3.zero, Vector3.one * 10f);
            }
        }
    }
}
