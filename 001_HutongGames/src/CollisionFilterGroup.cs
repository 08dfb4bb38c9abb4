/*
 * Sets which colliders this object's collider may touch, applied at Start and again whenever
 * UpdateTargetList supplies new settings. With ignoreAllOthers, every collider found in the scene
 * at that moment is ignored except this one and the listed ones; otherwise the listed pairs are
 * only switched back to colliding.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object; // 名前解決の誤検出を防ぐ明示的な指定を保持

[RequireComponent(typeof(Collider))]
public class CollisionFilterGroup : MonoBehaviour
{
    [System.Serializable]
    public struct FilterSettings
    {
        [Tooltip("接触を許可するコライダーのリスト")]
        public List<Collider> targetColliders;

        [Tooltip("trueの場合、実行時にリスト外の全衝突を無効化します")]
        public bool ignoreAllOthers;
    }

    [Header("Settings")]
    [SerializeField] private FilterSettings settings;

    private Collider _thisCollider;

    private void Awake()
    {
        // 自身のコライダーを事前に取得しキャッシュ化
        if (!TryGetComponent(out _thisCollider))
        {
            Debug.LogError($"[{name}] Collider not found.");
            enabled = false;
            return;
        }

        if (settings.targetColliders == null)
        {
            // An empty list keeps Contains and Count in ApplyCollisionFilters from failing when
            // nothing was assigned.
            settings.targetColliders = new List<Collider>();
        }
    }

    private void Start()
    {
        ApplyCollisionFilters();
    }

    /// <summary>
    /// コライダー間の衝突設定を適用
    /// </summary>
    public void ApplyCollisionFilters()
    {
        if (settings.ignoreAllOthers)
        {
            // Covers only colliders that exist when this runs, and by default skips inactive
            // objects; colliders added later are not ignored until this is called again.
            var allColliders = FindObjectsByType<Collider>(FindObjectsSortMode.None);

            foreach (var otherCol in allColliders)
            {
                // Listed colliders are set back to colliding, so a call after a list change
                // restores pairs that an earlier call ignored.
                if (otherCol == _thisCollider || settings.targetColliders.Contains(otherCol))
                {
                    Physics.IgnoreCollision(_thisCollider, otherCol, false);
                }
                else
                {
                    Physics.IgnoreCollision(_thisCollider, otherCol, true);
                }
            }
        }
        else
        {
            for (int i = 0; i < settings.targetColliders.Count; i++)
            {
                if (settings.targetColliders[i] != null)
                {
                    Physics.IgnoreCollision(_thisCollider, settings.targetColliders[i], false);
                }
            }
        }
    }

    /// <summary>
    /// ランタイムでのフィルタ設定更新
    /// </summary>
    public void UpdateTargetList(FilterSettings newSettings)
    {
        settings = newSettings;
        // Replaced settings may carry a null list, which is reset to empty before the filters are
        // applied.
        if (settings.targetColliders == null)
        {
            settings.targetColliders = new List<Collider>();
        }
        ApplyCollisionFilters();
    }
}
