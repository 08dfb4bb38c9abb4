/*
 * Raises the awaken value on a BrushLevelCoordinator3Way while colliders on the chosen layers
 * touch this object, through both trigger and collision callbacks. Enter and stay fill the
 * touching set and exit empties it. Update adds a per-second amount while the set is non-empty.
 */
using UnityEngine;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class AwakenOnLayerContact : MonoBehaviour
{
    [Header("参照")]
    [SerializeField] private BrushLevelCoordinator3Way coordinator;

    [Header("対象レイヤー（これに触れたら加算）")]
    [SerializeField] private LayerMask contactLayers = ~0;

    [Header("加算設定（0..100スケール）")]
    [Tooltip("接触開始時に一度だけ加算する量")]
    [SerializeField] private float addOnEnter = 0f;

    [Tooltip("接触している間、毎秒加算する量")]
    [SerializeField] private float addPerSecond = 0f;

    [Tooltip("同フレームに複数コライダーへ触れても1回分だけに抑える")]
    [SerializeField] private bool oncePerFrameWhileTouching = true;

    /// <summary>
    /// Colliders counted as touching; entries are added on enter or stay and removed on exit or once destroyed.
    /// </summary>
    private readonly HashSet<Collider> touching = new HashSet<Collider>();

    private void Reset()
    {
        if (!coordinator) coordinator = FindObjectOfType<BrushLevelCoordinator3Way>();
    }

    private void Update()
    {
        if (!coordinator) return;

        // Drops entries whose collider has been destroyed, so they no longer count toward the
        // per-second amount.
        touching.RemoveWhere(c => !c);

        if (addPerSecond > 0f && touching.Count > 0)
        {
            // For example, addPerSecond 10 at 0.02 s per frame adds 0.2; with three touching
            // colliders and oncePerFrameWhileTouching off it adds 0.6.
            float delta = addPerSecond * Time.deltaTime;
            if (!oncePerFrameWhileTouching)
                delta *= touching.Count;

            coordinator.AddAwakenDirect(delta);
        }
    }

    // Collider (trigger) 経由
    private void OnTriggerEnter(Collider other) => TryEnter(other);
    private void OnTriggerExit(Collider other) => TryExit(other);
    private void OnTriggerStay(Collider other) => TryStay(other);

    // 非Trigger衝突も対応
    private void OnCollisionEnter(Collision other) => TryEnter(other.collider);
    private void OnCollisionExit(Collision other) => TryExit(other.collider);
    private void OnCollisionStay(Collision other) => TryStay(other.collider);

    private void TryEnter(Collider other)
    {
        if (!IsInLayerMask(other.gameObject.layer)) return;
        // HashSet.Add returns false for a collider already tracked, so the enter amount is given
        // once per collider until it exits; a collider first tracked through a stay callback gets
        // no enter amount.
        if (touching.Add(other) && addOnEnter > 0f)
        {
            coordinator.AddAwakenDirect(addOnEnter);
        }
    }

    private void TryExit(Collider other)
    {
        touching.Remove(other);
    }

    private void TryStay(Collider other)
    {
        if (!IsInLayerMask(other.gameObject.layer)) return;
        touching.Add(other);
    }

    private bool IsInLayerMask(int layer)
    {
        return (contactLayers.value & (1 << layer)) != 0;
    }
}
