/*
 * Keeps one persistent manager that owns a list of cameras and leaves at most one of their
 * GameObjects active. The first instance stores itself in Instance and survives scene loads. Any
 * later instance destroys itself before initializing. At startup, null entries are dropped, every
 * camera is deactivated, and then the clamped initial index is switched on.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    [Header("カメラリスト（任意の数）")]
    [SerializeField] private List<Camera> cameras = new List<Camera>();

    [Header("最初に表示するカメラインデックス")]
    [SerializeField] private int initialCameraIndex = 0;

    [Header("デバッグログを有効にする")]
    public bool enableDebugLog = true;

    private Camera activeCamera;

    public static CameraManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A duplicate returns here so it never touches the cameras the surviving instance
            // manages.
            Destroy(gameObject);
            return;
        }

        InitializeCameras();
    }

    private void InitializeCameras()
    {
        // Iterates backwards so RemoveAt does not shift entries that have not been visited yet.
        for (int i = cameras.Count - 1; i >= 0; i--)
        {
            if (cameras[i] == null)
            {
                cameras.RemoveAt(i);
                continue;
            }
            cameras[i].gameObject.SetActive(false);
        }

        if (cameras.Count > 0)
        {
            // Out-of-range settings are clamped rather than rejected; with 3 cameras, 5 becomes 2
            // and -1 becomes 0.
            int idx = Mathf.Clamp(initialCameraIndex, 0, cameras.Count - 1);
            SwitchCamera(idx);
        }

        if (enableDebugLog)
            Debug.Log($"[CameraManager] カメラリストを初期化しました。カメラ数: {cameras.Count}");
    }

    public Camera GetCamera(int index)
    {
        if (index >= 0 && index < cameras.Count)
            return cameras[index];
        else
        {
            if (enableDebugLog)
                Debug.LogWarning($"[CameraManager] インデックス {index} のカメラが見つかりません。");
            return null;
        }
    }

    public void SwitchCamera(int index)
    {
        // An invalid index only logs, and only when logging is on, leaving the current camera
        // active.
        if (index >= 0 && index < cameras.Count)
        {
            // Null on the very first switch; re-selecting the active camera deactivates it and
            // then reactivates it.
            if (activeCamera != null)
                activeCamera.gameObject.SetActive(false);

            activeCamera = cameras[index];
            activeCamera.gameObject.SetActive(true);

            if (enableDebugLog)
                Debug.Log($"[CameraManager] カメラを切り替えました: {activeCamera.name}");
        }
        else
        {
            if (enableDebugLog)
                Debug.LogError($"[CameraManager] 無効なカメラインデックス: {index}");
        }
    }

    public int CameraCount => cameras.Count;
    public Camera ActiveCamera => activeCamera;
}
