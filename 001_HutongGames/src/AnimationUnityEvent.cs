/*
 * Fires the UnityEvent whose entry name matches the string passed by an Animation Event or other
 * caller. It scans eventList in order and stops at the first match. With debugLog on it also logs
 * the call with a stack trace, and warns when no entry matched.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// AnimationイベントからUnityEventを発火するコンポーネント。
/// Inspectorで複数UnityEventにイベント名を割り当てられる。
/// AnimationEventやボタンで使用可能。
/// </summary>
[DisallowMultipleComponent]
public class AnimationUnityEvent : MonoBehaviour
{
    [Header("デバッグログ出力（ONで詳細表示）")]
    public bool debugLog = false;

    // UnityEventのリスト（Inspectorで複数設定）
    [Header("イベント名ごとのUnityEventリスト")]
    public List<NamedUnityEvent> eventList = new List<NamedUnityEvent>();

    /// <summary>
    /// Animationイベント経由でInvoke（イベント名で発火）
    /// </summary>
    public void AnimEventInvoke(string eventName)
    {
        if (debugLog)
        {
            var stackTrace = new System.Diagnostics.StackTrace();
            Debug.Log($"[AnimEventInvoker] AnimationEvent発火: {eventName}\n呼び出し元:\n{stackTrace}");
        }
        bool found = false;
        foreach (var namedEvent in eventList)
        {
            // Entries with an empty name never match, and entries after the first with a duplicate
            // name are never fired.
            if (!string.IsNullOrEmpty(namedEvent.eventName) && namedEvent.eventName == eventName)
            {
                namedEvent.unityEvent?.Invoke();
                // The entry counts as found even when unityEvent is null, so no warning is logged.
                found = true;
                if (debugLog)
                    Debug.Log($"[AnimEventInvoker] UnityEvent \"{namedEvent.eventName}\" 発火");
                break;
            }
        }
        if (!found && debugLog)
            Debug.LogWarning($"[AnimEventInvoker] 該当イベント名なし: {eventName}");
    }

    /// <summary>
    /// イベント名とUnityEventのペア定義用クラス
    /// </summary>
    [System.Serializable]
    public class NamedUnityEvent
    {
        [Tooltip("AnimationEventで指定するイベント名（例: \"OnJump\" など）")]
        public string eventName;

        [Tooltip("このイベント名で発火するUnityEvent")]
        public UnityEvent unityEvent;
    }
}
