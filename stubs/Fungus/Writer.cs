// Stand-in for Fungus's Writer and WriterAudio: writes text into a Text/TMP_Text by frames at writingSpeed characters a second.
using System;
using System.Collections;
using UnityEngine;

namespace Fungus
{
    public class Writer : MonoBehaviour
    {
        // Characters per second; 0 or less writes the whole line at once.
        [SerializeField] protected float writingSpeed = 60f;
        // Object holding the Text or TMP_Text to write into; unset, the first one under this object.
        [SerializeField] protected GameObject targetTextObject;

        private int runId;

        public virtual bool IsWriting { get; protected set; }
        public virtual bool IsWaitingForInput { get; protected set; }

        public virtual void Stop()
        {
            runId++;
            EndWriting();
            IsWaitingForInput = false;
        }

        private void EndWriting()
        {
            if (!IsWriting) return;
            IsWriting = false;
            WriterAudio writerAudio = FindWriterAudio();
            if (writerAudio != null) writerAudio.OnWriteEnd();
        }

        public virtual IEnumerator Write(string content, bool clear, bool waitForInput, bool stopVoiceover, bool waitForVO,
            AudioClip voiceOverClip, Action onComplete)
        {
            int id = ++runId;
            // The line is written out character by character, so text tags such as {w} or {b}
            // appear as plain text, whereas Fungus's Writer parses them as commands.
            content = content ?? "";
            Component target = FindTextTarget();
            string start = clear ? "" : GetText(target);
            DialogInput input = GetComponentInChildren<DialogInput>(true);

            AudioSource voice = null;
            if (voiceOverClip != null)
            {
                voice = GetComponent<AudioSource>();
                if (voice == null) voice = gameObject.AddComponent<AudioSource>();
                voice.clip = voiceOverClip;
                voice.Play();
            }

            IsWriting = true;
            WriterAudio writerAudio = FindWriterAudio();
            if (writerAudio != null) writerAudio.OnWriteStart();

            float shown = 0f;
            int count = writingSpeed > 0f ? 0 : content.Length;
            SetText(target, start + content.Substring(0, count));
            while (count < content.Length)
            {
                yield return null;
                if (id != runId) yield break;
                // A click while writing shows the rest of the line at once.
                if (input != null && input.ConsumeClick())
                    count = content.Length;
                else
                {
                    shown += Time.deltaTime * writingSpeed;
                    count = Math.Min(content.Length, (int)shown);
                }
                SetText(target, start + content.Substring(0, count));
            }
            EndWriting();

            while (waitForVO && voice != null && voice.isPlaying)
            {
                yield return null;
                if (id != runId) yield break;
            }

            if (waitForInput)
            {
                IsWaitingForInput = true;
                while (input == null || !input.ConsumeClick())
                {
                    yield return null;
                    if (id != runId) yield break;
                }
                IsWaitingForInput = false;
            }

            if (stopVoiceover && voice != null && voice.isPlaying) voice.Stop();
            if (onComplete != null) onComplete();
        }

        private WriterAudio FindWriterAudio()
        {
            return GetComponentInChildren<WriterAudio>(true);
        }

        /// <summary>
        /// Only TMP_Text and UI Text are looked for here; Fungus's Writer goes through a text
        /// adapter that can also write into an InputField or a TextMesh.
        /// </summary>
        private Component FindTextTarget()
        {
            GameObject root = targetTextObject != null ? targetTextObject : gameObject;
            Component tmp = root.GetComponentInChildren<TMPro.TMP_Text>(true);
            if (tmp != null) return tmp;
            return root.GetComponentInChildren<UnityEngine.UI.Text>(true);
        }

        private static string GetText(Component target)
        {
            if (target is TMPro.TMP_Text tmp) return tmp.text ?? "";
            if (target is UnityEngine.UI.Text text) return text.text ?? "";
            return "";
        }

        private static void SetText(Component target, string value)
        {
            if (target is TMPro.TMP_Text tmp) tmp.text = value;
            else if (target is UnityEngine.UI.Text text) text.text = value;
        }
    }

    // Plays its sound effect on its target AudioSource (looping) while the writer writes, when enabled.
    public class WriterAudio : MonoBehaviour
    {
        /// <summary>
        /// Only a looping sound effect is imitated; Fungus's WriterAudio also has a beeps mode and
        /// a volume setting, which this stub lacks.
        /// </summary>
        [SerializeField] protected AudioClip soundEffect;
        [SerializeField] protected AudioSource targetAudioSource;

        private bool playing;

        internal void OnWriteStart()
        {
            if (!isActiveAndEnabled || soundEffect == null || targetAudioSource == null) return;
            targetAudioSource.clip = soundEffect;
            targetAudioSource.loop = true;
            targetAudioSource.Play();
            playing = true;
        }

        internal void OnWriteEnd()
        {
            if (!playing) return;
            playing = false;
            if (targetAudioSource != null) targetAudioSource.Stop();
        }

        protected virtual void OnDisable()
        {
            OnWriteEnd();
        }
    }
}
