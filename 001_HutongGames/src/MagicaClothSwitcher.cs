/*
 * Activates the cloth variant at the given index and deactivates every other non-null variant; an
 * index outside the array deactivates them all. The activated cloth then has its simulation reset,
 * and every SkinnedMeshRenderer beneath it, inactive ones included, gets its local bounds
 * overwritten.
 */
using UnityEngine;
using MagicaCloth2;
public class MagicaClothSwitcher : MonoBehaviour {
    [Header("Cloth Objects")]
    [SerializeField] private MagicaCloth[] _clothVariants;

    public void SwitchCloth(int index) {
        for (int i = 0; i < _clothVariants.Length; i++) {
            if (_clothVariants[i] == null) continue;

            if (i == index) {
                _clothVariants[i].gameObject.SetActive(true);
                InitializeClothSafety(_clothVariants[i]);
            } else {
                _clothVariants[i].gameObject.SetActive(false);
            }
        }
    }

    private void InitializeClothSafety(MagicaCloth cloth) {
        // 1. シミュレーションリセット
        cloth.ResetCloth(false);

        // 2. バウンディングボックスの再計算
        // 子オブジェクト（髪など）のRendererを取得する
        var renderers = cloth.GetComponentsInChildren<Renderer>(true);
        foreach (var renderer in renderers) {
            if (renderer is SkinnedMeshRenderer skinnedMesh) {
                if (skinnedMesh.sharedMesh != null) {
                    skinnedMesh.sharedMesh.RecalculateBounds();
                }
                // Set after the shared-mesh recalculation, so the renderer uses a fixed 2×2×2 box
                // centred on its local origin, reaching 1 unit along each axis.
                skinnedMesh.localBounds = new Bounds(Vector3.zero, Vector3.one * 2.0f);
            }
        }
    }
}
