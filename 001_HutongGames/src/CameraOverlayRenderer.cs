/*
 * Shows a camera's view on a UI RawImage. Awake creates a RenderTexture of the configured size and
 * makes it both the camera's render target and the image's texture. OnDestroy detaches and frees
 * that texture. If either reference is missing, the component disables itself and creates nothing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// カメラ映像をRawImageに表示するシンプルな構成。
/// 既存Canvas上に配置したRawImageを利用する。
/// </summary>
public class CameraOverlayRenderer : MonoBehaviour
{
    [Header("オーバーレイに使うカメラ（表示したいカメラ）")]
    public Camera overlayCamera; // ヘッドカメラなどを割り当て
    private RenderTexture renderTexture;

    [Header("RawImage (既存Canvas上に配置したものを指定)")]
    public RawImage overlayImage;

    [Header("オーバーレイの解像度")]
    public Vector2Int overlayResolution = new Vector2Int(256, 256);

    [Header("デバッグログ出力ON/OFF")]
    public bool enableDebugLog = false;

    void Awake()
    {
        if (overlayCamera == null || overlayImage == null)
        {
            if (enableDebugLog)
                Debug.LogError("CameraOverlayRenderer: 必須項目が未設定です。");
            enabled = false;
            return;
        }

        // 専用RenderTextureを生成
        renderTexture = new RenderTexture(overlayResolution.x, overlayResolution.y, 16, RenderTextureFormat.ARGB32);
        renderTexture.Create();

        // カメラに適用＆RawImageに割り当て
        overlayCamera.targetTexture = renderTexture;
        overlayImage.texture = renderTexture;
    }

    void OnDestroy()
    {
        // The camera's target is cleared before the texture is released, so the camera no longer
        // points at it.
        if (overlayCamera != null)
            overlayCamera.targetTexture = null;

        if (renderTexture != null)
        {
            renderTexture.Release();
            // Release frees the texture's GPU memory and Destroy removes the texture object
            // itself. A texture created with new gets neither step automatically.
            Destroy(renderTexture);
            renderTexture = null;
        }
    }
}
