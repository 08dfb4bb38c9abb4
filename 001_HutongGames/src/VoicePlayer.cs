/*
 * Plays one clip from a fixed list by index on the assigned AudioSource. An index outside the
 * array logs a warning and plays nothing.
 */
using UnityEngine;

public class VoicePlayer : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip[] voiceClips;

    public void Play(int index)
    {
        if (voiceClips == null || index < 0 || index >= voiceClips.Length)
        {
            Debug.LogWarning($"VoicePlayer: index {index} は無効です");
            return;
        }

        AudioClip clip = voiceClips[index];

        // Assigning the clip and calling Play restarts playback, which cuts off whatever the
        // source was already playing.
        audioSource.clip = clip;
        audioSource.Play();
    }

    public bool IsPlaying => audioSource.isPlaying;

    public void Stop()
    {
        audioSource.Stop();
    }
}
