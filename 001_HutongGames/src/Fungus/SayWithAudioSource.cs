/*
 * Shows a line in a Fungus SayDialog while its voice clip plays on a chosen AudioSource instead of
 * through the dialog. OnEnter picks the dialog and runs the text through custom tag replacement
 * and Flowchart variable substitution. It then calls Say with no clip and a callback that calls
 * Continue when the dialog finishes. PlayVoice plays the clip on the inspector source, or on one
 * found or added on this GameObject. OnStopExecuting stops that source, and the ILocalizable
 * members expose storyText for localization.
 */
using System;
using Fungus;
using UnityEngine;

namespace Fungus
{
    [CommandInfo("Narrative",
                 "Say (With AudioSource)",
                 "AudioSource を直接指定して再生する Say 拡張版")]
    [AddComponentMenu("")]
    public class SayWithAudioSource : Command, ILocalizable
    {
        [Header("■ キャラクター")]
        [SerializeField] protected Character character;
        [SerializeField] protected Sprite portrait;

        [Header("■ ボイス")]
        [SerializeField] protected AudioClip voiceOverClip;

        [Tooltip("再生先 AudioSource（未指定なら自動生成）")]
        [SerializeField] protected AudioSource voiceAudioSource;

        [TextArea(5, 10)]
        [SerializeField] protected string storyText = "";

        [Header("■ Say 設定")]
        [SerializeField] protected bool waitForClick = true;
        [SerializeField] protected bool fadeWhenDone = true;

        [Header("■ デバッグ")]
        [SerializeField] protected bool enableDebugLog = false;

        // Runtime生成用（Inspectorの序列を汚さない）
        private AudioSource runtimeAudioSource;

        public override void OnEnter()
        {
            SayDialog sayDialog = GetSayDialog();
            // With no dialog the block continues at once and no voice is played.
            if (sayDialog == null)
            {
                Continue();
                return;
            }

            sayDialog.gameObject.SetActive(true);

            sayDialog.SetCharacter(character);
            sayDialog.SetCharacterImage(portrait);

            // Tags and variables are resolved here, so Say receives the finished string.
            string localizedText = ProcessText(storyText);

            // SayDialog に VO を渡さない（クラッシュ回避）
            sayDialog.Say(
                localizedText,
                true,
                waitForClick,
                fadeWhenDone,
                false,
                false,
                null,
                new Action(() => Continue())
            );

            // The voice starts right after Say, and its length has no effect on when the line
            // advances.
            PlayVoice();
        }

        private void PlayVoice()
        {
            if (voiceOverClip == null)
                return;

            AudioSource source = GetOrCreateVoiceSource();
            if (source == null)
                return;

            // Stopping and rewinding first makes a reused source restart the clip from the
            // beginning.
            source.Stop();
            source.clip = voiceOverClip;
            source.time = 0f;
            source.Play();

            if (enableDebugLog)
            {
                Debug.Log($"[{nameof(SayWithAudioSource)}] Play VO: {voiceOverClip.name} -> {source.name}");
            }
        }

        /// <summary>
        /// 使用する AudioSource を決定
        /// 1. Inspector で指定されているならそれを使用
        /// 2. それ以前に Runtime で作ったものがあれば再利用
        /// 3. 無ければ自分のGameObjectから取る or 新しく追加
        /// </summary>
        private AudioSource GetOrCreateVoiceSource()
        {
            // 1. Inspectorで明示的に指定されたもの
            if (voiceAudioSource != null)
            {
                return voiceAudioSource;
            }

            // 2. 既にランタイム用に作成済みのもの
            if (runtimeAudioSource != null)
            {
                // The source found or added on the first call is cached in runtimeAudioSource and
                // reused by later calls.
                return runtimeAudioSource;
            }

            // 3. ない場合、自分のGameObjectから取得
            runtimeAudioSource = GetComponent<AudioSource>();

            // 4. 無ければ新規追加
            if (runtimeAudioSource == null)
            {
                runtimeAudioSource = gameObject.AddComponent<AudioSource>();
            }

            // Applied to the found or added source, so it does not start playing on its own when
            // its object wakes.
            runtimeAudioSource.playOnAwake = false;
            return runtimeAudioSource;
        }

        private SayDialog GetSayDialog()
        {
            if (character != null && character.SetSayDialog != null)
            {
                SayDialog.ActiveSayDialog = character.SetSayDialog;
            }
            return SayDialog.GetSayDialog();
        }

        private string ProcessText(string text)
        {
            // For each active CustomTag, the start symbol is replaced, and the end symbol only
            // when one is defined. Variable substitution happens after all tags are done.
            for (int i = 0; i < CustomTag.activeCustomTags.Count; i++)
            {
                CustomTag tag = CustomTag.activeCustomTags[i];
                text = text.Replace(tag.TagStartSymbol, tag.ReplaceTagStartWith);
                if (!string.IsNullOrEmpty(tag.TagEndSymbol))
                {
                    text = text.Replace(tag.TagEndSymbol, tag.ReplaceTagEndWith);
                }
            }

            return GetFlowchart().SubstituteVariables(text);
        }

        public override void OnStopExecuting()
        {
            // 指定されたSourceか、なければランタイム用を止める
            var sourceToStop = voiceAudioSource != null ? voiceAudioSource : runtimeAudioSource;

            // Only the voice is stopped; the dialog itself is left as it is.
            if (sourceToStop != null && sourceToStop.isPlaying)
            {
                sourceToStop.Stop();
            }
        }

        #region ILocalizable
        public string GetStandardText()
        {
            return storyText;
        }

        public void SetStandardText(string standardText)
        {
            storyText = standardText;
        }

        public string GetDescription()
        {
            return "";
        }

        public string GetStringId()
        {
            // The id has the form SAYAS, then the Flowchart's localization id, then this command's
            // itemId, separated by dots.
            return "SAYAS." + GetFlowchartLocalizationId() + "." + itemId.ToString();
        }
        #endregion

        public override string GetSummary()
        {
            // The summary prefixes the character name when a character is set.
            return (character != null ? character.NameText + ": " : "") + "\"" + storyText + "\"";
        }

        public override Color GetButtonColor()
        {
            return new Color32(150, 210, 200, 255);
        }
    }
}
