/*
 * Links the Canvas on this GameObject to a scene camera once, in Start, by assigning it as the
 * canvas's worldCamera. FindCamera picks the camera, and Start either assigns it or logs a warning
 * when none is found; an optional log reports the chosen camera's name.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
[AddComponentMenu("VR Helpers/Auto Link Canvas Camera")]
public class AutoLinkCanvasCamera : UnityEngine.MonoBehaviour
{
    [Tooltip("カメラの検索に使うタグ。空欄の場合は Camera.main（MainCamera タグ）を使用。")]
    [SerializeField] private string cameraTag = "";

    [SerializeField] private bool enableDebugLog = false;

    private void Start()
    {
        var canvas = GetComponent<Canvas>();
        if (canvas == null)
        {
            return;
        }

        Camera targetCam = FindCamera();
        if (targetCam == null)
        {
            Debug.LogWarning("[AutoLinkCanvasCamera] EventCamera に設定するカメラが見つかりませんでした。", this);
            return;
        }

        canvas.worldCamera = targetCam;

        if (enableDebugLog)
        {
            Debug.Log($"[AutoLinkCanvasCamera] EventCamera → {targetCam.gameObject.name}", this);
        }
    }

    /// <summary>
    /// シーン内からカメラを検索して返す。
    /// 優先度：タグ指定 → Camera.main → シーン内の最初の Camera
    /// </summary>
    private Camera FindCamera()
    {
        // カスタムタグで検索
        if (!string.IsNullOrEmpty(cameraTag))
        {
            // When an object carries the tag, its Camera component is returned as is, so a tagged
            // object without a Camera yields null and the later fallbacks are not tried.
            GameObject go = GameObject.FindGameObjectWithTag(cameraTag);
            if (go != null)
            {
                return go.GetComponent<Camera>();
            }
        }

        // Camera.main（MainCamera タグ付きのカメラ）
        if (Camera.main != null)
        {
            return Camera.main;
        }

        // シーン内の最初のカメラ（最終手段）
        Camera[] cameras = FindObjectsByType<Camera>(FindObjectsSortMode.None);
        return cameras.Length > 0 ? cameras[0] : null;
    }
}
