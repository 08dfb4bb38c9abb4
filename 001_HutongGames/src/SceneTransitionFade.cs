/*
 * Starts a black-screen bridge for a scene change. PrepareTransition finds a CameraFadeInOut in
 * the scene and creates a new GameObject that survives scene loads. It hands the fade component,
 * the frame count and the log flag to a SceneTransitionBridge added to that object.
 */
using UnityEngine;

/// <summary>
/// シーン遷移時にブラックアウトのブリッジを被せて挙動を安定させる。
/// sceneChangerのOnClickスロットにこのコンポーネントの
/// SceneTransitionFade.PrepareTransition()を追加して使う。
/// </summary>
public class SceneTransitionFade : MonoBehaviour
{
    [Header("設定")]
    [Tooltip("シーンロード後、新シーンの Awake/Start が完了するまで待つフレーム数（通常2で十分）")]
    [SerializeField, Range(1, 10)] private int _waitFramesAfterLoad = 2;

    [Tooltip("トラブル時にONにするとログが出ます")]
    [SerializeField] private bool _enableDebugLog = false;

    /// <summary>
    /// sceneChangerのButton OnClickに登録するメソッド。
    /// CameraFadeInOut.OnClick()の直後に呼ぶこと。
    /// </summary>
    public void PrepareTransition()
    {
        if (_enableDebugLog)
            Debug.Log("[SceneTransitionFade] 暗闇ブリッジを起動します。");

        // CameraFadeInOut を起点にブリッジを生成
        CameraFadeInOut fadeComp = FindObjectOfType<CameraFadeInOut>();
        // Without a fade component, no bridge object is created.
        if (fadeComp == null)
        {
            Debug.LogWarning("[SceneTransitionFade] CameraFadeInOut が見つかりません。ブリッジを起動できません。");
            return;
        }

        // Each call creates a separate bridge object, and DontDestroyOnLoad keeps it alive through
        // the next scene load.
        GameObject bridgeObj = new GameObject("[SceneTransitionBridge]");
        DontDestroyOnLoad(bridgeObj);

        var bridge = bridgeObj.AddComponent<SceneTransitionBridge>();
        bridge.Initialize(fadeComp, _waitFramesAfterLoad, _enableDebugLog);
    }
}
