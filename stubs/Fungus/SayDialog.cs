// Stand-in for Fungus's SayDialog: Say writes the text through its Writer, waits for DialogInput when asked, then calls back.
using System;
using UnityEngine;

namespace Fungus
{
    public class SayDialog : MonoBehaviour
    {
        private static SayDialog activeSayDialog;

        private Character speakingCharacter;
        private Sprite characterImage;
        private Coroutine sayRoutine;

        // The dialog Say commands use; GetSayDialog falls back to one found in the scene.
        public static SayDialog ActiveSayDialog
        {
            get { return activeSayDialog; }
            set { activeSayDialog = value; }
        }

        public static SayDialog GetSayDialog()
        {
            if (activeSayDialog == null)
                activeSayDialog = FindObjectOfType<SayDialog>();
            return activeSayDialog;
        }

        [StandIn.HostHook(StandIn.HostPhase.Reset)]
        private static void HostReset()
        {
            activeSayDialog = null;
        }

        public virtual Writer GetWriter()
        {
            Writer writer = GetComponent<Writer>();
            return writer != null ? writer : gameObject.AddComponent<Writer>();
        }

        public virtual void SetActive(bool state)
        {
            gameObject.SetActive(state);
        }

        public virtual void SetCharacter(Character character)
        {
            speakingCharacter = character;
        }

        public virtual void SetCharacterImage(Sprite image)
        {
            characterImage = image;
        }

        public virtual void Say(string text, bool clearPrevious, bool waitForInput, bool fadeWhenDone, bool stopVoiceover,
            bool waitForVO, AudioClip voiceOverClip, Action onComplete)
        {
            Stop();
            Writer writer = GetWriter();
            sayRoutine = StartCoroutine(writer.Write(text, clearPrevious, waitForInput, stopVoiceover, waitForVO, voiceOverClip, onComplete));
        }

        // Ends the line being written or waited on; its callback is not called.
        public virtual void Stop()
        {
            Writer writer = GetComponent<Writer>();
            if (writer != null) writer.Stop();
            if (sayRoutine != null) StopCoroutine(sayRoutine);
            sayRoutine = null;
        }
    }

    // Stand-in for the VR say dialog holder: keeps its child SayDialog at localPosition (local to this object).
    public class SayDialogForVR : MonoBehaviour
    {
        public Vector3 localPosition;

        protected virtual void LateUpdate()
        {
            SayDialog dialog = GetComponentInChildren<SayDialog>(true);
            if (dialog != null && dialog.transform != transform)
                dialog.transform.localPosition = localPosition;
        }
    }
}
