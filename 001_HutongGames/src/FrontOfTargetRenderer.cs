using UnityEngine;

[DisallowMultipleComponent]
public class FrontOfTargetRenderer : MonoBehaviour
{
    [Header("Target to read shader/material settings from")]
    [SerializeField] private Renderer targetRenderer;

    [Header("How much to push forward (render queue)")]
    [SerializeField] private int renderQueueOffset = 10;

    [Header("Optional: also try to force on-top via depth settings (only if shader has properties)")]
    [SerializeField] private bool tryForceAlwaysOnTop = false;

    [Header("Optional: Sorting (useful for SpriteRenderer / transparent sorting)")]
    [SerializeField] private bool copySortingFromTarget = true;
    [SerializeField] private int sortingOrderOffset = 1;

    private Renderer selfRenderer;
    private Material runtimeMat;
    private Material originalMat;

    private void Awake()
    {
        selfRenderer = GetComponent<Renderer>();
    }

    private void OnEnable()
    {
        Apply();
    }

    private void OnDisable()
    {
        // Optional cleanup (keep instance if you prefer)
        if (Application.isPlaying && runtimeMat != null)
        {
            if (selfRenderer != null && selfRenderer.sharedMaterial == runtimeMat) selfRenderer.sharedMaterial = originalMat;
            Destroy(runtimeMat);
            runtimeMat = null;
        }
    }

    [ContextMenu("Apply")]
    public void Apply()
    {
        // Apply can also run from the context menu before Awake, so the renderer is looked up
        // again here.
        if (selfRenderer == null) selfRenderer = GetComponent<Renderer>();
        if (selfRenderer == null || targetRenderer == null) return;

        // IMPORTANT: use sharedMaterial to avoid auto-instancing the target
        Material src = targetRenderer.sharedMaterial;
        if (src == null) return;

        if (runtimeMat == null) originalMat = selfRenderer.sharedMaterial;

        // Clean old runtime inst
        if (runtimeMat != null)
        {
            // DestroyImmediate is needed outside play mode, because Destroy is not allowed in edit
            // mode.
            if (Application.isPlaying) Destroy(runtimeMat);
            else DestroyImmediate(runtimeMat);
        }

        // Clone target material (so ONLY this renderer is changed)
        runtimeMat = new Material(src);

        // Render queue: place ONLY this object further along the transparent queue
        // If src renderQueue is 3000 (Transparent), this becomes 3000 + offset
        int baseQueue = src.renderQueue;
        // A queue of zero or less falls back to 2000 (Geometry) as the base. With the default
        // offset of 10 the clone gets 2010.
        if (baseQueue <= 0) baseQueue = 2000; // fallback
        // Only the clone gets the higher queue, so this renderer is drawn after the target while
        // the target's material stays the same.
        runtimeMat.renderQueue = baseQueue + renderQueueOffset;

        // Optional: match sorting group/layer & increase sorting order
        if (copySortingFromTarget)
        {
            // Sorting layer and order apply to renderers that use sorting, such as sprites; one
            // order above the target puts this one in front.
            selfRenderer.sortingLayerID = targetRenderer.sortingLayerID;
            selfRenderer.sortingOrder = targetRenderer.sortingOrder + sortingOrderOffset;
        }

        // Optional: try "always on top" via depth properties if the shader supports it
        if (tryForceAlwaysOnTop)
        {
            // Common property names:
            // _ZTest: 8 = Always (LEqual=4, GEqual=7)
            // _ZWrite: 0 (no depth write)
            if (runtimeMat.HasProperty("_ZTest")) runtimeMat.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
            if (runtimeMat.HasProperty("_ZWrite")) runtimeMat.SetInt("_ZWrite", 0);

            // If this is URP/Lit, blend props exist as _SrcBlend/_DstBlend (floats)
            if (runtimeMat.HasProperty("_SrcBlend") && runtimeMat.HasProperty("_DstBlend"))
            {
                // These are floats in URP Lit; SetInt also works in Unity for float props,
                // but if you have a custom shader, adjust accordingly.
                runtimeMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                runtimeMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            }
        }

        // Assign runtime material (sharedMaterial to avoid instancing/clobbering)
        selfRenderer.sharedMaterial = runtimeMat;
    }
}
