/*
 * Carries a key and an optional volume for SEListPlayer.PlayWithRequest, which clamps the volume
 * and ignores it entirely when useDefaultVolume is true.
 */
using System;
using UnityEngine;

[Serializable]
public class SEPlayRequest
{
    [Tooltip("再生したいSEのキー名")]
    public string key;
    
    [Tooltip("チェックを入れると、SEListPlayerのデフォルト音量を使用します")]
    public bool useDefaultVolume = true;
    
    [Tooltip("個別で音量を設定したい場合に調整します")]
    [Range(0f, 1f)]
    public float volume = 1f;

    public SEPlayRequest(string key, float volume, bool useDefault = false)
    {
        this.key = key;
        this.volume = volume;
        this.useDefaultVolume = useDefault;
    }
}
