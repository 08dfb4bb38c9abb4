/*
 * ActivateParticleTemporarily runs one timed cycle: it turns the particle object on, sets the
 * renderer's _Color alpha to 1, waits activeDuration, fades the alpha to 0 over fadeDuration, then
 * turns the object off. A new call stops any running cycle and starts over, and because each cycle
 * begins by forcing alpha back to 1, a fade that was cut short is undone.
 */
using System.Collections;
using UnityEngine;

public class TimedParticleActivatorWithFade : MonoBehaviour
{
    [Header("対象パーティクル")]
    [SerializeField] private GameObject particleObject;

    [Header("表示時間（秒）")]
    [SerializeField] private float activeDuration = 2f;

    [Header("フェード時間（秒）")]
    [SerializeField] private float fadeDuration = 1f;

    [Header("フェード対象レンダラー（lilToonマテリアル）")]
    [SerializeField] private Renderer targetRenderer;

    [Header("デバッグログ出力（動作確認用）")]
    [SerializeField] private bool enableDebugLog = true;

    private Coroutine currentCoroutine = null;
    private Material fadeMaterial;
    private Color originalColor;

    void Start()
    {
        if (targetRenderer != null)
        {
            // Renderer.material gives this renderer its own material instance, so the alpha
            // changes stay off the shared asset; calls made before Start find fadeMaterial null
            // and skip the fade.
            fadeMaterial = targetRenderer.material;
            originalColor = fadeMaterial.GetColor("_Color");
        }
    }

    public void ActivateParticleTemporarily()
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }
        currentCoroutine = StartCoroutine(ActivateAndFadeRoutine());
    }

    private IEnumerator ActivateAndFadeRoutine()
    {
        if (enableDebugLog)
        {
            Debug.Log("[TimedParticleActivatorWithFade] パーティクルON");
        }

        if (particleObject != null)
        {
            particleObject.SetActive(true);
        }

        if (fadeMaterial != null)
        {
            Color c = originalColor;
            c.a = 1f;
            fadeMaterial.SetColor("_Color", c);
        }

        yield return new WaitForSeconds(activeDuration);

        if (fadeMaterial != null)
        {
            float elapsed = 0f;
            Color color = fadeMaterial.GetColor("_Color");
            // Uses scaled time, like WaitForSeconds above. With fadeDuration 1, alpha is 0.75 at
            // 0.25 s. The loop ends before t reaches 1, so alpha is set to 0 after it, and a
            // fadeDuration of 0 skips straight to that step.
            while (elapsed < fadeDuration)
            {
                float t = elapsed / fadeDuration;
                color.a = Mathf.Lerp(1f, 0f, t);
                fadeMaterial.SetColor("_Color", color);

                elapsed += Time.deltaTime;
                yield return null;
            }
            color.a = 0f;
            fadeMaterial.SetColor("_Color", color);
        }

        if (enableDebugLog)
        {
            Debug.Log("[TimedParticleActivatorWithFade] パーティクルOFF");
        }

        if (particleObject != null)
        {
            particleObject.SetActive(false);
        }

        currentCoroutine = null;
    }
}
