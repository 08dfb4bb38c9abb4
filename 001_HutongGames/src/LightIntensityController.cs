/*
 * Sets a Light's intensity either at once or by smoothing toward a target each frame.
 * ApplyIntensity and SetIntensityImmediate set the target, and Update moves the light with
 * Mathf.SmoothDamp until the gap falls below Mathf.Epsilon. The smoothing time comes from the last
 * settings passed to ApplyIntensity, which also become the stored defaults.
 */
using UnityEngine;

/// <summary>
/// UnityのLightコンポーネントを制御し、輝度の設定およびスムーズな変更を管理するクラス。
/// </summary>
[RequireComponent(typeof(Light))]
public sealed class LightIntensityController : MonoBehaviour
{
    [System.Serializable]
    public struct IntensitySettings
    {
        [Range(0f, 100f)]
        [Tooltip("設定するライトの輝度")]
        public float intensity;

        [Tooltip("変更に要する時間（0の場合は即時反映）")]
        public float duration;
    }

    [Header("Settings")]
    [SerializeField] private bool _applyOnStart = false;
    [SerializeField] private IntensitySettings _defaultSettings;

    private Light _targetLight;
    /// <summary>
    /// Velocity that Mathf.SmoothDamp carries from one call to the next. It must persist across
    /// Update calls for the smoothing to work.
    /// </summary>
    private float _currentVelocity;
    private float _targetIntensity;
    private bool _isTransitioning;

    private void Awake()
    {
        if (!TryGetComponent<Light>(out _targetLight))
        {
            Debug.LogError($"[{name}] Light component not found.");
            enabled = false;
            return;
        }

        // The starting target equals the current intensity, so nothing moves before a settings
        // call.
        _targetIntensity = _targetLight.intensity;
    }

    private void Start()
    {
        if (_applyOnStart)
        {
            ApplyIntensity(_defaultSettings);
        }
    }

    private void Update()
    {
        if (!_isTransitioning) return;

        // 差分が極小なら即時終了（浮動小数点誤差対策）
        if (Mathf.Abs(_targetLight.intensity - _targetIntensity) < Mathf.Epsilon)
        {
            _targetLight.intensity = _targetIntensity;
            _isTransitioning = false;
            return;
        }

        // duration serves as SmoothDamp's smooth time, an approximate time to reach the target
        // rather than an exact end. The approach is gradual, which is why the epsilon snap above
        // ends the transition.
        _targetLight.intensity = Mathf.SmoothDamp(
            _targetLight.intensity,
            _targetIntensity,
            ref _currentVelocity,
            _defaultSettings.duration
        );
    }

    /// <summary>
    /// 外部から輝度設定を適用します。
    /// </summary>
    /// <param name="settings">輝度値と時間を含む設定構造体</param>
    public void ApplyIntensity(IntensitySettings settings)
    {
        // Stored because Update reads duration from this field on every frame of the transition.
        _defaultSettings = settings;
        _targetIntensity = settings.intensity;

        // A zero or negative duration applies the value at once. For example, intensity 5 with
        // duration 0 sets the light to 5 during this call.
        if (settings.duration <= 0f)
        {
            _targetLight.intensity = _targetIntensity;
            _isTransitioning = false;
        }
        else
        {
            _isTransitioning = true;
        }
    }

    /// <summary>
    /// アニメーション等を介さず、輝度を強制的に設定します。
    /// </summary>
    /// <param name="intensity">設定する値</param>
    public void SetIntensityImmediate(float intensity)
    {
        _targetIntensity = intensity;
        _targetLight.intensity = intensity;
        _isTransitioning = false;
    }
}
