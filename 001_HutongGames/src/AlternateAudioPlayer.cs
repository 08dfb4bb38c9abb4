/*
 * Plays ClipA and ClipB in turn on each call, spreading overlapping plays over all AudioSources on
 * the GameObject. Awake collects those sources as a pool and turns off playOnAwake and looping on
 * each of them. PlayAlternate picks the first idle source. It plays nothing when the number of
 * sounds already playing reaches _maxSimultaneousSounds or when no source is idle.
 */
using UnityEngine;
using System;

/// <summary>
/// 複数のAudioSourceを使用して、交互のクリップを重複再生するコンポーネント。
/// 空いているソースを探して再生を続けます。
/// </summary>
[RequireComponent(typeof(AudioSource))]
public sealed class AlternateAudioPlayer : MonoBehaviour
{
    [System.Serializable]
    public struct AudioBufferSettings
    {
        [Tooltip("再生するオーディオクリップA")]
        public AudioClip ClipA;

        [Tooltip("再生するオーディオクリップB")]
        public AudioClip ClipB;

        [Tooltip("再生音量")]
        [Range(0f, 1f)]
        public float Volume;
    }

    [Header("Settings")]
    [SerializeField] private AudioBufferSettings _settings = new()
    {
        Volume = 1f
    };

    [SerializeField, Range(1, 10)]
    [Tooltip("最大同時再生数（これを超えると再生をスルーします）")]
    private int _maxSimultaneousSounds = 3;

    // --- Private State ---

    private AudioSource[] _pool;
    /// <summary>
    /// Fixed at Awake, so AudioSources added later are not in the pool.
    /// </summary>
    private int _poolSize;
    /// <summary>
    /// Flipped on each call that passes the capacity checks, before the clip null check, so a
    /// missing clip still uses up its turn: with only ClipA set, calls alternate between playing A
    /// and silence.
    /// </summary>
    private bool _useClipB;

    private void Awake()
    {
        // メインのAudioSource（RequireComponentによる必須コンポーネント）を取得
        TryGetComponent<AudioSource>(out var mainSource);

        if (mainSource == null)
        {
            Debug.LogError($"[{name}] AudioSource is missing.");
            enabled = false;
            return;
        }

        // この設定により、同一オブジェクトにアタッチされた全てのAudioSourceがプールとして取得されます。
        _pool = GetComponents<AudioSource>();
        _poolSize = _pool.Length;

        // プール内の全ソースの基本設定を強制（干渉防止）
        for (int i = 0; i < _poolSize; i++)
        {
            _pool[i].playOnAwake = false;
            _pool[i].loop = false;
        }
    }

    /// <summary>
    /// オーディオを交互に再生します（重複再生対応）。
    /// </summary>
    public void PlayAlternate()
    {
        // 1. 現在再生中のAudioSourceの数をカウント
        var playingCount = 0;
        AudioSource availableSource = null;

        // One pass both counts playing sources and remembers the first idle one. Example: a pool
        // of 4, a limit of 3 and two sounds playing gives a count of 2, so the first idle source
        // plays. The limit holds even with spare sources: with 5 sources and a limit of 3, a
        // fourth sound never starts.
        for (var i = 0; i < _poolSize; i++)
        {
            if (_pool[i].isPlaying)
            {
                playingCount++;
            }
            else if (availableSource == null)
            {
                availableSource = _pool[i];
            }
        }

        // 2. 上限制限チェック
        if (playingCount >= _maxSimultaneousSounds) return;

        // 3. 空いているソースが見つからない場合はスルー
        if (availableSource == null)
        {
            return;
        }

        // 4. 交互に再生するクリップを決定
        var clip = _useClipB ? _settings.ClipB : _settings.ClipA;
        _useClipB = !_useClipB;

        if (clip == null)
        {
            return;
        }

        // 5. 再生開始
        availableSource.clip = clip;
        availableSource.volume = _settings.Volume;
        availableSource.Play();
    }
}
