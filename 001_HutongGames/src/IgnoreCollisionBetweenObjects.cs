/*
 * Tells the physics engine to skip collisions between every collider of groupA and every collider
 * of groupB, and optionally between the colliders within each group. It runs once in Start and can
 * run again through ApplyIgnoreCollision, which raises OnApplyIgnoreCollision at the end. Nothing
 * here turns collisions back on.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 指定した Collider 配列同士の衝突を無効化する。
/// UnityEvent 経由で再実行も可能。
/// </summary>
public class IgnoreCollisionBetweenObjects : MonoBehaviour
{
    [Header("衝突を無効化したい Collider 群 A")]
    [SerializeField]
    private Collider[] groupA;

    [Header("衝突を無効化したい Collider 群 B")]
    [SerializeField]
    private Collider[] groupB;

    [Header("A同士 / B同士の衝突も無効化する")]
    [SerializeField]
    private bool ignoreSameGroupCollision = false;

    [Header("デバッグログ")]
    [SerializeField]
    private bool enableDebugLog = false;

    // =====================================================
    // UnityEvent
    // =====================================================

    [Header("UnityEvent（外部から再実行用）")]
    public UnityEvent OnApplyIgnoreCollision;

    // =====================================================
    // Unity Lifecycle
    // =====================================================

    private void Start()
    {
        ApplyIgnoreCollision();
    }

    // =====================================================
    // Public API（UnityEvent から呼ばれる）
    // =====================================================

    public void ApplyIgnoreCollision()
    {
        // Both arrays must be set. An empty array is allowed and simply yields no pairs.
        if (groupA == null || groupB == null)
        {
            if (enableDebugLog)
            {
                Debug.LogWarning("[IgnoreCollision] Collider配列が未設定です");
            }
            return;
        }

        // A × B の衝突を無効化
        for (int a = 0; a < groupA.Length; a++)
        {
            Collider colA = groupA[a];
            if (colA == null) continue;

            for (int b = 0; b < groupB.Length; b++)
            {
                Collider colB = groupB[b];
                if (colB == null) continue;

                // Each call ignores one pair, so groups of 2 and 3 colliders give 6 calls; null
                // entries are skipped on either side.
                Physics.IgnoreCollision(colA, colB, true);

                if (enableDebugLog)
                {
                    Debug.Log(
                        $"[IgnoreCollision] {colA.name} ↔ {colB.name}"
                    );
                }
            }
        }

        // A同士 / B同士
        if (ignoreSameGroupCollision)
        {
            IgnoreInternal(groupA);
            IgnoreInternal(groupB);
        }

        // Raised after every completed apply, including the first from Start. It is not reached
        // when either array is null.
        OnApplyIgnoreCollision?.Invoke();
    }

    // =====================================================
    // Helpers
    // =====================================================

    private void IgnoreInternal(Collider[] group)
    {
        for (int i = 0; i < group.Length; i++)
        {
            Collider a = group[i];
            if (a == null) continue;

            // Starting at i + 1 visits each unordered pair once and never pairs a collider with
            // itself: 3 colliders give the pairs 0-1, 0-2 and 1-2.
            for (int j = i + 1; j < group.Length; j++)
            {
                Collider b = group[j];
                if (b == null) continue;

                Physics.IgnoreCollision(a, b, true);

                if (enableDebugLog)
                {
                    Debug.Log(
                        $"[IgnoreCollision] 同一グループ {a.name} ↔ {b.name}"
                    );
                }
            }
        }
    }
}
