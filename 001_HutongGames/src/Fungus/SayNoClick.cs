/*
 * Shows a line in a Fungus SayDialog that moves on by itself once its voice clip ends, instead of
 * waiting for a click. OnEnter picks the dialog and saves, then overrides, its WriterAudio,
 * DialogInput click mode, CanvasGroup and continue-button image. It then starts a text fade-in,
 * hands the line to SayDialog.Say, plays the clip through Fungus or a given AudioSource, and
 * starts MainSequence. MainSequence polls each frame for a stop, a skip or the end of the voice,
 * fades the text out and calls Continue. FinalizeCommand puts the saved settings back on both
 * normal completion and OnStopExecuting.
 */
using System;
using System.Collections;
using System.Reflection; // Reflection用に必要
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Fungus
{
    /// <summary>
    /// クリックで進まないSayコマンド（VO終了時に自動Continue）。
    /// 指定したAudioSourceでの再生にも対応。
    /// </summary>
    [CommandInfo("Narrative",
                 "Say No Click",
                 "クリック待ちなし。VO終了時に自動Continue。指定AudioSource対応版\n※実行中、ContinueボタンのImage Alphaを0にして隠蔽し、DialogInputを無効化します。")]
    [AddComponentMenu("")]
    public class SayNoClick : Command
    {
        [Header("■ Say設定")]
        [SerializeField] private Character character;
        [SerializeField] private Sprite portrait;
        [SerializeField] private AudioClip voiceOverClip;

        [Header("■ オーディオ設定")]
        [Tooltip("再生に使用するAudioSource。未指定の場合はSayDialog標準を使用。")]
        [SerializeField] private AudioSource customAudioSource;

        [Header("■ 挙動設定")]
        [SerializeField] private bool allowClick = false;
        /// <summary>
        /// Passed to Say as stop-on-punctuation. It also decides whether OnStopExecuting stops
        /// customAudioSource.
        /// </summary>
        [SerializeField] private bool stopVoiceover = false;

        [Header("■ 最低表示時間")]
        [SerializeField] private bool useMinimumDisplayTime = false;

        [TextArea(5, 10)]
        [SerializeField] private string storyText = "";
        [Header("■ 任意指定")]
        [SerializeField] private SayDialog setSayDialog = null;

        /// <summary>
        /// The dialog chosen in OnEnter, kept so MainSequence, OnStopExecuting and StopActiveVO all
        /// act on the same one.
        /// </summary>
        private SayDialog sayDialog;
        private MaskableGraphic textGraphic;
        /// <summary>
        /// customAudioSource when set, otherwise the AudioSource on the dialog's own GameObject;
        /// IsVoiceDone reads it.
        /// </summary>
        private AudioSource activeAudioSource;
        private Coroutine mainCoroutine;
        private Coroutine fadeCoroutine;

        // --- Button制御用 ---
        private Image buttonImage;
        /// <summary>
        /// Restored by ResetButtonVisuals. OnEnter raises it to 1 when the button was already at or
        /// below 0.001 alpha, so a button that started hidden comes back visible.
        /// </summary>
        private float originalAlpha;
        private bool originalRaycastTarget;

        // --- 追加: WriterAudio制御 ---
        [Header("■ WriterAudio 制御")]
        [Tooltip("チェックを入れると、このコマンド実行中は WriterAudio による SE を強制的に無効化します。")]
        [SerializeField] private bool disableWriterAudioSE = true; // デフォルトは有効化しておく

        private WriterAudio cachedWriterAudio;
        /// <summary>
        /// The WriterAudio enabled state before this line, put back by RestoreWriterAudio.
        /// </summary>
        private bool wasWriterAudioEnabled;

        // --- 追加: DialogInput制御 ---
        private DialogInput cachedDialogInput;
        /// <summary>
        /// The click mode saved before OnEnter forces Disabled; RestoreDialogInput writes it back.
        /// </summary>
        private ClickMode originalClickMode;

        // --- CanvasGroup制御用 ---
        private CanvasGroup cachedCanvasGroup;
        private bool originalInteractable;
        private bool originalBlocksRaycasts;

        /// <summary>
        /// Set only by OnStopExecuting. MainSequence and FadeText check it so they exit without
        /// touching the text or calling Continue.
        /// </summary>
        private bool isStopped = false;
        /// <summary>
        /// Set by UE_RequestSkip. It ends the wait early, but the text still fades out normally.
        /// </summary>
        private bool skipRequested = false;
        /// <summary>
        /// Time.time at OnEnter, so every elapsed value here follows scaled game time.
        /// </summary>
        private float startTime;

        [SerializeField] private bool waitForVO = true;      // VO終了まで待機するかのフラグ
        [SerializeField] private bool fadeWhenDone = true;
        /// <summary>
        /// Only counts when useMinimumDisplayTime is also set.
        /// </summary>
        [Range(0f, 10f)]
        [SerializeField] private float minimumDisplayTime = 1.5f;
        [Header("■ テキストフェード演出")]
        [Range(0f, 5f)]

        [SerializeField] private float fadeDuration = 0.5f;


        // --- [Debug] デバッグ用クリック操作 ---
        private bool debugClickEnabled = false;
        /// <summary>
        /// Set by a debug button click, by RequestDebugSkip, or by the mouse check in MainSequence.
        /// Only this flag takes the abrupt ending that cuts the voice and hides the text at once.
        /// </summary>
        private bool debugSkipRequested = false;
        /// <summary>
        /// The button the debug listener was added to, so FinalizeCommand can remove it from the
        /// same button.
        /// </summary>
        private Button cachedButton; // クリーンアップ用に参照を保持しておく

        // デバッグモード時にどのオブジェクトがスキップ操作を受け付けるかを管理
        public static SayNoClick CurrentExecutingInstance { get; private set; }

        public override void OnEnter()
        {
            // The per-run flags are reset because the same command instance can be entered again.
            isStopped = false;
            skipRequested = false;
            debugSkipRequested = false; // デバッグリクエストのリセット
            startTime = Time.time;
            debugClickEnabled = AdventureGameManager.GlobalDebugModeEnabled; // デバッグ操作用の有効化フラグを更新
            // CurrentExecutingInstance is set only in debug mode, letting outside code reach the
            // running line, for example to call RequestDebugSkip. FinalizeCommand clears it only
            // if it still points here.
            if (debugClickEnabled)
                CurrentExecutingInstance = this;

            // 任意指定SayDialog
            if (character != null && character.SetSayDialog != null)
            {
                SayDialog.ActiveSayDialog = character.SetSayDialog;
            }
            // Assigned after the character's dialog, so a dialog set on the command takes
            // priority.
            if (setSayDialog != null)
            {
                SayDialog.ActiveSayDialog = setSayDialog;
            }

            // With no dialog the command continues at once; nothing has been changed yet, so there
            // is nothing to restore.
            sayDialog = SayDialog.GetSayDialog();
            if (sayDialog == null)
            {
                Continue();
                return;
            }

            // 【追加】WriterAudio の SE 抑制処理
            if (disableWriterAudioSE)
            {
                // まず自身のゲームオブジェクトから、なければ子階層から探す
                if (sayDialog.TryGetComponent(out cachedWriterAudio) ||
                    (cachedWriterAudio = sayDialog.GetComponentInChildren<WriterAudio>()) != null)
                {
                    // Reached when a WriterAudio is found on the dialog's own GameObject or,
                    // failing that, in its children. Its prior enabled state is saved before it is
                    // switched off.
                    wasWriterAudioEnabled = cachedWriterAudio.enabled;
                    cachedWriterAudio.enabled = false;
                }
            }

            // 【追加】DialogInput の無効化処理
            if (sayDialog.TryGetComponent(out cachedDialogInput))
            {
                // Read through reflection because clickMode is private.
                originalClickMode = GetPrivateClickMode(cachedDialogInput);

                // 万が一 ClickMode.Disabled だった場合のフォールバック
                if (originalClickMode == ClickMode.Disabled)
                {
                    // If the field cannot be found, GetPrivateClickMode yields Disabled.
                    // ClickOnButton is stored instead, so the restore does not write Disabled
                    // back.
                    originalClickMode = ClickMode.ClickOnButton;
                }

                SetPrivateClickMode(cachedDialogInput, ClickMode.Disabled);
            }

            sayDialog.SetActive(true);
            sayDialog.SetCharacter(character);
            sayDialog.SetCharacterImage(portrait);

            // CanvasGroup（インタラクション制御）
            var group = sayDialog.GetComponent<CanvasGroup>();
            if (group != null)
            {
                cachedCanvasGroup = group;
                originalInteractable = group.interactable;
                originalBlocksRaycasts = group.blocksRaycasts;
                // Clicks reach the dialog only in debug mode or when allowClick is set; the
                // original values come back in FinalizeCommand.
                bool inter = debugClickEnabled || allowClick;
                group.interactable = inter;
                group.blocksRaycasts = inter;
            }

            // テキストコンポーネント検出
            var tmp = sayDialog.GetComponentInChildren<TMP_Text>(true);
            // The search includes inactive children, and TMP text is preferred over legacy Text.
            if (tmp != null)
            {
                textGraphic = tmp;
            }
            else
            {
                textGraphic = sayDialog.GetComponentInChildren<UnityEngine.UI.Text>(true);
            }

            // ボタン検出と元の表示状態の保存
            var btn = sayDialog.GetComponentInChildren<UnityEngine.UI.Button>(true);
            // Only the first Button found is handled, and only when it has an Image on the same
            // GameObject.
            if (btn != null && btn.TryGetComponent(out buttonImage))
            {
                originalAlpha = buttonImage.color.a;
                if (originalAlpha <= 0.001f) originalAlpha = 1f; // 破損防止
                originalRaycastTarget = buttonImage.raycastTarget;
            }

            // --- [Debug] デバッグモード時のクリック操作にSayDialogを切り替えさせるためのリスナー登録 ---
            if (debugClickEnabled && btn != null)
            {
                // In debug mode the continue button stays visible, because HideButtonVisuals skips
                // it, and a click on it sets debugSkipRequested.
                cachedButton = btn;
                btn.onClick.AddListener(OnDebugContinueClicked);
            }

            // ★ここからは「最終採用された SayDialog を使う」だけにする
            activeAudioSource = customAudioSource != null
                ? customAudioSource
                : sayDialog.GetComponent<AudioSource>();

            // 文字ホワイトアウトからのフェードイン
            if (textGraphic != null)
            {
                StartFadeIn();
            }

            // AudioSource 再生（Fungus側には渡さない）
            AudioClip clipForSayDialog = null;
            // When a custom source is set, Fungus gets no clip, so the voice plays only once, on
            // that source.
            if (customAudioSource == null)
            {
                // 通常パターン: Fungus に再生を任せる
                clipForSayDialog = voiceOverClip;
            }
            else
            {
                // 任意指定パターン: こちらで再生
                clipForSayDialog = null;
            }
            // No completion callback is passed, so the command moves on only through MainSequence.
            sayDialog.Say(
                storyText,
                true,                   // clearPrevious
                true,                   // waitForInput: クリックしてもここでは進めないが、一応trueを維持し内部状態を守る
                false,                   // fadeWhenDone: 終了時の文字消えエフェクトとは別で管理
                stopVoiceover,          // stopVoiceOverOnPunctuation
                false,                  // waitForVO: FungusのSayDialog側は待たず、本コマンドの独自MainSequenceで制御する
                clipForSayDialog,       // voiceOverClip
                null
            );

            // This only plays when both a custom source and a clip are set; otherwise Fungus plays
            // the clip or there is no voice.
            if (customAudioSource != null && voiceOverClip != null)
            {
                // 自前の AudioSource に直接 clip を渡して再生
                customAudioSource.clip = voiceOverClip;
                customAudioSource.Play();
            }

            // コルーチンは常に起動（全プラットフォーム統一）
            if (mainCoroutine != null) StopCoroutine(mainCoroutine);
            // Any sequence still running from an earlier entry is stopped before the new one
            // starts.
            mainCoroutine = StartCoroutine(MainSequence());


        }

        /// <summary>
        /// The minimum time only applies when useMinimumDisplayTime is on and the value is
        /// positive; otherwise minTime is 0 and only the voice check gates the exit.
        /// </summary>
        private IEnumerator MainSequence()
        {
            // 最低表示時間の算出
            float minTime = useMinimumDisplayTime && minimumDisplayTime > 0f ? minimumDisplayTime : 0f;

            // VO再生の完了待ち
            while (!isStopped)
            {
                // 毎フレームボタン非表示化
                HideButtonVisuals();

                // Either skip flag ends the wait, but only debugSkipRequested takes the abrupt
                // path below.
                if (skipRequested || debugSkipRequested) break;

                // --- デバッグ時はクリックでスキップ ---
                if (debugClickEnabled && Input.GetMouseButtonDown(0) && Time.time - startTime > 0.3f)
                {
                    // Any left mouse press counts in debug mode, except presses within the first
                    // 0.3 s after OnEnter.
                    debugSkipRequested = true;
                    break;
                }

                // Example: with minTime 1.5 and a 3 s clip, the loop exits at about 3 s, once the
                // source is no longer playing that clip. With no clip it exits at 1.5 s.
                float elapsed = Time.time - startTime;
                // 最低表示時間経過後に Voice終了判定
                if (elapsed >= minTime && IsVoiceDone(elapsed))
                {
                    break;
                }

                yield return null;
            }

            // After a stop, OnStopExecuting has already done the cleanup, so nothing more happens
            // here.
            if (isStopped)
                yield break;

            // スキップされた場合はフェードをスキップして即座に消したり、長さを短くする制御を可能にする
            if (debugSkipRequested)
            {
                // A debug skip cancels any running fade-in, silences the voice and hides the text
                // in the same frame.
                if (fadeCoroutine != null)
                {
                    StopCoroutine(fadeCoroutine);
                }
                StopActiveVO();
                ForceTextAlpha(0f);
            }
            else
            {
                // フェードアウト
                if (fadeWhenDone && textGraphic != null && fadeDuration > 0f)
                {
                    // Waits for the fade-out to finish before the dialog is stopped.
                    yield return StartCoroutine(FadeText(1f, 0f, fadeDuration));
                }
                else
                {
                    ForceTextAlpha(0f);
                }
            }

            // Checked again because OnStopExecuting can run during the fade-out.
            if (isStopped)
                yield break;

            // Fungus 終了処理
            if (sayDialog != null)
                sayDialog.Stop();

            // The dialog settings are restored before Continue, so the next command starts with
            // the original click mode, canvas group and button.
            FinalizeCommand();
            Continue();
        }

        /// <summary>
        /// コマンド終了時または強制停止時のクリーンアップ処理を共通化
        /// </summary>
        private void FinalizeCommand()
        {
            // Shared by normal completion and OnStopExecuting. Most restore steps null their
            // cached reference, so a second call changes little.
            if (CurrentExecutingInstance == this)
            {
                CurrentExecutingInstance = null;
            }
            RemoveDebugClickListener(); // デバッグ用リスナーを解除
            ResetButtonVisuals();
            RestoreWriterAudio();
            RestoreDialogInput();
            if (cachedCanvasGroup != null)
            {
                cachedCanvasGroup.interactable = originalInteractable;
                cachedCanvasGroup.blocksRaycasts = originalBlocksRaycasts;
                cachedCanvasGroup = null;
            }
        }

        private void HideButtonVisuals()
        {
            // In debug mode the button stays visible so it can be clicked to skip.
            if (debugClickEnabled)
                return;

            if (buttonImage == null)
                return;

            Color currentColor = buttonImage.color;

            // 0でない、もしくはRaycast有効なら毎フレーム殺す
            if (currentColor.a > 0f || buttonImage.raycastTarget)
            {
                // Runs every frame from MainSequence and FadeText, so a change made elsewhere is
                // undone by the next frame.
                currentColor.a = 0f;
                buttonImage.color = currentColor;
                buttonImage.raycastTarget = false; // Fungusのボタンが手動で戻すのを防ぐ
            }
        }

        private void ResetButtonVisuals()
        {
            if (buttonImage == null)
                return;

            // 他で同じを参照している場合 0 で破壊されるのを避ける
            Color currentColor = buttonImage.color;
            // Only the alpha is restored; the button's current RGB is kept.
            currentColor.a = originalAlpha;
            buttonImage.color = currentColor;
            buttonImage.raycastTarget = originalRaycastTarget;
        }


        private void RestoreWriterAudio()
        {
            if (disableWriterAudioSE && cachedWriterAudio != null)
            {
                // 処理開始前の状態に戻す
                cachedWriterAudio.enabled = wasWriterAudioEnabled;
                cachedWriterAudio = null; // 参照解放
            }
        }

        private void RestoreDialogInput()
        {
            // DialogInput(クリック機能)を復帰させる
            if (cachedDialogInput != null)
            {
                // Puts back the mode saved in OnEnter, which is ClickOnButton when the saved value
                // was Disabled.
                SetPrivateClickMode(cachedDialogInput, originalClickMode);
                cachedDialogInput = null;
            }
        }

        // ------------------------------------------------------
        // VO 完了判定
        // ------------------------------------------------------
        bool IsVoiceDone(float elapsedSinceStart)
        {
            // 「そもそもVO待ちしない指定」 or 「VOクリップがない」→ 即完了
            if (!waitForVO || voiceOverClip == null)
                return true;

            // まず AudioSource の状態を見る（ここを優先）
            if (activeAudioSource != null &&
                activeAudioSource.isPlaying &&
                activeAudioSource.clip == voiceOverClip)
            {
                // A source still playing this exact clip keeps the line up even past the clip
                // length, for example when it loops.
                return false; // まだ再生中
            }

            // AudioSource の再生が終わっている、or TryGetComponent した側が違う場合は
            // 念のためクリップの長さで最終判定
            return elapsedSinceStart >= voiceOverClip.length;
        }

        // ------------------------------------------------------
        // 即座に止めるとき
        // ------------------------------------------------------
        public override void OnStopExecuting()
        {
            // Set first, so any coroutine step that still runs exits before touching the text or
            // calling Continue.
            isStopped = true;

            if (mainCoroutine != null) StopCoroutine(mainCoroutine);
            if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);

            // Fungusのダイアログも止める
            if (sayDialog != null)
                sayDialog.Stop();

            // customAudioSource is stopped only when stopVoiceover is set; otherwise the voice
            // keeps playing after the stop.
            if (customAudioSource != null && stopVoiceover)
                customAudioSource.Stop();

            FinalizeCommand();
        }

        /// <summary>
        /// Public hook for other code. It takes effect on MainSequence's next poll and still lets
        /// the text fade out.
        /// </summary>
        public void UE_RequestSkip()
        {
            skipRequested = true;
        }

        // --- [Debug] クリック時のスキップ実行を行うfor デバッグモード ---
        private void OnDebugContinueClicked()
        {
            debugSkipRequested = true;
        }

        // --- 外部からデバッグスキップを要求する ---
        public void RequestDebugSkip()
        {
            // Ignored unless debug mode was on when this line started.
            if (!debugClickEnabled) return;
            debugSkipRequested = true;
        }

        /// <summary>
        /// 進行中、すでにボイスが再生されている場合にボイスの再生を停止します。
        /// また Fungus の SayDialog 側に残っている AudioSource も停止し、
        /// VO 再生中に次のダイアログへ進んだ場合の二重再生を防ぎます。
        /// </summary>
        private void StopActiveVO()
        {
            if (customAudioSource != null && customAudioSource.isPlaying)
            {
                customAudioSource.Stop();
            }

            // Fungus 側が audio を再生する場合に、
            // SayDialog配下の AudioSource も止めて用途を分ける
            if (sayDialog != null)
            {
                // GetComponents covers only the dialog's own GameObject, not its children.
                AudioSource[] dialogAudioSources = sayDialog.GetComponents<AudioSource>();

                for (int i = 0; i < dialogAudioSources.Length; i++)
                {
                    if (dialogAudioSources[i].isPlaying)
                    {
                        dialogAudioSources[i].Stop();
                    }
                }
            }
        }

        /// <summary>
        /// コマンド終了時にリスナーを解除
        /// 解除されていないと再生成時に２重でクリックイベントが登録されてしまう
        /// </summary>
        private void RemoveDebugClickListener()
        {
            if (cachedButton != null)
            {
                cachedButton.onClick.RemoveListener(OnDebugContinueClicked);
                cachedButton = null;
            }
        }

        private void StartFadeIn()
        {
            // Replaces any fade in progress, so two fades do not write the alpha at once.
            if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
            fadeCoroutine = StartCoroutine(FadeText(0f, 1f, fadeDuration));
        }

        private IEnumerator FadeText(float from, float to, float time)
        {
            if (textGraphic == null) yield break;

            float t = 0f;
            // Example: fading 1 to 0 over 0.5 s with 0.1 s frames writes 0.8, 0.6, 0.4 and so on.
            // With time 0 the loop is skipped and the final write sets the end value at once.
            while (t < time)
            {
                if (isStopped) yield break;
                HideButtonVisuals();
                t += Time.deltaTime;
                ForceTextAlpha(Mathf.Lerp(from, to, t / time));
                yield return null;
            }

            ForceTextAlpha(to);
            fadeCoroutine = null;
        }

        private void ForceTextAlpha(float a01)
        {
            if (textGraphic == null) return;
            Color c = textGraphic.color;
            c.a = Mathf.Clamp01(a01);
            textGraphic.color = c;
        }

        // privateフィールド clickMode をリフレクションで取得
        private ClickMode GetPrivateClickMode(DialogInput input)
        {
            FieldInfo field = typeof(DialogInput).GetField("clickMode", BindingFlags.NonPublic | BindingFlags.Instance);
            // A missing field reads as Disabled, which OnEnter then maps to ClickOnButton.
            return field != null ? (ClickMode)field.GetValue(input) : ClickMode.Disabled;
        }

        // privateフィールド clickMode をリフレクションで設定
        private void SetPrivateClickMode(DialogInput input, ClickMode mode)
        {
            FieldInfo field = typeof(DialogInput).GetField("clickMode", BindingFlags.NonPublic | BindingFlags.Instance);
            // A missing field makes this a no-op, leaving the click mode untouched.
            if (field != null)
            {
                field.SetValue(input, mode);
            }
        }

        public override string GetSummary()
        {
            // The editor summary shows the raw text in quotes, or an error note when it is empty.
            if (!string.IsNullOrEmpty(storyText))
                return "\"" + storyText + "\"";

            return "Error: No text";
        }

        public override Color GetButtonColor()
        {
            return new Color32(170, 220, 200, 255);
        }
    }
}
