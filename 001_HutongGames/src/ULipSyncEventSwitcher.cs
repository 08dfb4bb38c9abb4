/*
 * Switches a uLipSync setup on and off from UI or event calls by setting the enabled flags of a
 * logic component and an optional output component. The public Enable, Disable and Toggle methods
 * all go through SetActiveInternal, which ignores a request for the current state, stores the new
 * one in _isActive and passes it to ApplyLipSyncState. Awake checks that the logic component is
 * assigned, disabling this script if not, and then applies the active state. Switching off resets
 * the mouth first, then disables the output, then the logic.
 */
using UnityEngine;

/// <summary>
/// uLipSyncの動作をイベント等から切り替えるための制御スクリプト。
/// 対象コンポーネントの enabled とリセット処理を切り替えます。
/// </summary>
public class ULipSyncEventSwitcher : MonoBehaviour {
    [Header("■ Target Settings")]
    [Tooltip("制御対象の uLipSync コンポーネント")]
    [SerializeField] private MonoBehaviour uLipSyncComponent;
    [Tooltip("口の状態をリセットするために使用（uLipSyncBlendShape 等）")]
    [SerializeField] private MonoBehaviour uLipSyncOutput;
    
    [Header("■ Debug")]
    [SerializeField] private bool debugLog = false;

    /// <summary>
    /// Starts true to match the state Awake applies, so an enable request before any disable does
    /// nothing.
    /// </summary>
    private bool _isActive = true;
    private const string LipSyncTypeName = "uLipSync.uLipSync";

    private void Awake() {
        // Awake calls ApplyLipSyncState directly because _isActive is already true, and
        // SetActiveInternal would return early.
        if (ValidateSetup()) {
            // 開始時の状態を反映
            ApplyLipSyncState(true); 
        }
    }

    private bool ValidateSetup() {
        if (uLipSyncComponent == null) {
            Debug.LogError("[ULipSyncEventSwitcher] uLipSyncComponent が未設定です。", this);
            // Disabling this behaviour does not block its public methods, so ApplyLipSyncState
            // repeats the null check.
            enabled = false;
            return false;
        }
        return true;
    }

    /// <summary>
    /// リップシンク処理を有効にする（UI等で使用）
    /// </summary>
    public void EnableLipSync() => SetActiveInternal(true);

    /// <summary>
    /// リップシンク処理を無効にする（UI等で使用）
    /// </summary>
    public void DisableLipSync() => SetActiveInternal(false);
    
    /// <summary>
    /// リップシンク処理のON/OFFを切り替える（UI等で使用）
    /// </summary>
    public void ToggleLipSync() => SetActiveInternal(!_isActive);

    private void SetActiveInternal(bool active) {
        // A repeated request returns before any component is touched or anything is logged.
        if (_isActive == active) return;
        
        _isActive = active;
        ApplyLipSyncState(active);

        if (debugLog) {
            Debug.Log($"[{nameof(ULipSyncEventSwitcher)}] LipSync State: {active}", this);
        }
    }

    private void ApplyLipSyncState(bool active) {
        if (uLipSyncComponent == null) return;

        if (active) {
            // 1. ロジックの有効化
            uLipSyncComponent.enabled = true;

            // 2. 出力の有効化
            if (uLipSyncOutput != null) {
                uLipSyncOutput.enabled = true;
            }
        }
        else {
            // 1. 口の形状を元に戻す (先にリセットしないと、Update停止後に値が固定されるため)
            ResetLipShape();

            // 2. 出力の無効化 (プロパティの更新を止める)
            if (uLipSyncOutput != null) {
                uLipSyncOutput.enabled = false;
            }

            // 3. ロジックの無効化 (コンポーネントの enabled を直接操作)
            uLipSyncComponent.enabled = false;
        }
    }

    private void ResetLipShape() {
        if (uLipSyncOutput == null) return;

        // 「uLipSyncの口形状を元に戻す」には、OnDisable() を呼び出してもらうのが最もUnityらしく完全なクリーンアップである。
        uLipSyncComponent.SendMessage("OnDisable", SendMessageOptions.DontRequireReceiver);
    }
}
