/*
 * Fills an array with random values drawn from minRandomValue to maxRandomValue, clamps each to
 * the slider's range and optionally rounds it, then replays that array in a loop on a coroutine.
 * Every framesPerStep frames the loop moves to the next element and wraps at the end, writing each
 * value to the slider and label and raising OnAppliedValue. Awake shows a first value at once.
 * OnEnable starts playback when autoStart is set and OnDisable stops it, with _isPlaying keeping
 * start and stop from running twice. The setters only change settings: length and range take
 * effect at the next GeneratePattern, while the step width applies on the loop's next frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using UnityEngine.Events;

/// <summary>
/// 波形（配列）を生成し、周期的に値を進める攻撃風ゲージ制御。
/// 波形は Slider 側の Min/Max とは独立に、本クラスの minRandomValue ～ maxRandomValue を使って生成（値はスライダー範囲でクランプ）。
/// </summary>
public class UISliderPulseFixedPattern : MonoBehaviour
{
    [Header("対象 UI")]
    [SerializeField] private Slider targetSlider;
    [SerializeField] private TMP_Text valueLabel;

    [Header("ランダム値の独立範囲（スライダー設定とは独立）")]
    [Tooltip("波形生成に使う最小値（スライダーのmin/maxとは独立設定）")]
    [SerializeField] private float minRandomValue = 0f;
    [Tooltip("波形生成に使う最大値（スライダーのmin/maxとは独立設定）")]
    [SerializeField] private float maxRandomValue = 100f;

    [Header("波形パターン設定")]
    [Tooltip("波形の要素数。短いほど周回が速く、毎フレームの乱高下が強調されます")]
    [SerializeField] private int patternLength = 10;
    [Tooltip("true: 起動時に波形を新規生成 / false: 外部から GeneratePattern を呼ぶ")]
    [SerializeField] private bool generateOnAwake = true;
    [Tooltip("外部から固定乱数シードを与える（同じ見た目を再現したい時）")]
    [SerializeField] private bool useSeed = false;
    [SerializeField] private int randomSeed = 12345;

    [Header("再生設定")]
    [Tooltip("何フレームで次の要素へ進むか（1=毎フレーム遷移、2=2フレーム保持など）")]
    [SerializeField] private int framesPerStep = 1;
    [Tooltip("整数表示したい場合にON（0～100ゲージ等）")]
    [SerializeField] private bool roundToInt = true;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    [Tooltip("有効化時に自動スタート")]
    [SerializeField] private bool autoStart = true;

    [Header("イベント（任意）")]
    [Tooltip("新しい値を適用した時に通知（現在値を送出）")]
    public UnityEvent<float> OnAppliedValue;

    // --- 内部 ---
    private float[] _pattern;
    /// <summary>
    /// Position in _pattern of the value shown on the loop's next frame; GeneratePattern sets it
    /// back to 0.
    /// </summary>
    private int _index;
    /// <summary>
    /// Frames the current element has been shown; when it reaches framesPerStep the index advances
    /// and this returns to 0.
    /// </summary>
    private int _frameCounter;

    private Coroutine _loop;
    private bool _isPlaying;

    void Awake()
    {
        // 念のためガード
        if (patternLength < 2) patternLength = 2;
        if (framesPerStep < 1) framesPerStep = 1;

        // If no pattern is generated here, the clamped midpoint of the random range is shown
        // instead (0..100 gives 50), and StartPulse builds a pattern later.
        if (generateOnAwake)
            GeneratePattern();
        // 初期値はパターン先頭を即時適用（見た目の一致感）
        var initial = (_pattern != null && _pattern.Length > 0)
            ? _pattern[0]
            : ClampToSlider((minRandomValue + maxRandomValue) * 0.5f);

        ApplyToUI(initial);
    }

    void OnEnable()
    {
        if (autoStart)
            StartPulse();
    }

    void OnDisable()
    {
        StopPulse();
    }

    /// <summary>PatternLength と Random Range から波形を生成。</summary>
    public void GeneratePattern()
    {
        // InitState reseeds Unity's shared generator, so the same seed, length and range yield the
        // same pattern; it also fixes the sequence other UnityEngine.Random users draw afterwards.
        if (useSeed)
            Random.InitState(randomSeed);

        _pattern = new float[patternLength];
        for (int i = 0; i < patternLength; i++)
        {
            float v = Random.Range(minRandomValue, maxRandomValue);
            // Clamping happens before rounding: with a 0..100 slider and a -20..120 range, every
            // draw below 0 becomes exactly 0.
            v = ClampToSlider(v);
            if (roundToInt) v = Mathf.Round(v);
            _pattern[i] = v;
        }
        // Resetting here makes a running loop continue from the start of the new pattern on its
        // next frame.
        _index = 0;
        _frameCounter = 0;

        if (enableDebugLog)
            Debug.Log($"{nameof(UISliderPulseFixedPattern)}: Pattern generated (len={patternLength})", this);
    }

    /// <summary>再生開始。</summary>
    public void StartPulse()
    {
        if (_isPlaying) return;
        // Ensures PlayLoop always has a non-empty array to index even when generateOnAwake was
        // off.
        if (_pattern == null || _pattern.Length == 0) GeneratePattern();

        _isPlaying = true;
        _loop = StartCoroutine(PlayLoop());

        if (enableDebugLog)
            Debug.Log($"{nameof(UISliderPulseFixedPattern)}: Start", this);
    }

    /// <summary>再生停止。</summary>
    public void StopPulse()
    {
        if (!_isPlaying) return;

        _isPlaying = false;
        if (_loop != null)
        {
            StopCoroutine(_loop);
            _loop = null;
        }

        if (enableDebugLog)
            Debug.Log($"{nameof(UISliderPulseFixedPattern)}: Stop", this);
    }

    /// <summary>外部から波形長を変更（次回の GeneratePattern 呼び出しから反映）。</summary>
    public void SetPatternLength(int length)
    {
        if (length < 2) length = 2;
        patternLength = length;

        if (enableDebugLog)
            Debug.Log($"{nameof(UISliderPulseFixedPattern)}: SetPatternLength={patternLength}", this);
    }

    /// <summary>波形生成用のランダム範囲を外部から変更。</summary>
    public void SetRandomRange(float min, float max)
    {
        // Swaps reversed bounds, so (80, 20) is stored as 20..80.
        if (max < min) { var t = min; min = max; max = t; }
        minRandomValue = min;
        maxRandomValue = max;

        if (enableDebugLog)
            Debug.Log($"{nameof(UISliderPulseFixedPattern)}: SetRandomRange [{minRandomValue}..{maxRandomValue}]", this);
    }

    /// <summary>外部から進行速度（フレーム毎ステップ）を変更。</summary>
    public void SetFramesPerStep(int frames)
    {
        if (frames < 1) frames = 1;
        framesPerStep = frames;

        if (enableDebugLog)
            Debug.Log($"{nameof(UISliderPulseFixedPattern)}: SetFramesPerStep={framesPerStep}", this);
    }

    /// <summary>外部から乱数シードを設定（useSeed=true時に有効）。</summary>
    public void SetSeed(int seed)
    {
        randomSeed = seed;
    }

    // ---------------------- 内部処理 ----------------------

    IEnumerator PlayLoop()
    {
        // The value is applied before the counter advances, so each element stays for
        // framesPerStep frames: with 2 and pattern [a,b,c] the frames show a,a,b,b,c,c,a.
        while (_isPlaying)
        {
            // 現在要素
            float v = _pattern[_index];

            // UI反映 + イベント
            ApplyToUI(v);
            OnAppliedValue?.Invoke(v);

            // 次へ進む制御
            _frameCounter++;
            if (_frameCounter >= framesPerStep)
            {
                _frameCounter = 0;
                _index++;
                if (_index >= _pattern.Length) _index = 0; // 最初に戻る（無限ループ）
            }

            // Yielding null runs one step per rendered frame, so playback speed follows the frame
            // rate rather than elapsed time.
            yield return null;
        }
    }

    float ClampToSlider(float v)
    {
        // Without a slider there is no range to clamp to, so generated values keep the full random
        // range.
        if (targetSlider == null) return v;
        if (v < targetSlider.minValue) return targetSlider.minValue;
        if (v > targetSlider.maxValue) return targetSlider.maxValue;
        return v;
    }

    void ApplyToUI(float value)
    {
        if (targetSlider != null)
            targetSlider.value = value;

        if (valueLabel != null)
        {
            // Rounding here changes only the label text; the slider receives the value unrounded.
            if (roundToInt)
                valueLabel.text = Mathf.RoundToInt(value).ToString();
            else
                valueLabel.text = value.ToString("0.##");
        }
    }
}
