/*
 * Scans an overlap box around each watched collider every physics step and raises the
 * coordinator's awaken value from what those boxes touch. FixedUpdate rebuilds each watcher's
 * contact set in touchingMap. It compares that set with the copy kept in an
 * AwakenOnLayerOverlapMemory component on the watcher's GameObject and adds a one-time amount per
 * new contact. It then adds a per-second amount scaled by touching watchers or by total contacts.
 * All changes go through ApplyDelta, which clamps to 0..100.
 */
using UnityEngine;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class AwakenOnLayerOverlap : MonoBehaviour
{
    [Header("参照")]
    [SerializeField] private BrushLevelCoordinator3Way coordinator;

    [Header("監視するコライダー（複数可）")]
    [SerializeField] private List<Collider> watchedColliders = new List<Collider>();

    [Header("検出設定")]
    [SerializeField] private LayerMask contactLayers = ~0;
    [SerializeField, Tooltip("各コライダーの外形に余白を足してスキャン（0推奨: そのまま）")]
    private float padding = 0f;

    [Header("加算設定（0..100スケール）")]
    [Tooltip("接触開始時に一度だけ加算する量")]
    [SerializeField] private float addOnEnter = 0f;

    [Tooltip("接触している間、毎秒加算する量")]
    [SerializeField] private float addPerSecond = 0f;

    [Tooltip("同フレームで複数相手に触れても1回分だけ（OFFで相手数でスケール）")]
    [SerializeField] private bool oncePerFrameWhileTouching = true;

    [Header("パフォーマンス")]
    [SerializeField, Tooltip("NonAllocバッファサイズ（コライダー最大想定数）")]
    private int maxColliders = 8;

    // 各watchedColliderごとの接触記憶
    private readonly Dictionary<Collider, HashSet<Collider>> touchingMap =
        new Dictionary<Collider, HashSet<Collider>>();

    private Collider[] hitsBuffer;

    private void Awake()
    {
        if (maxColliders < 1) maxColliders = 1;
        // OverlapBoxNonAlloc writes at most this many hits, so contacts beyond maxColliders in one
        // scan are not seen.
        hitsBuffer = new Collider[maxColliders];
    }

    private void Reset()
    {
        if (!coordinator) coordinator = FindObjectOfType<BrushLevelCoordinator3Way>();
    }

    private void FixedUpdate()
    {
        if (!coordinator) return;
        if (watchedColliders.Count == 0) return;

        int watchersCount = 0;
        int totalTouchingCount = 0;

        for (int i = 0; i < watchedColliders.Count; i++)
        {
            Collider c = watchedColliders[i];
            if (!c) continue;

            // 個別の記憶を取得（なければ作る）
            if (!touchingMap.TryGetValue(c, out HashSet<Collider> memory))
            {
                memory = new HashSet<Collider>();
                touchingMap[c] = memory;
            }

            memory.Clear();

            // Box検出
            Bounds b = c.bounds;
            Vector3 center = b.center;
            // The half size is the world-space bounds extents plus padding on each axis, and the
            // box is then turned by the collider's rotation.
            Vector3 halfExt = b.extents + Vector3.one * padding;
            Quaternion rot = c.transform.rotation;

            int count = Physics.OverlapBoxNonAlloc(
                center, halfExt, hitsBuffer, rot, contactLayers
            );

            for (int n = 0; n < count; n++)
            {
                Collider hit = hitsBuffer[n];
                if (!hit) continue;
                if (hit == c) continue; // 自分自身は除外
                memory.Add(hit);
            }

            if (memory.Count > 0)
            {
                // For example, one watcher touching three colliders and another touching one give
                // watchersCount 2 and totalTouchingCount 4.
                watchersCount++;
                totalTouchingCount += memory.Count;
            }
        }

        // --- 新規接触（Enter） ---
        if (addOnEnter > 0f)
        {
            foreach (KeyValuePair<Collider, HashSet<Collider>> kv in touchingMap)
            {
                Collider key = kv.Key;
                HashSet<Collider> now = kv.Value;
                if (!key) continue;

                // 前回記憶がなければ生成
                AwakenOnLayerOverlapMemory prevComp = FindMemory(key);
                if (!prevComp)
                {
                    // Previous contacts live on a component added to the watched object, one per
                    // watched collider.
                    prevComp = key.gameObject.AddComponent<AwakenOnLayerOverlapMemory>();
                    prevComp.owner = key;
                }

                // Enter判定: 今回ある & 前回なかった
                foreach (Collider item in now)
                {
                    // Each new contact applies addOnEnter separately, so three new contacts in one
                    // step add three times the amount.
                    if (!prevComp.previous.Contains(item))
                    {
                        ApplyDelta(addOnEnter);
                    }
                }

                // 記憶更新
                prevComp.RefreshFrom(now);
            }
        }

        // --- 継続加算（毎秒） ---
        if (addPerSecond > 0f)
        {
            // Using the example counts, addPerSecond 5 at a 0.02 s step adds 0.2 per step when
            // oncePerFrameWhileTouching is on and 0.4 when it is off.
            int scaleBase = oncePerFrameWhileTouching ? watchersCount : totalTouchingCount;
            if (scaleBase > 0)
            {
                ApplyDelta(addPerSecond * Time.fixedDeltaTime * scaleBase);
            }
        }
    }

    private void ApplyDelta(float delta)
    {
        // Reads the current value and writes an absolute one back, clamped so it stays within
        // 0..100.
        float cur = coordinator.GetCurrentAwaken100();
        float next = Mathf.Clamp(cur + delta, 0f, 100f);
        coordinator.ForceSetAwaken(next);
    }

    private static AwakenOnLayerOverlapMemory FindMemory(Collider key)
    {
        // Several watched colliders can share one GameObject, so each memory component is matched
        // by its owner rather than taken as the first found.
        foreach (AwakenOnLayerOverlapMemory m in key.GetComponents<AwakenOnLayerOverlapMemory>())
        {
            if (m.owner == key) return m;
        }
        return null;
    }

    #region Gizmo
    private void OnDrawGizmosSelected()
    {
        if (watchedColliders == null) return;

        Gizmos.matrix = Matrix4x4.identity;
        foreach (Collider c in watchedColliders)
        {
            if (!c) continue;
            Bounds b = c.bounds;
            // The wire box is drawn axis-aligned around the bounds with padding on both sides,
            // while the scan box is rotated.
            Gizmos.DrawWireCube(b.center, b.size + Vector3.one * padding * 2f);
        }
    }
    #endregion

    // 外部API（使わなくてもOK）
    public void AddWatchedCollider(Collider c)
    {
        if (c && !watchedColliders.Contains(c))
            watchedColliders.Add(c);
    }

    public void RemoveWatchedCollider(Collider c)
    {
        watchedColliders.Remove(c);
    }
}

// ================================
// 1対1用の記憶を保持するクラス
// ================================
public class AwakenOnLayerOverlapMemory : MonoBehaviour
{
    [HideInInspector] public HashSet<Collider> previous = new HashSet<Collider>();

    [HideInInspector] public Collider owner;

    public void RefreshFrom(HashSet<Collider> now)
    {
        // Contents are copied rather than the set referenced, because the live set is cleared at
        // the start of the next scan and would otherwise wipe the previous contacts.
        previous.Clear();
        foreach (Collider c in now)
        {
            previous.Add(c);
        }
    }
}
