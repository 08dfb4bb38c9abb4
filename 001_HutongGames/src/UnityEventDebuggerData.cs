/*
 * Asset that stores a list of labelled, categorised UnityEvents, each with no-argument, string,
 * float and int variants and a stored argument for each typed event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(menuName = "Debug/UnityEventDebuggerData", fileName = "UnityEventDebuggerData")]
public class UnityEventDebuggerData : ScriptableObject
{
    /// <summary>
    /// Serializable so entries and their event bindings can be edited in the inspector and saved in
    /// the asset.
    /// </summary>
    [System.Serializable]
    public class EventEntry
    {
        public string category; // カテゴリ（InspectorOnly, 残響音1など）
        public string label;    // UIに表示する名前（e.g., 茶碗に手を伸ばす）

        public UnityEvent unityEvent;                   // 引数なしイベント
        public UnityEvent<string> stringEvent;          // string引数イベント
        public UnityEvent<float> floatEvent;            // float引数イベント
        public UnityEvent<int> intEvent;                // int引数イベント

        /// <summary>
        /// These values are stored next to the matching typed events; this class does not invoke
        /// any event itself.
        /// </summary>
        public string stringArg;                        // 文字列引数の値
        public float floatArg = 0.0f;                    // float引数の値
        public int intArg = 0;                           // int引数の値
    }

    public List<EventEntry> events = new();
}
