/*
 * Plays a randomly chosen clip from a list through this object's AudioSource, forced to full 3D,
 * with a random pitch and a fixed volume. Each pick goes through GetRandomClipIndex, which can
 * limit repeats by tracking the last index and how many times in a row it has come up. That
 * tracking state persists between calls on the same component.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AudioSource))]
public class RandomAudioPlayer3D : MonoBehaviour
{
    [Header("🎵 再生するAudioClipリスト（Inspectorで設定）")]
    [Tooltip("再生候補のAudioClipを登録してください。")]
    public AudioClip[] audioClips;

    [Header("🔊 再生設定")]
    [Tooltip("音量 (0～1)")]
    [Range(0f, 1f)]
    public float volume = 1f;

    [Tooltip("ピッチのランダム幅（例：0.9～1.1）")]
    public Vector2 pitchRange = new Vector2(1f, 1f);

    [Tooltip("同じ音が3回以上連続しないように制御します。")]
    public bool preventTripleRepeat = true;

    [Header("🎮 外部イベント接続用")]
    [Tooltip("外部から呼び出せる再生イベント（UnityEventで接続可）")]
    public UnityEvent onPlayRequest;

    [Header("🐞 デバッグ設定")]
    [Tooltip("デバッグログを有効にするかどうか")]
    public bool enableDebugLog = false;

    private AudioSource audioSource;
    /// <summary>
    /// Holds -1 until the first pick, so the first pick can never count as a repeat.
    /// </summary>
    private int lastClipIndex = -1;
    private int repeatCount = 0;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.spatialBlend = 1f; // 3D
        audioSource.playOnAwake = false;

        if (onPlayRequest == null)
            onPlayRequest = new UnityEvent();
    }

    /// <summary>
    /// ランダムにAudioClipを再生する
    /// </summary>
    public void PlayRandomAudio()
    {
        if (audioClips == null || audioClips.Length == 0)
        {
            if (enableDebugLog)
                Debug.LogWarning($"[{name}] AudioClipが設定されていません。");
            return;
        }

        int index = GetRandomClipIndex();
        if (index < 0) return;

        AudioClip clip = audioClips[index];

        // ピッチのランダム適用
        audioSource.pitch = Random.Range(pitchRange.x, pitchRange.y);
        audioSource.volume = volume;
        audioSource.clip = clip;
        audioSource.Play();

        if (enableDebugLog)
            Debug.Log($"[{name}] ▶ 再生: {clip.name} (Index:{index}, Pitch:{audioSource.pitch:F2})");
    }

    /// <summary>
    /// ランダムなインデックスを取得（3連続防止付き）
    /// </summary>
    private int GetRandomClipIndex()
    {
        // A single clip always returns 0 without touching the repeat tracking, because no other
        // choice exists.
        if (audioClips.Length == 1)
            return 0;

        // The int overload of Random.Range excludes the upper bound, so the result is always a
        // valid index.
        int newIndex = Random.Range(0, audioClips.Length);

        if (preventTripleRepeat)
        {
            if (newIndex == lastClipIndex)
            {
                repeatCount++;
                // repeatCount counts repeats after the first play. For example, playing index 2
                // then 2 gives 1, and a third 2 gives 2, which triggers a new draw.
                if (repeatCount >= 2)
                {
                    // 3回同じになる場合は強制的に変更
                    int alt;
                    // Draws until the index differs from the last one. This always ends because at
                    // least two clips exist at this point.
                    do
                    {
                        alt = Random.Range(0, audioClips.Length);
                    } while (alt == lastClipIndex);
                    newIndex = alt;
                    repeatCount = 0;

                    if (enableDebugLog)
                        Debug.Log($"[{name}] ⚠️ 同一音3回連続防止のため変更: Index {newIndex}");
                }
            }
            else
            {
                repeatCount = 0;
            }
        }

        lastClipIndex = newIndex;
        return newIndex;
    }

    [ContextMenu("▶ ランダム再生テスト")]
    private void TestPlay()
    {
        PlayRandomAudio();
    }
}
