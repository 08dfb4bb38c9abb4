/*
 * Turns the uLipSync component on the same object on and off by setting its enabled flag, for
 * calls from UnityEvents or other scripts. Awake fills a missing reference from the same
 * GameObject and disables this controller if none is found.
 */
using UnityEngine;
using uLipSync; // uLipSyncをメモリ（参照）から呼び出すための名前空間

/// <summary>
/// uLipSyncコンポーネントを制御するシンプルなコントローラー。
/// 別プロジェクトにインポートする際は、次の名前空間が存在することを確認してください：
/// - uLipSync
/// </summary>
[RequireComponent(typeof(uLipSync.uLipSync))]
public class ULipSyncController : MonoBehaviour
{
    [Header("Dependencies")]
    [Tooltip("uLipSync本体への参照。未設定時はAwakeで自動取得を試みます。")]
    [SerializeField] private uLipSync.uLipSync _uLipSync;

    private void Awake()
    {
        // プロパティが未登録の場合はAwakeで自動取得を試みる
        if (_uLipSync == null)
        {
            TryGetComponent(out _uLipSync);
        }

        // 取得できなかった場合はエラーを吐いて漏れを防ぐ
        if (_uLipSync == null)
        {
            Debug.LogError($"[{name}] uLipSync component is missing! Disabling controller.");
            this.enabled = false;
        }
    }

    /// <summary>
    /// uLipSyncを有効化します。UnityEventやFungusから呼び出し可能です。
    /// </summary>
    public void EnableLipSync()
    {
        // Disabling the controller does not block public calls. Only this null check does, so each
        // method quietly does nothing without a reference.
        if (_uLipSync != null)
        {
            _uLipSync.enabled = true;
        }
    }

    /// <summary>
    /// uLipSyncを無効化します。単体スクリプトからも呼び出し可能です。
    /// </summary>
    public void DisableLipSync()
    {
        if (_uLipSync != null)
        {
            _uLipSync.enabled = false;
        }
    }

    /// <summary>
    /// オンオフを切り替えます。
    /// UnityEventへの登録・Fungusのパラメータ指定・単体スクリプト呼び出し等いずれの方法でも利用可能です。
    /// </summary>
    /// <param name="isOn">trueで有効化、falseで無効化</param>
    public void ToggleLipSync(bool isOn)
    {
        if (_uLipSync != null)
        {
            // Sets the flag directly, so repeated calls with the same value change nothing.
            _uLipSync.enabled = isOn;
        }
    }
}
