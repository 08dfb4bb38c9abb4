/*
 * Fires UnityEvents when a collider enters this object's trigger, checking every TagEventPair in
 * order. A pair matches when both its tag and its target object match. An empty tag or a null
 * target matches anything, so one entering collider can fire several pairs.
 */
using UnityEngine;
using UnityEngine.Events;

public class MultiTagAreaEventTriggerAdvanced : MonoBehaviour
{
    [Header("タグと対象オブジェクトごとのイベントリスト")]
    [SerializeField]
    private TagEventPair[] tagEventPairs;

    [Header("デバッグログ出力（動作確認用）")]
    [SerializeField]
    private bool enableDebugLog = true;

    private void OnTriggerEnter(Collider other)
    {
        foreach (var pair in tagEventPairs)
        {
            if (pair == null) continue;

            // A pair with both filters empty fires for every collider that enters.
            bool tagMatch = string.IsNullOrEmpty(pair.tagName) || other.CompareTag(pair.tagName);
            bool targetMatch = pair.targetObject == null || other.gameObject == pair.targetObject;

            if (tagMatch && targetMatch)
            {
                if (enableDebugLog)
                    Debug.Log($"[MultiTagAreaEventTriggerAdvanced] {other.gameObject.name} が一致 → イベント発火");
                pair.onTriggerEnter?.Invoke();
            }
        }
    }

    [System.Serializable]
    public class TagEventPair
    {
        [TagSelector] public string tagName;
        public GameObject targetObject;
        public UnityEvent onTriggerEnter;
    }
}
