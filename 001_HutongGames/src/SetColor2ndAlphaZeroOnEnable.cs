/*
 * Sets the alpha of the renderer's _Color2nd to zero through a MaterialPropertyBlock while the
 * component is enabled, leaving the shared material asset untouched. Awake caches the Renderer and
 * a reusable block. OnEnable applies the override and OnDisable removes it.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class SetColor2ndAlphaZeroOnEnable : MonoBehaviour
{
    /// <summary>
    /// Hashing the name once lets every instance use the faster int-keyed property calls.
    /// </summary>
    private static readonly int Color2ndPropertyId = Shader.PropertyToID("_Color2nd");
    private static Texture2D _emptyTexture;

    private Renderer _renderer;
    private MaterialPropertyBlock _propBlock;

    void Awake()
    {
        if (!TryGetComponent<Renderer>(out _renderer))
        {
            Debug.LogError($"[{name}] Renderer not found.");
            enabled = false;
            return;
        }

        // 共通の透明テクスチャを作成（1回だけ）
        if (_emptyTexture == null)
        {
            // ARGB32（PC用）
            _emptyTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            _emptyTexture.SetPixel(0, 0, new Color(0, 0, 0, 0)); // 完全透明
            _emptyTexture.Apply();
            _emptyTexture.name = "Shared_EmptyAlpha_Tex";
        }

        _propBlock = new MaterialPropertyBlock();
    }

    void OnEnable()
    {
        if (_renderer == null || _renderer.sharedMaterial == null) return;

        // Reading the current block first keeps any other overrides already on this renderer.
        _renderer.GetPropertyBlock(_propBlock);
        // The _Color2nd colour is set with its alpha at zero, on this renderer's
        // block only, leaving the material asset unchanged.
        Color color2nd = _renderer.sharedMaterial.GetColor(Color2ndPropertyId);
        color2nd.a = 0f;
        _propBlock.SetColor(Color2ndPropertyId, color2nd);
        _renderer.SetPropertyBlock(_propBlock);
    }

    void OnDisable()
    {
        if (_renderer != null && _propBlock != null)
        {
            // Passing null removes every property-block override from this renderer, not just
            // _Color2nd.
            _renderer.SetPropertyBlock(null); // 元に戻す
        }
    }
}
