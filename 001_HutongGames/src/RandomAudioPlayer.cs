/*
 * Plays clips from a weighted list through the attached AudioSource at random intervals, avoiding
 * clips picked in the last few plays. Awake configures the source and precomputes the total weight
 * and a history buffer. StartRandomPlay runs a coroutine that waits a random delay, picks a clip
 * and plays it, repeating until StopRandomPlay or OnDisable ends it. Each played index is pushed
 * to the front of the history, and later draws are rejected while they match its first entries.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class RandomAudioPlayer : MonoBehaviour
{
    [System.Serializable]
    public class AudioWeightData
    {
        public AudioClip Clip;
        [Range(1, 100)] public int Weight = 10;
    }

    [Header("Audio Settings")]
    [SerializeField] private AudioWeightData[] _audioDataList;

    [Header("Delay Settings")]
    [SerializeField, Range(0f, 10f), Tooltip("次回の再生までの最小待機時間（秒）")]
    private float _minDelay = 2.5f;

    [SerializeField, Range(0f, 10f), Tooltip("次回の再生までの最大待機時間（秒）")]
    private float _maxDelay = 10f;

    [SerializeField, Range(0, 10), Tooltip("直近何回再生したクリップを重複禁止にするか")]
    private int _preventRepeatCount = 2;

    private AudioSource _audioSource;
    private Coroutine _playRoutine;
    private int[] _historyIndices;
    private int _totalWeight;
    
    /// <summary>
    /// This caps the re-draws per pick; after this many duplicates the last draw is played anyway.
    /// </summary>
    private const int MaxAttempts = 15;

    private void Awake()
    {
        if (!TryGetComponent(out _audioSource))
        {
            Debug.LogError($"[{name}] AudioSource missing.");
            enabled = false;
            return;
        }

        // Playback is fully 3D and nothing plays on its own, so sound only comes from the routine.
        _audioSource.spatialBlend = 1.0f;
        _audioSource.playOnAwake = false;

        InitializeWeights();
        InitializeHistory();
    }

    private void InitializeWeights()
    {
        if (_audioDataList == null || _audioDataList.Length == 0)
        {
            Debug.LogError($"[{name}] AudioDataList is empty.");
            enabled = false;
            return;
        }

        _totalWeight = 0;
        for (int i = 0; i < _audioDataList.Length; i++)
        {
            _totalWeight += _audioDataList[i].Weight;
        }
    }

    private void InitializeHistory()
    {
        // The buffer is sized before the clamp below, so it can be longer than the clamped count,
        // and only its first _preventRepeatCount slots are checked. Max(1, …) keeps slot 0 for
        // UpdateHistory even at a count of 0.
        int historySize = Mathf.Max(1, _preventRepeatCount);
        _historyIndices = new int[historySize];
        
        for (int i = 0; i < _historyIndices.Length; i++)
        {
            _historyIndices[i] = -1;
        }

        // With N clips, forbidding N or more recent picks would reject every draw, so the count is
        // cut to N − 1; for example, 3 clips and a count of 5 becomes 2.
        if (_preventRepeatCount >= _audioDataList.Length && _audioDataList.Length > 0)
        {
            Debug.LogWarning($"[{name}] PreventRepeatCount is too high. Adjusted to {_audioDataList.Length - 1}.");
            _preventRepeatCount = _audioDataList.Length - 1;
        }
    }

    private void OnDisable()
    {
        StopRandomPlay();
    }

    public void StartRandomPlay()
    {
        if (_playRoutine != null)
        {
            // A running routine is kept, so repeated calls don't stack loops.
            return;
        }

        _playRoutine = StartCoroutine(RandomPlayRoutine());
    }

    public void StopRandomPlay()
    {
        if (_playRoutine != null)
        {
            StopCoroutine(_playRoutine);
            // Clearing the handle lets StartRandomPlay start the routine again later.
            _playRoutine = null;
        }

        if (_audioSource != null && _audioSource.isPlaying)
        {
            _audioSource.Stop();
        }
    }

    private IEnumerator RandomPlayRoutine()
    {
        while (true)
        {
            float waitTime = Random.Range(_minDelay, _maxDelay);
            yield return new WaitForSeconds(waitTime);
            PlayWeightedRandomClip();
        }
    }

    private void PlayWeightedRandomClip()
    {
        int selectedIndex = -1;
        
        // 指定回数だけRetry（再選択）を許可するループ
        for (int attempt = 0; attempt < MaxAttempts; attempt++)
        {
            // Integer Random.Range excludes its upper bound, so the roll is 0 to total − 1.
            // Example: with weights 10 and 30 the total is 40, rolls 0–9 pick index 0 and rolls
            // 10–39 pick index 1, a 25% / 75% split.
            int randomNumber = Random.Range(0, _totalWeight);
            int cumulativeWeight = 0;
            
            for (int i = 0; i < _audioDataList.Length; i++)
            {
                cumulativeWeight += _audioDataList[i].Weight;
                if (randomNumber < cumulativeWeight)
                {
                    selectedIndex = i;
                    break;
                }
            }

            // 重複防止チェック
            bool isDuplicate = false;
            if (_preventRepeatCount > 0)
            {
                for (int i = 0; i < _preventRepeatCount; i++)
                {
                    // 履歴には初期値 -1 が入っているため、無効な場合はチェックに引っかからない
                    if (selectedIndex == _historyIndices[i])
                    {
                        isDuplicate = true;
                        break;
                    }
                }
            }

            // 重複しない、もしくは候補が1つ以下なら確定してループを抜ける
            if (!isDuplicate || _audioDataList.Length <= 1)
            {
                // A single clip can never avoid itself, so it is accepted at once.
                break;
            }
        }

        if (selectedIndex != -1)
        {
            UpdateHistory(selectedIndex);

            _audioSource.clip = _audioDataList[selectedIndex].Clip;
            _audioSource.Play();
        }
    }

    private void UpdateHistory(int newIndex)
    {
        // Shifts every entry one slot back, dropping the oldest, then stores the newest at slot 0;
        // for example, [2, 0] after playing clip 1 becomes [1, 2].
        for (int i = _historyIndices.Length - 1; i > 0; i--)
        {
            _historyIndices[i] = _historyIndices[i - 1];
        }
        _historyIndices[0] = newIndex;
    }
}
