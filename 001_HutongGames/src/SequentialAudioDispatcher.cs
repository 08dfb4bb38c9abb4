/*
 * Plays a fixed first clip on the first PlayNext call, then cycles through _loopClips in order.
 * Each later play is gated either by a call count or by a time cooldown. PlayNext counts calls and
 * dispatches to the interval or cooldown handler, and both end in PlayLoopAudio, which advances a
 * wrapping index. ExecutePlay records the play time that the cooldown mode reads.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))] 
public class SequentialAudioDispatcher : MonoBehaviour
{
    public enum TriggerMode 
    { 
        IntervalCount, 
        
        CooldownTime 
    }
    
    [System.Serializable] 
    public struct AudioSetting
    {
        [Tooltip("再生するオーディオクリップ")]
        public AudioClip Clip;

        [Range(0f, 1f)] 
        public float Volume;
    }

    [Tooltip("IntervalCountモード: 何回の発火ごとに再生するか")]
    [SerializeField, Range(0, 10)] private int _triggerInterval = 1;
    
    [Tooltip("CooldownTimeモード: 次の再生までの中断時間（秒）")]
    [SerializeField, Range(0f, 5f)] private float _cooldownSeconds = 0.5f;
    
    [Header("Mode Settings")]
    [SerializeField] private TriggerMode _mode;

    [Header("Audio Resources")]
    [SerializeField] private AudioSetting _firstClip;
    [SerializeField] private AudioSetting[] _loopClips;

    private AudioSource _audioSource;
    private int _totalCallCount;
    private int _loopIndex;
    private int _intervalCounter;
    private float _lastPlayTime = -100f;

    private void Awake()
    {
        if (!TryGetComponent(out _audioSource))
        {
            Debug.LogError($"[{name}] AudioSource not found.");
            enabled = false;
            return;
        }

        // The first clip and at least one loop clip are required, because PlayLoopAudio indexes
        // _loopClips without further checks.
        if (_firstClip.Clip == null || _loopClips == null || _loopClips.Length == 0)
        {
            Debug.LogError($"[{name}] Audio Clips are not assigned.");
            enabled = false;
            return;
        }

        _audioSource.playOnAwake = false;
    }

    public void PlayNext()
    {
        _totalCallCount++;

        // The first call always plays _firstClip whatever the mode, and sets _lastPlayTime so the
        // cooldown counts from it.
        if (_totalCallCount == 1)
        {
            ExecutePlay(_firstClip);
            return;
        }

        if (_mode == TriggerMode.IntervalCount)
        {
            HandleIntervalTrigger();
        }
        else
        {
            HandleCooldownTrigger();
        }
    }

    private void HandleIntervalTrigger()
    {
        _intervalCounter++;
        if (_intervalCounter >= _triggerInterval)
        {
            _intervalCounter = 0;
            PlayLoopAudio();
        }
    }

    private void HandleCooldownTrigger()
    {
        // For example, a last play at 10.0 s with a 0.5 s cooldown drops every call before 10.5 s;
        // dropped calls are not queued.
        if (Time.time >= _lastPlayTime + _cooldownSeconds)
        {
            PlayLoopAudio();
        }
    }

    private void PlayLoopAudio()
    {
        ExecutePlay(_loopClips[_loopIndex]);
        // Wraps around; with 3 loop clips the order is 0, 1, 2, 0, 1 and so on.
        _loopIndex = (_loopIndex + 1) % _loopClips.Length;
    }

    private void ExecutePlay(AudioSetting setting)
    {
        // A null loop entry plays nothing and leaves _lastPlayTime unchanged, but PlayLoopAudio
        // still advances past it.
        if (setting.Clip == null) return;

        _lastPlayTime = Time.time;
        _audioSource.PlayOneShot(setting.Clip, setting.Volume);
    }
}
