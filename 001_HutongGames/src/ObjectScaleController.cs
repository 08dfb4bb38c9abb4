/*
 * Animates a transform's local scale from its current value to a target over a set duration with
 * smoothstep easing, advanced each frame in Update. ApplyScale captures the start scale and arms
 * the animation. OnEnable can start it with the default parameters, and OnDisable halts it at the
 * current scale.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class ObjectScaleController : MonoBehaviour
{
    [System.Serializable]
    public struct ScaleParams
    {
        [TooltipAttribute("目標とするスケール値")]
        public Vector3 TargetScale;

        [RangeAttribute(0.1f, 10.0f)]
        [TooltipAttribute("変化にかかる時間（秒）")]
        public float Duration;
    }

    [HeaderAttribute("Settings")]
    [SerializeField] private ScaleParams _defaultParams = new ScaleParams { TargetScale = Vector3.one, Duration = 1.0f };
    [SerializeField] private bool _playOnEnable = false;

    private Vector3 _initialScale;
    private Vector3 _targetScale;
    private float _duration;
    private float _elapsedTime;
    private bool _isScaling;

    private void Awake()
    {
        _initialScale = transform.localScale;

        if (Mathf.Approximately(_defaultParams.Duration, 0f))
        {
            Debug.LogError($"[{name}] Duration cannot be zero.", this);
            enabled = false;
        }
    }

    private void OnEnable()
    {
        if (_playOnEnable)
        {
            ApplyScale(_defaultParams);
        }
    }

    private void OnDisable()
    {
        _isScaling = false;
    }

    /// <summary>
    /// スケール設定をプログラムから適用し、変化を開始します。
    /// </summary>
    public void ApplyScale(ScaleParams parameters)
    {
        // The start is the scale at call time, so a call during an animation continues from the
        // current size instead of jumping back.
        _initialScale = transform.localScale;
        _targetScale = parameters.TargetScale;
        _duration = parameters.Duration;
        _elapsedTime = 0f;
        _isScaling = true;
    }

    private void Update()
    {
        if (!_isScaling) return;

        _elapsedTime += Time.deltaTime;
        float t = _elapsedTime / _duration;

        if (t >= 1f)
        {
            // 終了時の浮動小数点誤差を補正
            transform.localScale = _targetScale;
            _isScaling = false;
            return;
        }

        // SmoothStepによる補間
        float smoothT = (t * t * (3.0f - 2.0f * t));

        // Smoothstep eases in and out: t = 0.25 gives 0.15625, t = 0.5 gives 0.5 and t = 0.75
        // gives 0.84375.
        transform.localScale = Vector3.LerpUnclamped(_initialScale, _targetScale, smoothT);
    }
}
