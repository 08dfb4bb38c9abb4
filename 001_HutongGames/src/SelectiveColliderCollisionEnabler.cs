/*
 * Re-enables physical contact between every pair of colliders on the listed objects and attaches a
 * notifier to each of those colliders. Each contact among them is turned into a single enter event
 * and a single exit event per pair. ApplyCollisionSettings builds the collider list and sets up
 * the notifiers. Awake runs it once unless the list is empty, and it can be called again later.
 * Notifiers report contacts only with other listed colliders, through NotifyEnter and NotifyExit,
 * which share activePairs to drop the duplicate report coming from the other collider.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

[AddComponentMenu("Collision/Selective Collider Collision Enabler")]
[DisallowMultipleComponent]
public class SelectiveColliderCollisionEnabler : MonoBehaviour
{
    [Header("判定を有効にしたい任意のGameObjectを設定してください")]
    [Tooltip("Collider付きGameObjectを個別に設定（親子関係は不要）")]
    public GameObject[] targetObjects;

    [Header("デバッグ出力")]
    [Tooltip("チェックONで衝突設定の実行ログを出力します")]
    public bool enableDebugLog = false;

    [Header("UnityEvent: 衝突開始時 / 離脱時に発火")]
    public UnityEvent onCollisionEnterEvent;
    public UnityEvent onCollisionExitEvent;

    [Header("⚠ 注意事項")]
    [Tooltip("途中でオブジェクトのON/OFFや動的生成が発生した場合、再実行が必要です。")]
    public bool 注意事項 = true;

    /// <summary>
    /// Holds only the first Collider on each listed object; colliders on children are not included.
    /// </summary>
    private List<Collider> targetColliders = new List<Collider>();
    /// <summary>
    /// Pairs are stored with the lower instance ID first. Both colliders carry a notifier, so one
    /// contact between A and B is reported as (A,B) and as (B,A), and both give the same pair.
    /// </summary>
    private HashSet<(Collider, Collider)> activePairs = new HashSet<(Collider, Collider)>();

    void Awake()
    {
        if (targetObjects == null || targetObjects.Length == 0)
        {
            if (enableDebugLog)
                Debug.LogWarning("[SelectiveColliderCollisionEnabler] 対象オブジェクトが未設定です。");
            return;
        }

        ApplyCollisionSettings();
    }

    public void ApplyCollisionSettings()
    {
        // Cleared so that a repeated call rebuilds the list from the current objects instead of
        // appending duplicates.
        targetColliders.Clear();

        foreach (GameObject obj in targetObjects)
        {
            if (obj == null)
            {
                if (enableDebugLog)
                    Debug.LogWarning("[SelectiveColliderCollisionEnabler] Nullの指定オブジェクトがあります。");
                continue;
            }

            Collider col = obj.GetComponent<Collider>();
            if (col != null)
            {
                targetColliders.Add(col);
            }
            else if (enableDebugLog)
            {
                Debug.LogWarning($"[SelectiveColliderCollisionEnabler] Colliderが見つかりません: {obj.name}");
            }
        }

        for (int i = 0; i < targetColliders.Count; i++)
        {
            Collider a = targetColliders[i];

            for (int j = i + 1; j < targetColliders.Count; j++)
            {
                Collider b = targetColliders[j];
                // Undoes any pairwise ignore between a and b; each unordered pair is handled once
                // because j starts after i.
                Physics.IgnoreCollision(a, b, false);

                if (enableDebugLog)
                    Debug.Log($"[SelectiveColliderCollisionEnabler] 衝突有効化: {a.name} <-> {b.name}");
            }

            // 自身のGameObjectに通知用スクリプトを追加
            var notifier = a.GetComponent<CollisionNotifier>();
            // An existing notifier is reused, so repeated calls do not stack components or double
            // the reports.
            if (notifier == null)
            {
                notifier = a.gameObject.AddComponent<CollisionNotifier>();
            }

            // Runs for every listed collider, including the last, whose inner loop is empty.
            notifier.Initialize(this, a);
        }

        if (enableDebugLog)
            Debug.Log("[SelectiveColliderCollisionEnabler] 衝突設定を完了しました。");
    }

    // 子コンポーネントから呼ばれる
    internal void NotifyEnter(Collider a, Collider b)
    {
        // Ordering by instance ID gives the same key for both reports; for IDs 10 and -4 the key
        // is always (-4 collider, 10 collider).
        var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
        // The second report of the same contact, from the other collider's notifier, stops here,
        // so the event fires once.
        if (activePairs.Contains(pair)) return;

        activePairs.Add(pair);

        if (enableDebugLog)
            Debug.Log($"[SelectiveColliderCollisionEnabler] 衝突開始: {a.name} <> {b.name}");

        onCollisionEnterEvent?.Invoke();
    }

    internal void NotifyExit(Collider a, Collider b)
    {
        var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
        // Exit fires only for pairs recorded on enter, so the duplicate exit report and unmatched
        // exits are dropped.
        if (!activePairs.Contains(pair)) return;

        activePairs.Remove(pair);

        if (enableDebugLog)
            Debug.Log($"[SelectiveColliderCollisionEnabler] 衝突終了: {a.name} <> {b.name}");

        onCollisionExitEvent?.Invoke();
    }

    // 子コンポーネントクラス
    private class CollisionNotifier : MonoBehaviour
    {
        private SelectiveColliderCollisionEnabler parentEnabler;
        private Collider selfCollider;

        /// <summary>
        /// Stores the owner and the collider reported as this side of each contact; an existing
        /// Rigidbody is left as it is.
        /// </summary>
        public void Initialize(SelectiveColliderCollisionEnabler parent, Collider col)
        {
            parentEnabler = parent;
            selfCollider = col;

            // RigidbodyがないとOnCollision系が呼ばれないので保険で追加
            if (GetComponent<Rigidbody>() == null)
            {
                var rb = gameObject.AddComponent<Rigidbody>();
                // Not kinematic, since two kinematic bodies report no contacts; with gravity off and
                // all motion frozen the added body does not fall or get pushed by contacts.
                rb.useGravity = false;
                rb.constraints = RigidbodyConstraints.FreezeAll;
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            var other = collision.collider;
            // Contacts with colliders outside the list are ignored; Contains scans the list
            // linearly.
            if (parentEnabler.targetColliders.Contains(other))
            {
                parentEnabler.NotifyEnter(selfCollider, other);
            }
        }

        private void OnCollisionExit(Collision collision)
        {
            var other = collision.collider;
            if (parentEnabler.targetColliders.Contains(other))
            {
                parentEnabler.NotifyExit(selfCollider, other);
            }
        }
    }
}
