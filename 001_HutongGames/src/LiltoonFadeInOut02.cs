/*
 * Fades a Renderer between transparent and a target alpha through a MaterialPropertyBlock, scaling
 * the material's _Color alpha and also writing _AlphaScale. The object starts transparent in Awake
 * and returns to transparent on disable. When autoStartFadeIn is set, it fades in automatically on
 * each enable. The three public entry points all call FadeToAlpha, which starts from the current
 * alpha, so a fade requested midway continues from where the last one stopped. Update counts down
 * an optional delay, then interpolates linearly until the target is reached.
 */
using UnityEngine;

/// <summary>
/// lilToonマテリアルのフェードイン・アウトを制御するクラス。
/// RendererのPropertyBlockを使用し、マテリアルのインスタンス化を避けてアルファ値を制御します。
/// </summary>
[RequireComponent(typeof(Renderer))]
public class LiltoonFadeInOut02 : MonoBehaviour
{
    // プロパティブロック用のプロパティID（文字列検索を毎フレーム行わないようにキャッシュ）
    private static readonly int PropColor = Shader.PropertyToID("_Color");
    /// <summary>
    /// Written alongside _Color, so shaders that read this property get the same fade factor.
    /// </summary>
    private static readonly int PropAlphaScale = Shader.PropertyToID("_AlphaScale");

    [Header("自動実行設定")]
    [Tooltip("オブジェクトが有効(Active)になった時に自動でフェードインするか")]
    [SerializeField] private bool autoStartFadeIn = true;
    [Tooltip("フェード開始までの待ち時間（秒）")]
    [SerializeField, Range(0f, 5f)] private float delayBeforeFade = 0f;

    [Header("フェード基本設定")]
    [Tooltip("フェードにかかる時間（秒）")]
    [SerializeField, Range(0.01f, 10f)] private float fadeDuration = 1.0f;

    [Header("UnityEvent用設定")]
    [Tooltip("FadeToAlphaByEventを呼んだ際の目標透明度")]
    [SerializeField, Range(0f, 1f)] private float targetAlphaByEvent = 1.0f;

    [Header("デバッグ")]
    [SerializeField] private bool debugLog = false;

    private Renderer objectRenderer;
    private MaterialPropertyBlock propBlock;
    /// <summary>
    /// The material's own colour. The faded alpha is always a fraction of this colour's alpha.
    /// </summary>
    private Color initialColor;
    
    // 状態管理用
    private float currentAlpha;
    private float fadeTargetAlpha = 1f;
    /// <summary>
    /// Alpha at the moment the current fade began. The lerp runs from this value to
    /// fadeTargetAlpha.
    /// </summary>
    private float fadeStartAlpha;
    private float fadeElapsed;
    /// <summary>
    /// Remaining delay in seconds. Update counts it down before fadeElapsed starts advancing.
    /// </summary>
    private float fadeDelay;
    private bool isFading;

    #region Unity Lifecycle

    private void Awake()
    {
        if (!TryGetComponent(out objectRenderer))
        {
            // Logged only when debugLog is on; otherwise a missing renderer produces no message.
            if (debugLog) Debug.LogError($"[{nameof(LiltoonFadeInOut02)}] Renderer not found.", this);
            enabled = false;
            return;
        }

        // Awake runs before OnEnable, so the object is made transparent here before any automatic
        // fade-in starts.
        propBlock = new MaterialPropertyBlock();
        objectRenderer.GetPropertyBlock(propBlock);

        // 元のマテリアルの色を取得
        initialColor = objectRenderer.sharedMaterial.GetColor(PropColor);
        
        // 初期状態は透明
        SetAlpha(0f); 
    }

    private void OnEnable()
    {
        if (autoStartFadeIn)
        {
            // Runs on every activation, so a reused object fades in again from the zero alpha that
            // OnDisable left.
            StartFadeIn();
        }
    }

    private void OnDisable()
    {
        // 状態をリセット（オブジェクト再利用に備える）
        ResetState();
    }

    #endregion

    /// <summary>
    /// 外部（UnityEvent）から呼び出し可能な汎用フェードインメソッド。
    /// </summary>
    public void StartFadeIn()
    {
        FadeToAlpha(1f, fadeDuration, delayBeforeFade);
    }

