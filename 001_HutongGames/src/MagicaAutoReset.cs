/*
 * Resets a MagicaCloth simulation and resizes the bounds of affected skinned meshes whenever this
 * component is enabled. The reset runs twice: once immediately and again 0.05 s later through
 * Invoke. Awake falls back to a MagicaCloth on this GameObject, and to every Renderer below it
 * including inactive ones, when none are assigned.
 */
using MagicaCloth2;
using UnityEngine;

public class MagicaAutoReset : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField, Tooltip("リセット対象のMagicaCloth（別階層でも可）")]
    private MagicaCloth _targetCloth;

    [SerializeField, Tooltip("影響を受けているレンダラー（空なら自身から取得）")]
    private Renderer[] _targetRenderers;

    private void Awake()
    {
        if (_targetCloth == null)
            _targetCloth = GetComponent<MagicaCloth>();
            
        if (_targetRenderers == null || _targetRenderers.Length == 0)
            _targetRenderers = GetComponentsInChildren<Renderer>(true);
    }

    private void OnEnable()
    {
        if (_targetCloth != null)
        {
            ExecuteReset();
            Invoke(nameof(ExecuteReset), 0.05f);
        }
    }

    public void ExecuteReset()
    {
        if (_targetCloth == null)
            return;

        // 物理計算のリセット
        _targetCloth.ResetCloth(false);

        // 指定されたレンダラーのバウンドを更新
        foreach (var renderer in _targetRenderers)
        {
            if (renderer == null) continue;

            // SkinnedMeshRendererの場合
            if (renderer is SkinnedMeshRenderer smr && smr.sharedMesh != null)
            {
                // This changes the shared mesh asset's bounds, which affects every renderer that
                // uses that mesh.
                smr.sharedMesh.RecalculateBounds();
                // ローカルバウンドを少し余裕を持って広げて保持 (x:2, y:2, z:2)
                smr.localBounds = new Bounds(Vector3.zero, Vector3.one * 2f);
            }
        }
    }
}
