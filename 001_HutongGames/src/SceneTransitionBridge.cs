using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The black-out bridge that SceneTransitionFade creates for a scene change.
/// Covers the screen in black on top of every canvas, outlives the scene swap, and removes
/// itself the given number of frames after the next scene has loaded, once that scene's
/// Awake/Start have run and its own CameraFadeInOut holds the screen.
/// </summary>
public class SceneTransitionBridge : MonoBehaviour
{
    private int _waitFramesAfterLoad = 2;
    private bool _enableDebugLog;

    public void Initialize(CameraFadeInOut source, int waitFramesAfterLoad, bool enableDebugLog)
    {
        _waitFramesAfterLoad = Mathf.Max(1, waitFramesAfterLoad);
        _enableDebugLog = enableDebugLog;

        var canvas = gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 32767;
        var group = gameObject.AddComponent<CanvasGroup>();
        group.alpha = 1f;
        group.blocksRaycasts = true;
        var cover = new GameObject("Cover");
        cover.transform.SetParent(transform, false);
        cover.AddComponent<Image>().color = Color.black;

        SceneManager.sceneLoaded += OnSceneLoaded;
        if (_enableDebugLog) Debug.Log($"[SceneTransitionBridge] {source.name} から暗闇ブリッジを開始しました。");
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        StartCoroutine(ReleaseAfterFrames());
    }

    private IEnumerator ReleaseAfterFrames()
    {
        for (int i = 0; i < _waitFramesAfterLoad; i++) yield return null;
        if (_enableDebugLog) Debug.Log("[SceneTransitionBridge] 暗闇ブリッジを解除します。");
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
