/*
 * Fades a Renderer in from invisible by raising the _Color alpha and the _EmissionColor brightness
 * from zero to their target values over a set duration, through a MaterialPropertyBlock. Every
 * enable resets the timer and writes the zero state at once. Update then raises both values
 * linearly until the ratio reaches 1. ResetFade restarts the fade from zero on the next frame.
 */
using UnityEngine;

/// <summary>
/// lilToonシェーダーのプロパティを動的に制御し、フェードイン演出を行うスクリプト。
/// マテリアルのインスタンス化を回避するためにMaterialPropertyBlockを使用。
/// </summary>
[RequireComponent(typeof(Renderer))]
public class lilToonFader : MonoBehaviour
{
    [System.Serializable]
    public struct FadeSettings
    {
        [Tooltip("推移にかける時間（秒）")]
        [Range(0.01f, 10f)]
        public float duration;

        [Header("Target Values")]
        [Tooltip("メインカラーの最終的な透明度 (0-1)")]
        [Range(0f, 1f)]
        public float targetMainAlpha;

        [Tooltip("エミッションの最終的な輝度倍率 (0-1)")]
        [Range(0f, 1f)]
        public float targetEmissionIntensity;
    }

    [Header("Configuration")]
    [SerializeField] private FadeSettings _settings = new FadeSettings
    {
        duration = 2f,
        targetMainAlpha = 1f,
        targetEmissionIntensity = 1f
    };

    // Shaderプロパティ名のキャッシュ（Stringリテラルへのアクセスを最適化）
    private static readonly int MainColorId = Shader.PropertyToID("_Color");
    private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");

    private Renderer _targetRenderer;
    private MaterialPropertyBlock _propBlock;
    private float _timer;
    private bool _isProcessing;
    /// <summary>
    /// Base colours are read once from the shared material. During the fade the main colour's alpha
    /// is replaced, while the emission RGB is scaled.
    /// </summary>
    private Color _baseMainColor;
    private Color _baseEmissionColor;

    #region Unity Lifecycle

    private void Awake()
    {
        if (!TryGetComponent<Renderer>(out _targetRenderer))
        {
            Debug.LogError($"[{name}] Renderer not found.");
            enabled = false;
            return;
        }

        _propBlock = new MaterialPropertyBlock();

        // マテリアルのインスタンス化を避けるため、sharedMaterialから初期値を取得する
        _baseMainColor = _targetRenderer.sharedMaterial.GetColor(MainColorId);
        _baseEmissionColor = _targetRenderer.sharedMaterial.GetColor(EmissionColorId);
    }

    private void OnEnable()
    {
        ResetFade();
        // Written immediately, so the object is invisible on its first rendered frame rather than
        // waiting for Update.
        ApplyFading(0f);
    }

    private void Update()
    {
        if (!_isProcessing) return;

        _timer += Time.deltaTime;
        // Example: duration 2 with 1 s elapsed gives ratio 0.5.
        float ratio = Mathf.Clamp01(_timer / _settings.duration);

        ApplyFading(ratio);

        if (ratio >= 1f)
        {
            // After completion the final values stay in place until ResetFade or the next enable.
            _isProcessing = false;
        }
    }
    #endregion

    #region Internal Methods

    /// <summary>
    /// ブレンド状態に応じたプロパティの計算と適用
    /// </summary>
    /// <param name="ratio">0.0 ~ 1.0</param>
    private void ApplyFading(float ratio)
    {
        // Reading the block first keeps any other overrides set on this renderer.
        _targetRenderer.GetPropertyBlock(_propBlock);

        // Main Color Alpha制御
        Color newMainColor = _baseMainColor;
        // The material's own alpha is ignored, and alpha runs from 0 to targetMainAlpha. For
        // example, it is 0.5 at ratio 0.5 with a target of 1.
        newMainColor.a = Mathf.Lerp(0f, _settings.targetMainAlpha, ratio);
        _propBlock.SetColor(MainColorId, newMainColor);

        // Emission Color輝度制御
        float currentEmissionIntensity = Mathf.Lerp(0f, _settings.targetEmissionIntensity, ratio);
        // Example: base emission (1, 0.5, 0) at intensity 0.5 becomes (0.5, 0.25, 0). The emission
        // alpha is left unchanged.
        Color newEmissionColor = new Color(
            _baseEmissionColor.r * currentEmissionIntensity,
            _baseEmissionColor.g * currentEmissionIntensity,
            _baseEmissionColor.b * currentEmissionIntensity,
            _baseEmissionColor.a
        );
        _propBlock.SetColor(EmissionColorId, newEmissionColor);

        _targetRenderer.SetPropertyBlock(_propBlock);
    }

    #endregion
    
    /// <summary>
    /// フェード状態を初期化する
    /// </summary>
    public void ResetFade()
    {
        _timer = 0f;
        // Only the timer and flag are reset. The next Update recomputes the ratio from the reset
        // timer, so the values drop back near zero and rise again.
        _isProcessing = true;
    }
}
