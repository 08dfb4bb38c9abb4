/*
 * Plays sound effects and looping background music by string key through one AudioSource. Awake
 * builds key-to-clip and key-to-event tables once, and every public play call (PlayOnce,
 * PlayWithRequest, PlayByName) funnels into InternalPlay. In OneShotSE mode, clips layer over each
 * other, and a matching completion event is scheduled after the clip's length. In LoopBGM mode,
 * the source clip is replaced and looped, and FadeOutAndStop can lower it to silence before
 * ForceStop. _temporaryVolume is a one-use override that PlayWithRequest sets and the next
 * InternalPlay consumes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AudioSource))]
public class SEListPlayer : MonoBehaviour
{
    /// <summary>
    /// Pairs a lookup key with a clip. Entries with an empty key or no clip are dropped when the
    /// table is built, and for a repeated key only the first entry is kept.
    /// </summary>
    [System.Serializable]
    public class SEEntry
    {
        public string key;
        public AudioClip clip;
    }

    /// <summary>
    /// Binds a UnityEvent to a clip key. It is only consulted in OneShotSE mode, where it is
    /// invoked once the clip's length has elapsed.
    /// </summary>
    [System.Serializable]
    public class SECompletionEntry
    {
        [Tooltip("終了を検知するSEのキー")]
        public string key;
        [Tooltip("再生終了時に実行されるイベント")]
        public UnityEvent onComplete;
    }

    /// <summary>
    /// OneShotSE overlays clips with PlayOneShot and leaves isPlaying false. LoopBGM replaces the
    /// source clip, loops it, and is the only mode FadeOutAndStop acts on.
    /// </summary>
    public enum PlayMode { OneShotSE, LoopBGM }

    /// <summary>
    /// Optional. When left empty, Awake falls back to the AudioSource on this object.
    /// </summary>
    [Header("■ Components")]
    [SerializeField] private AudioSource targetAudioSource;
    
    [Header("■ SE / BGM Settings")]
    [SerializeField] private List<SEEntry> seList = new List<SEEntry>();

    [Header("■ Completion Events")]
    [SerializeField] private List<SECompletionEntry> completionEvents = new List<SECompletionEntry>();
    
    [SerializeField] public PlayMode playMode;
    [Header("■ Default Values")]
    [SerializeField, Range(0, 1)] private float defaultVolume = 1.0f;
    [SerializeField] private bool playDefaultOnEnable = false;
    [SerializeField] private string defaultKey = "";

    /// <summary>
    /// Inspector-visible flag. It is true only after a LoopBGM clip starts, and it is cleared by
    /// ForceStop or by a later one-shot.
    /// </summary>
    [SerializeField] private bool isPlaying;
    [Header("■ State (Debug)")]
    [SerializeField] private string currentKey = "(None)";

    [SerializeField] private bool debugLog = false;

    /// <summary>
    /// Built once in Awake, so later edits to seList or completionEvents are not picked up.
    /// </summary>
    private Dictionary<string, AudioClip> _seDict;
    private Dictionary<string, UnityEvent> _eventDict;

    private void Awake()
    {
        // An Inspector reference wins; otherwise the sibling AudioSource is used. With neither,
        // the component disables itself.
        if (targetAudioSource == null && !TryGetComponent(out targetAudioSource))
        {
            Debug.LogError($"[SEListPlayer] AudioSource missing on {name}.", this);
            enabled = false;
            return;
        }
        
        targetAudioSource.playOnAwake = false;
        // One-shot loudness is scaled by this source volume, so it acts as the base level for
        // OneShotSE mode.
        targetAudioSource.volume = defaultVolume;

        // Awake runs before OnEnable, so the tables already exist when OnEnable plays the default
        // key.
        BuildDictionary();
    }

    private void OnEnable()
    {
        if (playDefaultOnEnable && !string.IsNullOrEmpty(defaultKey))
        {
            PlayByName(defaultKey);
        }
    }

    private void OnDisable()
    {
        // Stopping here also cancels pending completion events, so clips cut off by disabling
        // never fire theirs.
        ForceStop();
    }

    // -------------------------------------------------------
    // 外部公開API
    // -------------------------------------------------------

    private HashSet<string> _playedKeys = new HashSet<string>();
    /// <summary>
    /// Handles of pending completion coroutines, kept so ForceStop can cancel them. The list is
    /// only emptied there.
    /// </summary>
    private List<Coroutine> _activeCompletionCoroutines = new List<Coroutine>();
    
    /// <summary>
    /// 指定したキーのSEを、同じゲームプレイ中（インスタンス存続中）に1回だけ再生する
    /// </summary>
    public void PlayOnce(string key)
    {
        if (string.IsNullOrEmpty(key) || _playedKeys.Contains(key))
        {
            if (debugLog && !string.IsNullOrEmpty(key))
            {
                Debug.Log($"[SEListPlayer] {key} is already played. Ignoring.");
            }
            return;
        }
        
        // The key is marked before playback is attempted, so a key that has no clip still counts
        // as played.
        _playedKeys.Add(key);
        PlayByName(key);
    }
    
    /// <summary>
    /// PlayOnceで記憶した再生済みキーをすべてリセットする
    /// </summary>
    public void ResetPlayedKeys()
    {
        _playedKeys.Clear();
    }

    /// <summary>
    /// -1 means no override. Any 0..1 value set by PlayWithRequest is consumed by the next
    /// InternalPlay.
    /// </summary>
    private float _temporaryVolume = -1f;

    /// <summary>
    /// SEPlayRequestを使ってSEを再生する
    /// </summary>
    public void PlayWithRequest(SEPlayRequest request)
    {
        if (request == null) return;
        
        // 独自音量設定の反映（-1をデフォルト扱いに）
        _temporaryVolume = request.useDefaultVolume ? -1f : Mathf.Clamp01(request.volume);
        
        // If request.key has no clip, InternalPlay is not reached, and the override stays set
        // until the next successful play.
        PlayByName(request.key);
    }

    public void PlayByName(string key)
    {
        var clip = GetClip(key);
        if (clip == null) return;

        currentKey = key;
        InternalPlay(clip, key);
    }

    private void InternalPlay(AudioClip clip, string key)
    {
        // A new play cancels any fade in progress, so the old fade does not keep pulling the
        // source volume down.
        CancelFadeOut();
        
        // 今回の再生で使用する実効音量を決定
        float effectiveVolume = _temporaryVolume >= 0 ? _temporaryVolume : defaultVolume;
        _temporaryVolume = -1f; // 使ったら即座にリセット
        
        if (playMode == PlayMode.OneShotSE)
        {
            // PlayOneShot mixes over whatever is already sounding; the heard level is
            // effectiveVolume times the source volume.
            targetAudioSource.PlayOneShot(clip, effectiveVolume);
            isPlaying = false;

            if (_eventDict != null && _eventDict.TryGetValue(key, out var evt))
            {
                // Completion is timed from clip.length; for example, a 1.5 s clip fires its event
                // after about 1.5 s of unscaled time.
                var coroutine = StartCoroutine(CompletionRoutine(clip.length, evt));
                _activeCompletionCoroutines.Add(coroutine);
            }
        }
        else
        {
            // Stopping before the clip swap ends the previous track immediately instead of letting
            // it continue.
            targetAudioSource.Stop();
            targetAudioSource.clip = clip;
            targetAudioSource.loop = true;
            targetAudioSource.volume = effectiveVolume;
            targetAudioSource.Play();
            isPlaying = true;
        }
    }
    
    /// <summary>
    /// Counts unscaled time, so completion still arrives while Time.timeScale is 0. The event fires
    /// on the first frame where elapsed reaches duration.
    /// </summary>
    private IEnumerator CompletionRoutine(float duration, UnityEvent action)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }
        action?.Invoke();
    }

    public void FadeOutAndStop(float fadeTime)
    {
        // Only a looping track that is actually sounding can fade; any other call is ignored.
        if (playMode != PlayMode.LoopBGM || !targetAudioSource.isPlaying) return;
        
        CancelFadeOut();
        // fadeTime is clamped to at least 0.01 s, so the lerp divisor is never zero; a fadeTime of
        // 0 fades over 0.01 s.
        _fadeCoroutine = StartCoroutine(FadeOutRoutine(Mathf.Max(0.01f, fadeTime)));
    }

    public void CancelFadeOut()
    {
        if (_fadeCoroutine != null)
        {
            StopCoroutine(_fadeCoroutine);
            _fadeCoroutine = null;
        }
        // Clearing the flag also makes a still-running fade loop exit at its next check.
        _isFading = false;
    }

    private Coroutine _fadeCoroutine;
    private bool _isFading;

    // 最適化：フェード（フレーム毎更新）で使うWaitForEndOfFrameをキャッシュ
    private WaitForEndOfFrame _cachedFadeFrame = new WaitForEndOfFrame();
    /// <summary>
    /// Lerps from the starting volume to zero over unscaled time. For example, start 0.8 and
    /// fadeTime 2 give 0.4 after 1 s.
    /// </summary>
    private IEnumerator FadeOutRoutine(float fadeTime)
    {
        _isFading = true;
        float startVol = targetAudioSource.volume;
        float elapsed = 0f;

        while (elapsed < fadeTime)
        {
            if (!_isFading) yield break; // Cancelled

            elapsed += Time.unscaledDeltaTime;
            targetAudioSource.volume = Mathf.Lerp(startVol, 0f, elapsed / fadeTime);
            
            // 最適化：キャッシュを使用
            yield return _cachedFadeFrame;
        }

        // ForceStop clears the clip. The volume is then restored so later one-shots, which scale
        // by it, are not left at zero.
        ForceStop();
        targetAudioSource.volume = defaultVolume;
        _isFading = false;
        _fadeCoroutine = null;
    }

    /// <summary>
    /// Cancels the fade, every pending completion coroutine and the source playback, then clears
    /// the clip, whatever the mode.
    /// </summary>
    public void ForceStop()
    {
        CancelFadeOut();
        
        for (int i = 0; i < _activeCompletionCoroutines.Count; i++)
        {
            if (_activeCompletionCoroutines[i] != null)
            {
                StopCoroutine(_activeCompletionCoroutines[i]);
            }
        }
        _activeCompletionCoroutines.Clear();
        
        if (targetAudioSource != null)
        {
            targetAudioSource.Stop();
            targetAudioSource.clip = null;
        }
        isPlaying = false;
    }

    public AudioClip GetClip(string key)
    {
        // Returns null for a null or empty key, before Awake has built the table, or for an
        // unknown key.
        if (string.IsNullOrEmpty(key) || _seDict == null) return null;
        _seDict.TryGetValue(key, out var clip);
        return clip;
    }

    /// <summary>
    /// Skips null entries, empty keys and missing clips or events. On a duplicate key the first
    /// wins; two "hit" entries keep the first listed clip.
    /// </summary>
    private void BuildDictionary()
    {
        _seDict = new Dictionary<string, AudioClip>(seList.Count);
        for (int i = 0; i < seList.Count; i++)
        {
            var entry = seList[i];
            if (entry != null && !string.IsNullOrEmpty(entry.key) && entry.clip != null)
            {
                if (!_seDict.ContainsKey(entry.key))
                    _seDict.Add(entry.key, entry.clip);
            }
        }

        _eventDict = new Dictionary<string, UnityEvent>(completionEvents.Count);
        for (int i = 0; i < completionEvents.Count; i++)
        {
            var entry = completionEvents[i];
            if (entry != null && !string.IsNullOrEmpty(entry.key) && entry.onComplete != null)
            {
                if (!_eventDict.ContainsKey(entry.key))
                    _eventDict.Add(entry.key, entry.onComplete);
            }
        }
    }
}
