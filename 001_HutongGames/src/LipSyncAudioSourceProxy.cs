/*
 * Forwards audio samples from Unity's audio callback to a LipSyncBufferHandler. Update copies the
 * handler's enabled state into a volatile flag each frame. The filter callback runs off the main
 * thread and reads only that flag and a local copy of the reference.
 */
using UnityEngine;

/// <summary>
/// AudioSource 側に配置するプロキシクラス。
/// AudioSource コンポーネント（拡張コンポーネント）が自身の OnAudioFilterRead を呼び出した際、
/// その音声データを専用ハンドラーへ橋渡しする。
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class LipSyncAudioSourceProxy : MonoBehaviour
{
    [SerializeField, Tooltip("先に作成した LipSyncBufferHandler をセット")]
    private LipSyncBufferHandler _handler;

    // メインスレッドで更新するハンドラーの有効状態
    private volatile bool _handlerEnabled;

    private void Awake()
    {
        // ハンドラーの未設定チェック
        if (_handler == null)
        {
            Debug.LogError($"[{name}] LipSyncBufferHandler is not assigned.");
            enabled = false;
            return;
        }
    }

    private void Update()
    {
        _handlerEnabled = _handler != null && _handler.enabled;
    }

    /// <summary>
    /// UnityのAudioSourceから呼ばれるコールバック。
    /// ここに拡張コンポーネントから呼ばれることでデータ橋渡しが完了する。
    /// </summary>
    private void OnAudioFilterRead(float[] data, int channels)
    {
        var handler = _handler;
        // The object cast makes this a plain reference check instead of UnityEngine.Object's
        // overloaded == operator.
        if (_handlerEnabled && (object)handler != null)
        {
            handler.OnDataReceivedSafe(data, channels);
        }
    }
}
