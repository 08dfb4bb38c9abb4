/*
 * Fires UnityEvents registered under names. InvokeByName runs the first entry whose name matches
 * case-insensitively and warns when none matches, while InvokeAll runs every entry's event in list
 * order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 標準搭載されている名前付きUnityEventInvoker。
/// </summary>
public class NamedUnityEventInvoker : MonoBehaviour
{
    [System.Serializable]
    public class NamedUnityEvent
    {
        [Tooltip("わかりやすいイベント名（日本語OK）")]
        public string eventName;
        [Tooltip("このイベントで発火するUnityEvent")]
        public UnityEvent unityEvent;
    }

    [Header("名前付きUnityEventリスト")]
    public List<NamedUnityEvent> events = new List<NamedUnityEvent>();

    /// <summary>
    /// ボタンやその他ボタンから特定のイベント名で発火させたい場合に呼ぶ
    /// </summary>
    public void InvokeByName(string name)
    {
        foreach (var e in events)
        {
            // Both sides are lowercased, so "Open" matches "OPEN"; entries with an empty or null
            // name are never matched.
            if (!string.IsNullOrEmpty(e.eventName) && e.eventName.ToLower() == name.ToLower())
            {
                if (e.unityEvent != null) e.unityEvent.Invoke();
                // Returning on the first match means later entries with the same name never fire,
                // and no warning appears even when the matched entry has no event.
                return;
            }
        }
        Debug.LogWarning("[NamedUnityEventInvoker] eventName '" + name + "' が見つかりませんでした");
    }

    /// <summary>
    /// 例: ボタンOnClick→InvokeAll()  リストの全UnityEventを一つずつ順に呼び出す
    /// </summary>
    public void InvokeAll()
    {
        foreach (var e in events)
        {
            if (e.unityEvent != null)
            {
                e.unityEvent.Invoke();
            }
        }
    }

    /// <summary>例: ボタンOnClick→InvokeAllEvent() ←全UnityEvent直列実行</summary>
    public void InvokeAllEvent() => InvokeAll();

}
