/*
 * Samples a target Transform's local position, rotation and scale at a fixed rate into
 * preallocated arrays while recording is on. Initialize sizes the four parallel buffers once,
 * StartRecording rewinds to frame zero, and Update fills one slot per elapsed interval until
 * StopRecording is called or the buffers fill; CurrentFrame tells how many slots hold data from
 * the latest take.
 */
using UnityEngine;

/// <summary>
/// 指定したTransformの座標・回転・スケールを一定間隔で記録するコンポーネントです。
/// </summary>
[RequireComponent(typeof(Transform))]
public class TransformRecorder : MonoBehaviour
{
    [Header("Record Target")]
    [Tooltip("録画対象。未指定時は自身を対象とする")]
    [SerializeField] private Transform targetTransform;

    [Header("Settings")]
    [Tooltip("サンプリング周波数(Hz)")]
    [SerializeField, Range(10, 120)] 
    private int recordFrameRate = 90;

    [Tooltip("最大録画時間(秒)")]
    [SerializeField, Range(1, 600)] 
    private int maxRecordSeconds = 60;

    [Tooltip("保存時のアセット名")]
    [SerializeField] 
    private string clipName = "RecordedMotion";

    [Tooltip("保存先ディレクトリ(Assets/からの相対パス)")]
    [SerializeField] 
    private string saveDirectory = "Assets/Recordings";

    // GCアロケーションを抑制したデータバッファ
    private Vector3[] _posBuf;
    private Quaternion[] _rotBuf;
    private Vector3[] _scaBuf;
    private float[] _timeBuf;

    private int _currentFrame;
    private int _maxFrames;
    private bool _isRecording;
    private bool _isInitialized;
    private float _timer;
    private float _interval;

    public bool IsRecording => _isRecording;
    public int CurrentFrame => _currentFrame;

    private void Awake()
    {
        // 必要に応じて初期化時の例外がシーンに影響しないよう保護
        if (!Initialize()) enabled = false;
    }

    /// <summary>
    /// ターゲットの設定と録画用バッファの事前アロケートを行います。
    /// </summary>
    public bool Initialize()
    {
        if (_isInitialized) return true;

        if (targetTransform == null)
        {
            targetTransform = transform;
        }

        // One slot per sample for the whole allowed duration, e.g. 60 s × 90 Hz = 5,400 entries
        // per buffer; since Initialize returns early once done, later changes to the rate or
        // duration have no effect.
        _maxFrames = maxRecordSeconds * recordFrameRate;
        
        try
        {
            // 領域を事前に確保し、録画中のフレーム内での動的メモリ確保を回避
            _posBuf = new Vector3[_maxFrames];
            _rotBuf = new Quaternion[_maxFrames];
            _scaBuf = new Vector3[_maxFrames];
            _timeBuf = new float[_maxFrames];
        }
        catch (System.OutOfMemoryException)
        {
            Debug.LogError($"[TransformRecorder] 録画バッファの確保に失敗しました。最大秒数を下げてください。");
            return false;
        }

        _interval = 1f / recordFrameRate;
        _isInitialized = true;
        return true;
    }

    /// <summary>
    /// 録画を開始します。
    /// </summary>
    public void StartRecording()
    {
        if (_isRecording) return;
        if (!_isInitialized) Initialize();

        // Rewinding means the previous take is overwritten from slot zero.
        _currentFrame = 0;
        _timer = 0f;
        _isRecording = true;

        Debug.Log("<color=red>● Recording Started</color>");
    }

    /// <summary>
    /// 録画を停止します。
    /// </summary>
    public void StopRecording()
    {
        if (!_isRecording) return;

        _isRecording = false;

        Debug.Log("<color=white>■ Recording Stopped</color>");
    }

    private void Update()
    {
        if (!_isRecording) return;

        _timer += Time.deltaTime;

        // 指定サンプリングレートの時間間隔を超えるまで蓄積
        while (_timer >= _interval)
        {
            if (_currentFrame >= _maxFrames)
            {
                StopRecording();
                return;
            }

            // 値渡しで格納
            _posBuf[_currentFrame] = targetTransform.localPosition;
            _rotBuf[_currentFrame] = targetTransform.localRotation;
            _scaBuf[_currentFrame] = targetTransform.localScale;
            // Timestamps are ideal multiples of the interval, not real elapsed time, so uneven
            // frames don't show in them.
            _timeBuf[_currentFrame] = _currentFrame * _interval;

            _currentFrame++;
            _timer -= _interval;
        }
    }
}
