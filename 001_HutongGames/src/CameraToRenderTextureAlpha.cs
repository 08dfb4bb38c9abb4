/*
 * Points a camera's output at a chosen RenderTexture so the camera renders into it instead of the
 * screen. A warning is logged when the texture format's name suggests it has no alpha channel.
 * Setup runs in Awake and again from the inspector context menu, and it skips the work when the
 * camera already targets the same texture. onRenderTextureSet fires only after an assignment that
 * actually takes place.
 */
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class CameraToRenderTextureAlpha : MonoBehaviour
{
    [Header("撮影用カメラ（対象エリア専用のカメラを指定）")]
    public Camera targetCamera;

    [Header("出力先RenderTexture（α対応Formatを指定）")]
    public RenderTexture targetRenderTexture;

    [Header("デバッグログ出力（InspectorでON/OFF切替）")]
    public bool debugLog = false;

    [Header("セットアップ時イベント（RenderTexture更新時など）")]
    public UnityEvent onRenderTextureSet;

    /// <summary>
    /// Last texture this component assigned; used only to detect that setup has already been done.
    /// </summary>
    private RenderTexture currentRT;

    private void Awake()
    {
        SetupRenderTexture();
    }

    [ContextMenu("再セットアップ")]
    public void SetupRenderTexture()
    {
        if (targetCamera == null || targetRenderTexture == null)
        {
            if (debugLog)
                Debug.LogWarning("[CameraToRenderTextureAlpha] カメラまたはRenderTextureが未指定です");
            return;
        }

        // RenderTextureのαサポートチェック
        if (!targetRenderTexture.format.ToString().Contains("ARGB"))
        {
            if (!targetRenderTexture.format.ToString().Contains("DefaultHDR") && debugLog)
                Debug.LogWarning("[CameraToRenderTextureAlpha] RenderTextureのFormatがα未対応かもしれません（推奨: ARGB32, DefaultHDR 等）");
        }

        // セットアップ済み・同じRTなら何もしない
        if (currentRT == targetRenderTexture && targetCamera.targetTexture == targetRenderTexture)
            return;

        // すでに別のRTを出している場合は一度解除
        if (targetCamera.targetTexture != null && targetCamera.targetTexture != targetRenderTexture)
            targetCamera.targetTexture = null;

        // セット
        targetCamera.targetTexture = targetRenderTexture;
        currentRT = targetRenderTexture;

        if (debugLog)
            Debug.Log($"[CameraToRenderTextureAlpha] RenderTextureをセットしました: {targetRenderTexture.name}");

        onRenderTextureSet?.Invoke();
    }

    /// <summary>
    /// 外部から現在のRenderTextureを取得したいとき用（ImageのtextureやaspectRatio設定に使える）
    /// </summary>
    public RenderTexture GetRenderTexture()
    {
        // Returns the configured field, even when setup returned early and never assigned it to
        // the camera.
        return targetRenderTexture;
    }

    /// <summary>
    /// カメラやRenderTextureの現在値をログ出力（不具合診断用）
    /// </summary>
    public void LogCurrentSetup()
    {
        // Logs nothing unless debugLog is on; a missing camera or texture prints an empty name.
        if (debugLog)
        {
            Debug.Log($"[CameraToRenderTextureAlpha] 現在のカメラ: {targetCamera?.name}");
            Debug.Log($"[CameraToRenderTextureAlpha] 現在のRenderTexture: {targetRenderTexture?.name}（Format: {targetRenderTexture?.format}）");
        }
    }
}
