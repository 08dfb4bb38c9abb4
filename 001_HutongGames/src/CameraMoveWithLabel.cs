/*
 * Moves one camera to a chosen target Transform's position and rotation, applies that target's
 * field of view, and shows the target's name in a TMP label. When fading is on and an image is
 * assigned, the move happens at the midpoint of a darken-then-brighten fade on that image, timed
 * with unscaled time. Otherwise the move is instant. Requests that arrive while a fade is running
 * are dropped, not queued.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[System.Serializable]
public class CameraMoveTarget
{
    [Header("移動先ポイント")]
    public Transform point;
    [Header("このターゲットで設定するカメラのFOV")]
    [Range(1f, 179f)]
    public float fieldOfView = 60f;
    /// <summary>
    /// The label is the target GameObject's name; a missing point yields "(null)".
    /// </summary>
    public string GetLabel() => point != null ? point.name : "(null)";
}

public class CameraMoveWithLabel : MonoBehaviour
{
    [Header("移動対象カメラ（移動・FOV反映）")]
    public Camera moveCamera;

    [Header("移動先ターゲット配列（FOV含む。任意数OK）")]
    public CameraMoveTarget[] moveTargets;

    [Header("ラベル表示用TMP Text（UI必須）")]
    public TextMeshProUGUI labelTMP;

    [Header("フェード用イメージ（UIパネル推奨・黒色）")]
    public Image fadeImage;

    [Header("フェードON（falseなら即切り替え）")]
    public bool useFade = true;
    [Header("フェード時間（秒）")]
    [Range(0.01f, 3f)]
    public float fadeTime = 0.5f;
    [Header("デバッグログ出力")]
    public bool enableDebugLog = false;

    private Coroutine fadeCoroutine;
    /// <summary>
    /// Gate that drops new MoveToIndex requests until FadeAndMove has finished both halves.
    /// </summary>
    private bool isFading = false;

    /// <summary>指定インデックスのポジション＆FOV・ラベルに移動 or フェードで切替</summary>
    public void MoveToIndex(int index)
    {
        // Checks run in order, and each failure returns after a message that appears only when
        // enableDebugLog is on.
        if (moveTargets == null || moveTargets.Length == 0)
        {
            Log("[CameraMoveWithLabel] 移動先ターゲット未設定です。");
            return;
        }
        if (index < 0 || index >= moveTargets.Length)
        {
            Log("[CameraMoveWithLabel] 移動先インデックスが範囲外です。");
            return;
        }

        var target = moveTargets[index];
        if (target == null || target.point == null)
        {
            Log("[CameraMoveWithLabel] 指定移動先またはTransformがnullです。");
            return;
        }
        if (moveCamera == null)
        {
            Log("[CameraMoveWithLabel] カメラが未設定です。");
            return;
        }

        if (useFade && fadeImage != null)
        {
            // A request made during a fade is ignored, so the camera ends at the earlier target.
            if (!isFading)
                fadeCoroutine = StartCoroutine(FadeAndMove(moveCamera, target));
        }
        else
        {
            // Also taken when useFade is true but no fadeImage is assigned.
            ApplyCameraTransform(moveCamera, target);
            ShowLabel(target.GetLabel());
        }
    }

    // 位置＆回転＆FOVをまとめて反映
    void ApplyCameraTransform(Camera camera, CameraMoveTarget target)
    {
        camera.transform.position = target.point.position;
        camera.transform.rotation = target.point.rotation;
        camera.fieldOfView = target.fieldOfView;

        Log($"[CameraMoveWithLabel] カメラを「{target.GetLabel()}」位置＆角度に切り替え（FOV={target.fieldOfView}）");
    }

    void ShowLabel(string label)
    {
        if (labelTMP != null)
            labelTMP.text = label;
    }

    // フェード処理
    IEnumerator FadeAndMove(Camera camera, CameraMoveTarget target)
    {
        // Each half takes fadeTime * 0.5; with the default 0.5 that is 0.25 s to darken and 0.25 s
        // to brighten.
        isFading = true;
        // 暗転
        yield return StartCoroutine(FadeAlpha(0f, 1f, fadeTime * 0.5f));
        // 移動
        ApplyCameraTransform(camera, target);
        ShowLabel(target.GetLabel());
        // フェードイン
        yield return StartCoroutine(FadeAlpha(1f, 0f, fadeTime * 0.5f));
        isFading = false;

        Log("[CameraMoveWithLabel] フェードで移動完了: " + target.GetLabel());
    }

    /// <summary>
    /// Only the alpha changes; the image's RGB is kept. t is computed before time advances, so the
    /// first frame shows exactly from. Example with duration 0.25 and 0.1 s frames: t is 0, 0.4,
    /// 0.8, then time reaches 0.3, the loop ends, and alpha is set to to. Unscaled time keeps it
    /// running when timeScale is 0.
    /// </summary>
    IEnumerator FadeAlpha(float from, float to, float duration)
    {
        // Without an image the fade ends at once, and FadeAndMove still moves the camera and shows
        // the label.
        if (fadeImage == null) yield break;
        float time = 0;
        Color c = fadeImage.color;
        while (time < duration)
        {
            float t = time / duration;
            c.a = Mathf.Lerp(from, to, t);
            fadeImage.color = c;
            time += Time.unscaledDeltaTime;
            yield return null;
        }
        c.a = to;
        fadeImage.color = c;
    }

    private void Log(string msg)
    {
        if (enableDebugLog) Debug.Log(msg);
    }
}
