/*
 * Makes this object's collider stop colliding with anything outside a set of target objects and
 * layers: when a collision or trigger enter comes from a non-target while IgnoreOthersPhysically
 * is set, the pair is passed to Physics.IgnoreCollision. ApplyFilter swaps in new settings and
 * turns collision back on with each listed target object's collider.
 */
using UnityEngine;

/// <summary>
/// このオブジェクトのColliderからみて
/// 外部のColliderが逸れる（重ならない）ように制御するスクリプト。
/// 「接触」を別の何かが判定するのではなく、
/// 「逸れる側」は自分自身。
/// </summary>
[DisallowMultipleComponent]
public class CollisionFilter : MonoBehaviour
{
    [System.Serializable]
    public struct FilterSettings
    {
        [Tooltip("干渉を許可する対象のゲームオブジェクト")]
        public GameObject[] TargetObjects;

        [Tooltip("干渉を許可する対象のレイヤー")]
        public LayerMask TargetLayer;

        [Tooltip("非対象オブジェクトとの接触を物理的に無視するかどうか")]
        public bool IgnoreOthersPhysically;
    }

    [Header("Optimization Settings")]
    [SerializeField] private FilterSettings _settings;

    private Collider _myCollider;

    private void Awake()
    {
        if (!TryGetComponent(out _myCollider))
        {
            Debug.LogError($"[CollisionFilter] Collider not found on {gameObject.name}");
            enabled = false;
            return;
        }
    }

    public void ApplyFilter(FilterSettings newSettings)
    {
        _settings = newSettings;
        RefreshCollisionStates();
    }

    private void RefreshCollisionStates()
    {
        // Nothing is re-enabled when IgnoreOthersPhysically is off, since no pairs were ignored in
        // that mode.
        if (!_settings.IgnoreOthersPhysically) return;

        if (_settings.TargetObjects == null)
        {
            return;
        }

        foreach (var target in _settings.TargetObjects)
        {
            if (target != null && target.TryGetComponent<Collider>(out var col))
            {
                // Only the first Collider on each target object is found, not colliders on its
                // children.
                Physics.IgnoreCollision(_myCollider, col, false);
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // This runs on the enter event, so the first contact with a non-target has already
        // happened; only later contacts between the pair are ignored.
        ProcessCollision(collision.gameObject, collision.collider);
    }

    private void OnTriggerEnter(Collider other)
    {
        ProcessCollision(other.gameObject, other);
    }

    private void ProcessCollision(GameObject otherGo, Collider otherCol)
    {
        if (_settings.IgnoreOthersPhysically && !IsTarget(otherGo))
        {
            // 物理的な反発は行わず、コライダー同士の干渉のみを無視
            Physics.IgnoreCollision(_myCollider, otherCol, true);
        }
    }

    private bool IsTarget(GameObject go)
    {
        // For layer 8 this tests bit 256 of the mask; a match on the layer or on the object list
        // is enough.
        if (((1 << go.layer) & _settings.TargetLayer) != 0) return true;

        if (_settings.TargetObjects != null)
        {
            for (int i = 0; i < _settings.TargetObjects.Length; i++)
            {
                if (_settings.TargetObjects[i] == go) return true;
            }
        }
        return false;
    }
}
