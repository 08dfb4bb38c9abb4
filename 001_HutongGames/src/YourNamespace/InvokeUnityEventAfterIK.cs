/*
 * Fungus command that invokes a UnityEvent at the end of the current frame and then continues the
 * block. OnEnter only starts the coroutine, and Continue is called from the coroutine after the
 * event runs.
 */
using System.Collections;
using Fungus;
using UnityEngine;
using UnityEngine.Events;

namespace YourNamespace
{
    [CommandInfo("Custom", "Invoke UnityEvent After IK", "指定されたUnityEventを、IK計算やアニメーションが完全に終了した後（EndOfFrame）に実行します。")]
    [AddComponentMenu("")]
    public class InvokeUnityEventAfterIK : Command
    {
        [Tooltip("実行したいUnityEvent")]
        [SerializeField] private UnityEvent unityEvent;

        [Tooltip("実行時にログを表示するか")]
        [SerializeField] private bool debugLog = false;

        public override void OnEnter()
        {
            // No Continue here; the block resumes from InvokeAfterIK.
            StartCoroutine(InvokeAfterIK());
        }

        private IEnumerator InvokeAfterIK()
        {
            // 💡 WaitForEndOfFrame を使用することで、
            // Unityの描画フレームの全スクリプト（Update, LateUpdate）および
            // Animatorの最終評価、IKの計算（FinalIKなど）が完了した直後のタイミングで
            // 処理を返してもらうことが可能になります。
            yield return new WaitForEndOfFrame();

            if (unityEvent != null)
            {
                unityEvent.Invoke();

                if (debugLog)
                {
                    Debug.Log("[InvokeUnityEventAfterIK] UnityEvent を実行しました (IK解決後)");
                }
            }
            else if (debugLog)
            {
                Debug.LogWarning("[InvokeUnityEventAfterIK] UnityEvent が未設定です");
            }

            // Reached whether or not the event is set, so a missing event does not stall the
            // block.
            Continue();
        }
    }
}
