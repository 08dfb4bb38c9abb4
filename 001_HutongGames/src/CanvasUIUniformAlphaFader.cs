/*
 * At Awake, sets the alpha of every UI Graphic and TextMeshProUGUI under this object, inactive
 * ones included, to zero. From Start, a coroutine then raises it linearly to targetAlpha over
 * duration seconds, changing only alpha and keeping each element's RGB.
 */
using UnityEngine;
using TMPro;

public class CanvasUIUniformAlphaFader : MonoBehaviour
{
    [Header("フェード先の透明度 (0: 完全透明, 1: 完全不透明)")]
    [Range(0f, 1f)]
    public float targetAlpha = 1f;

    [Header("フェード時間（秒）")]
    public float duration = 1f;

    /// <summary>
    /// Both arrays are gathered once in Awake, so elements added later are not faded.
    /// </summary>
    private UnityEngine.UI.Graphic[] graphics;
    private TextMeshProUGUI[] tmps;

    void Awake()
    {
        // すべてのGraphicとTMPを取得
        graphics = GetComponentsInChildren<UnityEngine.UI.Graphic>(true);
        tmps = GetComponentsInChildren<TextMeshProUGUI>(true);

        // 初期アルファを0に設定
        SetAlpha(0f);
    }

    void Start()
    {
        StartCoroutine(FadeCoroutine());
    }

    /// <summary>
    /// すべてのUI要素のアルファを一括で設定
    /// </summary>
    void SetAlpha(float alpha)
    {
        foreach (var g in graphics)
        {
            // Entries destroyed after Awake compare equal to null under Unity's object equality
            // and are skipped.
            if (g == null) continue;
            Color c = g.color;
            c.a = alpha;
            g.color = c;
        }

        foreach (var tmp in tmps)
        {
            if (tmp == null) continue;
            Color c = tmp.color;
            c.a = alpha;
            tmp.color = c;
        }
    }

    System.Collections.IEnumerator FadeCoroutine()
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // Example: duration 2 and elapsed 0.5 give t 0.25, so alpha is a quarter of
            // targetAlpha; the clamp keeps the last step from overshooting.
            float t = Mathf.Clamp01(elapsed / duration);
            float a = Mathf.Lerp(0f, targetAlpha, t);
            SetAlpha(a);
            // Waits one frame so the fade advances once per frame by that frame's deltaTime.
            yield return null;
        }

        // 最後に targetAlpha を保証
        SetAlpha(targetAlpha);
    }
}
