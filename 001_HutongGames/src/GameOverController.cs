/*
 * Runs a one-shot game-over sequence. TriggerGameOver fires onGameOverTriggered, shows the UI with
 * a message and plays a scream. It then fades the overlay and UI group from 0 to 1 over
 * fadeDuration and fires onFadeComplete. No scene change happens on its own: ContinueAfterFade,
 * called after the fade, reloads the active scene or loads targetSceneName according to
 * gameOverMode. ResetFade hides both groups and blocks ContinueAfterFade again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// 「ゲームオーバー発火」→「最低2秒フェード」→「提示表示（悲鳴付き）」
/// この後、外部イベントから ContinueAfterFade() を呼んで
/// 任意のタイミングでシーン遷移できる
/// </summary>
public class GameOverController : MonoBehaviour
{
    [Header("フェード設定")]
    public CanvasGroup fadeCanvasGroup;
    public float fadeDuration = 2f;

    [Header("UI表示")]
    public GameObject gameOverUI;
    public CanvasGroup gameOverUIGroup;
    public TMP_Text messageText;
    public string defaultMessage = "ゲームオーバー";

    [Header("サウンド")]
    public AudioSource sfxAudioSource;
    public AudioClip screamClip;

    [Header("遷移設定（※この値はもう自動実行されません）")]
    public GameOverMode gameOverMode = GameOverMode.RestartCurrentScene;
    public string targetSceneName = "";

    public enum GameOverMode
    {
        RestartCurrentScene,
        LoadTargetScene
    }

    [Header("外部から呼び出し用")]
    public UnityEvent onGameOverTriggered;   // ゲームオーバートリガー時
    public UnityEvent onFadeComplete;        // フェード完了時（外部で利用する）

    /// <summary>
    /// Set on the first trigger and never cleared here, so later TriggerGameOver calls on this
    /// instance do nothing, even after ResetFade.
    /// </summary>
    private bool isGameOver = false;
    /// <summary>
    /// Gate for ContinueAfterFade; only the end of the fade coroutine sets it.
    /// </summary>
    private bool fadeCompleted = false;

    [Header("デバッグ")]
    public bool enableDebugLog = true;

    /// <summary>
    /// 呼び出し元（例：UnityEventやボタン）から送られてくる場合のためのエントリポイント
    /// </summary>
    public void TriggerGameOverFromEvent()
    {
        // An empty string makes HandleGameOver fall back to defaultMessage.
        TriggerGameOver("");
    }

    public void TriggerGameOver(string customMessage = "")
    {
        if (isGameOver) return;
        isGameOver = true;

        if (enableDebugLog)
            Debug.Log("▶ UnityEvent/GameObjectからゲームオーバー発火");

        onGameOverTriggered?.Invoke();

        StartCoroutine(HandleGameOver(customMessage));
    }

    private IEnumerator HandleGameOver(string customMessage)
    {
        if (enableDebugLog)
            Debug.Log("▶ ゲームオーバー処理開始");

        // UI設定
        if (gameOverUI != null)
        {
            gameOverUI.SetActive(true);
        }
        if (messageText != null)
        {
            messageText.text = string.IsNullOrEmpty(customMessage) ? defaultMessage : customMessage;
        }

        if (gameOverUIGroup != null)
        {
            // The UI group starts invisible so that it fades in together with the overlay.
            gameOverUIGroup.alpha = 0f;
        }

        if (sfxAudioSource != null && screamClip != null)
        {
            sfxAudioSource.PlayOneShot(screamClip);
            if (enableDebugLog) Debug.Log("▶ 悲鳴再生");
        }

        // フェード
        float elapsed = 0f;
        // Example with fadeDuration 2 and 0.5 s frames: progress runs 0, 0.25, 0.5, 0.75 and never
        // reaches 1, so the alphas are snapped to 1 after the loop. A fadeDuration of zero or less
        // skips the loop, and the screen goes fully opaque at once.
        while (elapsed < fadeDuration)
        {
            float progress = elapsed / fadeDuration;

            if (fadeCanvasGroup != null)
            {
                fadeCanvasGroup.alpha = Mathf.Lerp(0f, 1f, progress);
            }
            if (gameOverUIGroup != null)
            {
                gameOverUIGroup.alpha = Mathf.Lerp(0f, 1f, progress);
            }

            elapsed += Time.deltaTime;
            yield return null;
        }

        if (fadeCanvasGroup != null)
        {
            fadeCanvasGroup.alpha = 1f;
        }
        if (gameOverUIGroup != null)
        {
            gameOverUIGroup.alpha = 1f;
        }

        fadeCompleted = true;

        if (enableDebugLog)
            Debug.Log("▶ フェード完了。以降は外部イベントで進行制御");

        onFadeComplete?.Invoke();
    }

    /// <summary>
    /// フェード完了後に外部イベントから呼ばれるメソッド
    /// </summary>
    public void ContinueAfterFade()
    {
        // Calls made before the fade ends, or after ResetFade, only log a warning.
        if (!fadeCompleted)
        {
            Debug.LogWarning("⚠ フェードアウトが完了していません");
            return;
        }

        switch (gameOverMode)
        {
            case GameOverMode.RestartCurrentScene:
                string current = SceneManager.GetActiveScene().name;
                if (enableDebugLog) Debug.Log("▶ 現在のシーンを再読み込み: " + current);
                SceneManager.LoadScene(current);
                break;

            case GameOverMode.LoadTargetScene:
                // With an empty target name, it warns and stays in the current scene.
                if (!string.IsNullOrEmpty(targetSceneName))
                {
                    if (enableDebugLog) Debug.Log("▶ シーン遷移: " + targetSceneName);
                    SceneManager.LoadScene(targetSceneName);
                }
                else
                {
                    Debug.LogWarning("⚠ 遷移先シーン名が設定されていません");
                }
                break;
        }
    }

    public void ResetFade()
    {
        if (fadeCanvasGroup != null)
        {
            fadeCanvasGroup.alpha = 0f;
        }
        if (gameOverUIGroup != null)
        {
            gameOverUIGroup.alpha = 0f;
        }

        fadeCompleted = false;
    }
}
