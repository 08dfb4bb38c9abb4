/*
 * Plays a randomly chosen clip from a weighted list through a fully 3D AudioSource, avoiding the
 * clips played most recently. Awake forces the source settings, sums the weights and sizes the
 * history buffer. TriggerPlay draws by cumulative weight and redraws up to MaxAttempts times while
 * the pick is in the history, then records and plays it. If every attempt hits the history, the
 * last draw plays anyway.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class WeightedAudioTrigger : MonoBehaviour
{
    [System.Serializable]
    public class AudioWeightData
    {
        public AudioClip Clip;
        [Range(1, 100)]
        public int Weight = 10;
    }

    [Header("Audio Settings")]
    [SerializeField] private AudioWeightData[] _audioDataList;
    [SerializeField, Tooltip("直近何回再生したクリップを重複禁止にするか（要素数-1が上限）"), Range(0, 10)]
    private int _preventRepeatCount = 2;

    private AudioSource _audioSource;
    /// <summary>
    /// Most recent index first; -1 marks an empty slot.
    /// </summary>
    private int[] _historyIndices;
    private int _totalWeight;
    private const int MaxAttempts = 15;

    private void Awake()
    {
        if (!TryGetComponent(out _audioSource))
        {
            Debug.LogError($"[{name}] AudioSource missing.");
            enabled = false;
            return;
        }

        // 音声の強制設定
        _audioSource.spatialBlend = 1.0f; // 完全3D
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
        // 指定された値が要素数以上ならば、1つ空けて選ばれないようにするためのクランプ
        if (_preventRepeatCount >= _audioDataList.Length && _audioDataList.Length > 0)
        {
            _preventRepeatCount = _audioDataList.Length - 1;
        }

        // The buffer has at least one slot even when the setting is 0; in that case it is still
        // written but never checked.
        int bufferLength = Mathf.Max(1, _preventRepeatCount);
        _historyIndices = new int[bufferLength];
        
        for (int i = 0; i < _historyIndices.Length; i++)
        {
            _historyIndices[i] = -1;
        }
    }

    public void TriggerPlay()
    {
        if (!enabled || _audioDataList == null || _audioDataList.Length == 0) return;

        int selectedIndex = -1;

        for (int attempt = 0; attempt < MaxAttempts; attempt++)
        {
            // Example with weights 10 and 30: draws 0 to 9 pick index 0 and draws 10 to 39 pick
            // index 1, a 25% and 75% split.
            int randomValue = UnityEngine.Random.Range(0, _totalWeight);
            int currentWeightSum = 0;

            for (int i = 0; i < _audioDataList.Length; i++)
            {
                currentWeightSum += _audioDataList[i].Weight;
                if (randomValue < currentWeightSum)
                {
                    selectedIndex = i;
                    break;
                }
            }

            bool isRecentlyPlayed = false;
            if (_preventRepeatCount > 0)
            {
                for (int i = 0; i < _preventRepeatCount; i++)
                {
                    if (selectedIndex == _historyIndices[i])
                    {
                        isRecentlyPlayed = true;
                        break;
                    }
                }
            }

            // Stops at the first draw outside the history; a list of one clip stops at once.
            if (!isRecentlyPlayed || _audioDataList.Length <= 1) break;
        }

        if (selectedIndex != -1)
        {
            UpdateHistory(selectedIndex);
            _audioSource.clip = _audioDataList[selectedIndex].Clip;
            _audioSource.Play();
        }
    }

    public void StopAudio()
    {
        if (_audioSource != null && _audioSource.isPlaying)
        {
            _audioSource.Stop();
        }
    }

    private void UpdateHistory(int newIndex)
    {
        // Shifts right and drops the oldest: history [2, 0] with new index 1 becomes [1, 2].
        for (int i = _historyIndices.Length - 1; i > 0; i--)
        {
            _historyIndices[i] = _historyIndices[i - 1];
        }
        _historyIndices[0] = newIndex;
    }
}
