/*
 * Plays the clip already set on a scene AudioSource, starting it from the beginning; it can be
 * called from code or from the inspector context menu, and it logs optionally.
 */
using UnityEngine;

public class SceneAudioSourceSEPlayer : MonoBehaviour
{
    [Header("再生したいAudioSource（Scene上のAudioSourceを指定）")]
    public AudioSource targetSource;

    [Header("デバッグログ有効")]
    public bool enableDebugLog = false;

    [ContextMenu("SE再生テスト")]
    public void PlaySE()
    {
        // A missing source or clip ends the call silently unless debug logging is on.
        if (targetSource == null)
        {
            if (enableDebugLog)
                Debug.LogWarning("[SceneAudioSourceSEPlayer] targetSourceが指定されていません。", this);
            return;
        }

        if (targetSource.clip == null)
        {
            if (enableDebugLog)
                Debug.LogWarning("[SceneAudioSourceSEPlayer] targetSourceにAudioClipがアタッチされていません。", this);
            return;
        }

        // Stop then Play starts the clip over even if an earlier call is still sounding.
        targetSource.Stop();
        targetSource.Play();

        if (enableDebugLog)
            Debug.Log($"[SceneAudioSourceSEPlayer] {targetSource.clip.name} を再生しました。", this);
    }
}
