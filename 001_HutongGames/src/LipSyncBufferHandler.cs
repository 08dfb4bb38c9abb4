/*
 * Receives audio buffers, such as those from LipSyncAudioSourceProxy's filter callback, copies
 * them into a reused array and passes that copy to uLipSync. Awake takes the uLipSync reference
 * from the Inspector or the same GameObject, and disables the component if neither provides one.
 */
using uLipSync;
using UnityEngine;

/// <summary>
/// uLipSync データ処理専用クラス。
/// 同一 GameObject 上に配置し、共通のバッファ処理メソッドを提供する。
/// </summary>
[RequireComponent(typeof(uLipSync.uLipSync))]
public class LipSyncBufferHandler : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField, Tooltip("uLipSync 本体への参照")]
    private uLipSync.uLipSync _uLipSync;

    private float[] _tempBuffer;

    private void Awake()
    {
        // Inspectorでの明示的なアサイン（優先）、なければ同一ゲームオブジェクトから取得する
        if (_uLipSync == null)
        {
            if (!TryGetComponent(out _uLipSync))
            {
                UnityEngine.Debug.LogError($"[{name}] uLipSync component is missing.");
                enabled = false;
                return;
            }
        }
    }

    /// <summary>
    /// 外部（AudioSourceProxyなど）からの音声データを受け取り、uLipSyncへ橋渡しする。
    /// </summary>
    public void OnDataReceivedSafe(float[] input, int channels)
    {
        if (input == null || input.Length == 0)
        {
            return;
        }

        // The array is reallocated only when the block size changes, so steady callbacks reuse it;
        // uLipSync receives the copy, not the caller's array.
        if (_tempBuffer == null || _tempBuffer.Length != input.Length)
        {
            _tempBuffer = new float[input.Length];
        }
        System.Array.Copy(input, _tempBuffer, input.Length);

        _uLipSync.OnDataReceived(_tempBuffer, channels);
    }
}
