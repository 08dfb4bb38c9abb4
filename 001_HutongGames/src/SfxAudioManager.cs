/*
 * Plays sound effects from a library, either by index or by a weighted random pick. Both paths
 * share a global cooldown and a cap on how often one entry may repeat in a row. Both request
 * methods drop calls made inside the cooldown and funnel into ProcessAndPlay. ProcessAndPlay
 * updates the repeat streak and starts the cooldown only when a clip actually plays. The random
 * picker leaves out the last entry once its streak reaches maxConsecutivePlays.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SfxAudioManager : MonoBehaviour
{
    [System.Serializable]
    public struct SfxData
    {
        public string label;
        public AudioClip clip;
        [Range(0f, 1f)] public float volume;
        [Range(0f, 1f)] 
        public float weight;
    }

    [Header("Audio Library")]
    [SerializeField, Tooltip("再生可能なSFXのリスト")] 
    private SfxData[] sfxLibrary;
    
    [Header("Global Settings")]
    [SerializeField, Range(0f, 5f), Tooltip("SFX再生間のグローバルクールダウン（秒）")] 
    private float globalCooldown = 2.0f;
    [SerializeField, Range(1, 10), Tooltip("同じSFXが連続して再生される最大許容回数")] 
    private int maxConsecutivePlays = 2;

    private AudioSource audioSource;
    private float nextPlayTime;
    private int lastPlayedIndex = -1;
    /// <summary>
    /// The length of the current run of lastPlayedIndex. It is counted even when that entry has no
    /// clip.
    /// </summary>
    private int consecutivePlayCount;

    private void Awake()
    {
        if (!TryGetComponent(out audioSource))
        {
            Debug.LogError($"[{name}] AudioSource missing.");
            enabled = false;
            return;
        }

        if (sfxLibrary == null || sfxLibrary.Length == 0)
        {
            Debug.LogError($"[{name}] SfxLibrary is empty.");
            enabled = false;
            return;
        }

        audioSource.playOnAwake = false;
        nextPlayTime = 0f;
    }

    /// <summary>
    /// インデックス指定での再生
    /// </summary>
    public void RequestPlay(int sfxIndex)
    {
        // Public calls can still arrive while the component is disabled, so each request checks
        // enabled itself.
        if (!enabled) return;

        var currentTime = Time.time;
        // Calls made during the cooldown are dropped, not queued.
        if (currentTime < nextPlayTime) return;

        if (sfxIndex < 0 || sfxIndex >= sfxLibrary.Length)
        {
            Debug.LogError($"[{name}] Invalid SFX Index: {sfxIndex}");
            return;
        }

        // Index requests ignore the repeat cap, but they still extend the streak that the random
        // picker reads.
        ProcessAndPlay(sfxIndex, currentTime);
    }

    /// <summary>
    /// 連続再生制限とクールダウンを考慮したランダム再生
    /// </summary>
    public void RequestPlayRandom()
    {
        if (!enabled) return;

        var currentTime = Time.time;
        if (currentTime < nextPlayTime) return;

        // A single entry is played directly, bypassing both its weight and the repeat cap.
        if (sfxLibrary.Length == 1)
        {
            ProcessAndPlay(0, currentTime);
            return;
        }

        float totalWeight = 0f;
        for (int i = 0; i < sfxLibrary.Length; i++)
        {
            // For example, with maxConsecutivePlays 2 and entry 1 just played twice, entry 1's
            // weight is left out of the total.
            if (i == lastPlayedIndex && consecutivePlayCount >= maxConsecutivePlays)
                continue;
                
            totalWeight += sfxLibrary[i].weight;
        }

        // Returns without playing when every eligible weight is zero.
        if (totalWeight <= 0f) return;

        // Roulette pick: each eligible weight is subtracted from a roll in [0, total] until the
        // roll reaches zero. With weights 0.2, 0.5, 0.3 and a roll of 0.6, the roll is 0.4 after
        // entry 0 and -0.1 after entry 1, so entry 1 plays.
        float allowedIndexRandom = Random.Range(0f, totalWeight);
        int selectedIndex = -1;

        for (int i = 0; i < sfxLibrary.Length; i++)
        {
            if (i == lastPlayedIndex && consecutivePlayCount >= maxConsecutivePlays)
                continue;

            if (sfxLibrary[i].weight <= 0f)
                continue;

            // Holding the last eligible index means one is still chosen if float rounding leaves
            // the roll slightly above zero after the loop.
            selectedIndex = i;
            allowedIndexRandom -= sfxLibrary[i].weight;
            if (allowedIndexRandom <= 0f) break;
        }

        if (selectedIndex != -1)
        {
            ProcessAndPlay(selectedIndex, currentTime);
        }
    }

    private void ProcessAndPlay(int targetIndex, float currentTime)
    {
        // 連続再生回数のカウント
        if (targetIndex == lastPlayedIndex)
        {
            consecutivePlayCount++;
        }
        else
        {
            lastPlayedIndex = targetIndex;
            consecutivePlayCount = 1;
        }

        var selectedData = sfxLibrary[targetIndex];
        if (selectedData.clip != null)
        {
            audioSource.PlayOneShot(selectedData.clip, selectedData.volume);
            // The cooldown starts only when a clip plays; a null clip leaves nextPlayTime
            // unchanged.
            nextPlayTime = currentTime + globalCooldown;
        }
    }
}