    /// <summary>
    /// 外部（UnityEvent）から呼び出し可能な汎用フェードアウトメソッド。
    /// 即時またはDelay付きのフェードを開始します。
    /// </summary>
    public void StartFadeOut()
    {
        FadeToAlpha(0f, fadeDuration, delayBeforeFade);
    }

    /// <summary>
    /// 任意の透明度へ遷移するためのUnityEvent用エントリポイント。
    /// </summary>
    public void FadeToAlphaByEvent()
    {
        FadeToAlpha(targetAlphaByEvent, fadeDuration, delayBeforeFade);
    }

    /// <summary>
    /// 指定した透明度へ指定時間で遷移する中核メソッド。
    /// </summary>
    /// <param name="alpha">目標の透明度(0.0 ~ 1.0)</param>
    /// <param name="duration">遷移にかける時間（秒）</param>
    /// <param name="delay">遷移開始までの遅延時間（秒）</param>
    private void FadeToAlpha(float alpha, float duration, float delay)
    {
        if (objectRenderer == null) return;

        // Example: at alpha 0.4, StartFadeOut with fadeDuration 1 goes from 0.4 to 0 over one
        // second, rather than starting from 1.
        fadeStartAlpha = currentAlpha;
        fadeTargetAlpha = Mathf.Clamp01(alpha);
        fadeElapsed = 0f;
        // Overwrites the serialized fadeDuration, which later entry points pass back in. The 0.01
        // floor keeps the division in Update finite.
        fadeDuration = Mathf.Max(0.01f, duration);
        fadeDelay = delay;
        isFading = true;

        if (debugLog)
        {
            Debug.Log($"[{nameof(LiltoonFadeInOut02)}] Fade Start: {fadeStartAlpha} -> {fadeTargetAlpha}", this);
        }
    }

    private void Update()
    {
        if (!isFading) return;

        // Delay処理
        if (fadeDelay > 0f)
        {
            // The frame on which the delay runs out still returns, so interpolation begins on the
            // following frame.
            fadeDelay -= Time.deltaTime;
            return;
        }

        fadeElapsed += Time.deltaTime;
        // Example: fadeDuration 1 with 0.25 s elapsed gives t = 0.25, so a fade from 0 to 1 sets
        // alpha to 0.25.
        float t = Mathf.Clamp01(fadeElapsed / fadeDuration);

        float newAlpha = Mathf.Lerp(fadeStartAlpha, fadeTargetAlpha, t);
        SetAlpha(newAlpha);

        if (t >= 1f)
        {
            isFading = false;
            if (debugLog) Debug.Log($"[{nameof(LiltoonFadeInOut02)}] Fade Completed", this);
        }
    }

    /// <summary>
    /// 透明度状態をMaterialPropertyBlockを介してシェーダに適用する。
    /// </summary>
    /// <param name="alpha">0.0 ~ 1.0</param>
    private void SetAlpha(float alpha)
    {
        currentAlpha = alpha;

        // 変更のために現在のブロック値を取得
        objectRenderer.GetPropertyBlock(propBlock);

        // メインカラーのAlpha制御
        Color newColor = initialColor;
        // Example: a material alpha of 0.8 at fade alpha 0.5 gives 0.4, while _AlphaScale receives
        // the plain 0.5.
        newColor.a *= alpha; // 元の透明度を考慮する
        propBlock.SetColor(PropColor, newColor);

        // 特定シェーダで別途Alpha制御が必要な場合のフォールバック
        propBlock.SetFloat(PropAlphaScale, alpha);

        objectRenderer.SetPropertyBlock(propBlock);
    }

    private void ResetState()
    {
        isFading = false;
        // Also writes zero alpha, so a later enable starts its fade-in from transparent.
        SetAlpha(0f);
    }

    // プロパティブロックの解除
    private void OnDestroy()
    {
        if (objectRenderer != null)
        {
            // Passing null removes every override on this renderer, so it draws with its material
            // values again.
            objectRenderer.SetPropertyBlock(null);
        }
    }
}
