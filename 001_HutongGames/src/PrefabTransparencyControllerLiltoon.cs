/*
 * Every frame, moves the alpha of all child renderers' materials back and forth between minAlpha
 * and maxAlpha. SetTransparency clamps the value and writes it to each material's _Color alpha. It
 * also sets _Cutoff and _TransparentMode on materials that have those properties.
 */
using UnityEngine;

public class PrefabTransparencyControllerLiltoon : MonoBehaviour
{
    [SerializeField] private float minAlpha;      // 最小透明度
    [SerializeField] private float maxAlpha = 1;  // 最大透明度
    [SerializeField] private float changeSpeed = 1; // 透明度変化速度
    /// <summary>
    /// Collected once in Start, so renderers added later are not faded.
    /// </summary>
    private Renderer[] renderers; // 階層内のRendererを取得

    private void Start()
    {
        // 子階層の全てのRendererを取得
        renderers = GetComponentsInChildren<Renderer>();
    }

    private void Update()
    {
        // 時間に応じて透明度を変化
        float alpha = Mathf.PingPong(Time.time * changeSpeed, 1.0f);
        // Example: changeSpeed 1 at Time.time 1.5 gives PingPong 0.5, halfway between minAlpha and
        // maxAlpha; one full cycle lasts 2 / changeSpeed seconds.
        float newAlpha = Mathf.Lerp(minAlpha, maxAlpha, alpha);
        SetTransparency(newAlpha);
    }

    public void SetTransparency(float alpha)
    {
        // Alpha値を制限
        alpha = Mathf.Clamp01(alpha);

        // 各Rendererのマテリアルを取得して透明度を設定
        foreach (Renderer renderer in renderers)
        {
            // Accessing renderer.material creates a per-renderer material instance, so shared
            // materials on other objects are not changed.
            Material material = renderer.material;
            Color color = material.GetColor("_Color");
            color.a = alpha;
            material.SetColor("_Color", color);

            if (material.HasProperty("_Cutoff"))
            {
                // A cutoff near zero keeps faint pixels from being clipped as the alpha falls.
                material.SetFloat("_Cutoff", 0.001f);
            }

            if (material.HasProperty("_TransparentMode"))
            {
                material.SetFloat("_TransparentMode", 2); // Transparentに設定
            }
        }
    }
}
