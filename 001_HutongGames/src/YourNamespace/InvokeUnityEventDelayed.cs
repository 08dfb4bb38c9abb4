/*
 * Fungus command that waits a set number of seconds, invokes a UnityEvent and then continues the
 * block. All of the work runs in the DelayedInvoke coroutine that OnEnter starts.
 */
using System.Collections;
using Fungus;
using UnityEngine;
using UnityEngine.Events;

namespace YourNamespace  // 任意のネームスペースに変更OK
{
    [CommandInfo("Custom", "Invoke UnityEvent Delayed", "指定されたUnityEventを遅延実行します（完了後にContinue）")]
    [AddComponentMenu("")]
    public class InvokeUnityEventDelayed : Command
    {
        [Tooltip("遅延秒数（0で即時実行）")]
        [SerializeField] private float delaySeconds = 0.1f;

        [Tooltip("実行したいUnityEvent")]
        [SerializeField] private UnityEvent unityEvent;

        [Tooltip("実行時にログを表示するか")]
        [SerializeField] private bool debugLog = false;

        public override void OnEnter()
        {
            StartCoroutine(DelayedInvoke());
        }

        private IEnumerator DelayedInvoke()
        {
            if (debugLog)
            {
                Debug.Log($"[InvokeUnityEventDelayed] {delaySeconds} 秒後に UnityEvent を実行します");
            }

            // With a zero or negative delay there is no yield before the event, so the event and
            // Continue run within the StartCoroutine call in OnEnter.
            if (delaySeconds > 0f)
            {
                // WaitForSeconds uses scaled time, so a time scale of 0 holds the block here.
                yield return new WaitForSeconds(delaySeconds);
            }

            if (unityEvent != null)
            {
                unityEvent.Invoke();
                if (debugLog)
                {
                    Debug.Log("[InvokeUnityEventDelayed] UnityEvent を実行しました");
                }
            }
            else if (debugLog)
            {
                Debug.LogWarning("[InvokeUnityEventDelayed] UnityEvent が未設定です");
            }

            Continue();
        }
    }
}
