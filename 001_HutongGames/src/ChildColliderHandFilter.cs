/*
 * Keeps hands of the wrong type from colliding with this object: for each HandIdentity whose
 * handType differs from _permittedHand, it ignores collisions between this collider and every
 * collider under that hand, inactive ones included. Start applies this once, and calling
 * ApplyPhysicalFilter again covers hands that appear later.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class ChildColliderHandFilter : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField, Tooltip("このパーツを掴める手を指定します")]
    private HandIdentity.HandType _permittedHand = HandIdentity.HandType.Right;
    
    private Collider _myCollider;

    private void Awake()
    {
        // 自身のColliderを事前に取得しキャッシュ
        if (!TryGetComponent(out _myCollider)) 
        {
            // Disabling here also keeps Unity from calling Start, so the filter is not applied at
            // scene start without a collider.
            enabled = false;
            return;
        }
    }

    private void Start()
    {
        // シーン開始時にフィルタリングを一度適用
        ApplyPhysicalFilter();
    }

    /// <summary>
    /// 検索コストを考慮し、必要なタイミング（ON時等）で呼び出してください
    /// </summary>
    public void ApplyPhysicalFilter()
    {
        var identities = FindObjectsByType<HandIdentity>(FindObjectsSortMode.None);
        
        foreach (var identity in identities)
        {
            if (identity.handType != _permittedHand)
            {
                foreach (var col in identity.GetComponentsInChildren<Collider>(true))
                {
                    Physics.IgnoreCollision(_myCollider, col, true);
                }
            }
        }
    }
}
