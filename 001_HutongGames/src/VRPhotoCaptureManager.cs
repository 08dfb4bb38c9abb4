/*
 * Takes photos by rendering a dedicated camera into an offscreen texture and copying its pixels
 * into a new Texture2D, up to photoLimit photos. Each photo is added to photoList and passed to
 * onPhotoTaken listeners, such as the selector UI. One RenderTexture, created on the first
 * capture, is reused for every shot. It is released in OnDestroy, and the photos are destroyed
 * there or in ClearAllPhotos.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class VRPhotoCaptureManager : MonoBehaviour
{
    [Header("撮影に使うカメラ (MainCameraとは分離必須)")]
    public Camera photoCamera;

    [Header("撮影解像度（縦長 9:16 推奨例 720x1280）")]
    public int photoWidth = 720;
    public int photoHeight = 1280;

    [Header("最大撮影枚数")]
    public int photoLimit = 5;

    [Header("写真保存リスト（実行中のみ）")]
    public List<Texture2D> photoList = new List<Texture2D>();

    [Header("撮影完了時イベント（Texture2Dを渡す）")]
    public UnityEvent<Texture2D> onPhotoTaken;

    [Header("デバッグログ")]
    public bool enableDebugLog = false;

    private RenderTexture tempRT;

    public bool CanTakePhoto()
    {
        return (photoList.Count < photoLimit);
    }

    public void TakePhoto()
    {
        if (photoCamera == null)
        {
            Log("photoCameraが未設定です", true);
            return;
        }
        if (!CanTakePhoto())
        {
            Log("撮影上限に達しています", true);
            return;
        }

        if (tempRT == null)
        {
            // Created on first use and reused afterwards. The 16 is the depth buffer size in bits.
            tempRT = new RenderTexture(photoWidth, photoHeight, 16, RenderTextureFormat.ARGB32);
        }

        // Saves the camera's own target so it can be restored after the capture.
        RenderTexture oldTarget = photoCamera.targetTexture;
        photoCamera.targetTexture = tempRT;

        // Render draws one frame into tempRT right away, outside the normal camera loop.
        photoCamera.Render();

        // ReadPixels copies from the active render target, so tempRT must be made active first.
        RenderTexture.active = tempRT;
        Texture2D newPhoto = new Texture2D(photoWidth, photoHeight, TextureFormat.RGB24, false);
        newPhoto.ReadPixels(new Rect(0, 0, photoWidth, photoHeight), 0, 0);
        // Apply uploads the read pixels so the texture can be displayed.
        newPhoto.Apply();

        photoCamera.targetTexture = oldTarget;
        RenderTexture.active = null;

        // The list owns these textures. ClearAllPhotos destroys them, which also affects
        // references handed out through onPhotoTaken or GetPhotoAt.
        photoList.Add(newPhoto);

        onPhotoTaken?.Invoke(newPhoto);

        Log($"写真撮影完了（{photoList.Count}/{photoLimit}）");
    }

    public Texture2D GetPhotoAt(int index)
    {
        // An index outside the list returns null rather than throwing.
        if (index >= 0 && index < photoList.Count)
        {
            return photoList[index];
        }
        return null;
    }

    public void ApplyPhotoToMaterial(int index, Material targetMat)
    {
        Texture2D tex = GetPhotoAt(index);
        if (tex != null && targetMat != null)
        {
            targetMat.mainTexture = tex;
        }
    }

    public void ClearAllPhotos()
    {
        foreach (var photo in photoList)
        {
            Destroy(photo);
        }
        photoList.Clear();
        Log("写真リストを全消去しました");
    }

    private void OnDestroy()
    {
        if (tempRT != null)
        {
            tempRT.Release();
            Destroy(tempRT);
            tempRT = null;
        }
        ClearAllPhotos();
    }

    private void Log(string msg, bool isError = false)
    {
        if (!enableDebugLog) return;
        if (isError)
        {
            Debug.LogError("[VRPhotoCaptureManager] " + msg);
        }
        else
        {
            Debug.Log("[VRPhotoCaptureManager] " + msg);
        }
    }
}
