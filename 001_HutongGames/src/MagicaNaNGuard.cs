/*
 * On every enable, and whenever its own local X position becomes NaN, zeroes this Transform's
 * local position and rotation, resets the MagicaCloth on the same object and rewrites the bounds
 * of the SkinnedMeshRenderers beneath it. The renderers are collected once in Awake, inactive
 * children included.
 */
using UnityEngine;
using MagicaCloth2;
[DisallowMultipleComponent]
public class MagicaNaNGuard : MonoBehaviour {
    private MagicaCloth _cloth;
    private Renderer[] _renderers;

    void Awake() {
        _cloth = GetComponent<MagicaCloth>();
        _renderers = GetComponentsInChildren<Renderer>(true);
        if (_cloth == null) {
            Debug.LogError($"[{name}] MagicaCloth not found on this object!");
            // With no cloth, ResetFull returns immediately, so nothing is reset.
            enabled = false;
        }
    }



    void OnEnable() {
        // 有効化された瞬間に一度掃除する（入り飛び防止）
        ResetFull();
    }

    void LateUpdate() {
        // このスイッチャー自身が付いているTransformがNaNになったら修復
        // 特定の階層をガードしたい場合は、そのルートにこのスクリプトをアタッチしてください
        if (float.IsNaN(transform.localPosition.x)) {
            Debug.LogWarning($"[{name}] NaN detected in Transform! Forced Reset.");
            ResetFull();
        }
    }

    public void ResetFull() {
        if (_cloth == null) return;

        // 1. 自身のTransformを初期化する
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;

        // 2. シミュレーションリセット
        _cloth.ResetCloth(false);
        foreach (var r in _renderers) {
            if (r == null) continue;
            if (r is SkinnedMeshRenderer skinned) {
                // Assigns a fixed 2×2×2 box before the shared mesh's own bounds are recalculated.
                skinned.localBounds = new Bounds(Vector3.zero, Vector3.one * 2.0f);
                if (skinned.sharedMesh != null)
                    skinned.sharedMesh.RecalculateBounds();
            }
        }
    }
}
