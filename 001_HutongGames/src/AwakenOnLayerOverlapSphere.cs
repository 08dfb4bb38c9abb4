/*
 * Collects colliders within detectionRadius of a center transform on each physics step and adds
 * awaken points to a BrushLevelCoordinator3Way. Every collider absent on the previous step gets
 * addOnEnter. While anything overlaps, addPerSecond×fixedDeltaTime is added, either once or once
 * per contact. There is no arming, cooldown or event; _previous and _current carry the contact set
 * between steps.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class AwakenOnLayerOverlapSphere : MonoBehaviour
{
    [Header("参照")]
    [SerializeField] private BrushLevelCoordinator3Way coordinator;

    [Header("中心（未指定なら this.transform）")]
    public Transform centerOverride;

    [Header("検出設定（Accumulator互換の命名）")]
    [Min(0f)] public float detectionRadius = 0.05f;
    public LayerMask targetLayer = ~0;
    [Tooltip("同フレームで複数相手に触れても1回分だけ（OFFで相手数でスケール）")]
    public bool oncePerFrameWhileTouching = true;

    [Header("加算設定（0..100スケール）")]
    [Tooltip("接触開始時に一度だけ加算する量")]
    public float addOnEnter = 0f;
    [Tooltip("接触している間、毎秒加算する量")]
    public float addPerSecond = 0f;

    [Header("パフォーマンス")]
    [Range(4, 128)]
    public int maxColliders = 16;

    // 前回・今回フレームの接触集合（OverlapSphereNonAlloc の戻り配列をそのまま使わない）
    private readonly HashSet<Collider> _previous = new HashSet<Collider>();
    private readonly HashSet<Collider> _current  = new HashSet<Collider>();
    private Collider[] _hits;

    void Awake()
    {
        if (maxColliders < 1) maxColliders = 1;
        // The buffer is sized once here, so later inspector changes to maxColliders have no effect
        // at runtime.
        _hits = new Collider[maxColliders];
    }

    private Transform CenterT => centerOverride ? centerOverride : transform;

    void Reset()
    {
        if (!coordinator) coordinator = FindObjectOfType<BrushLevelCoordinator3Way>();
    }

    void FixedUpdate()
    {
        // A zero radius disables detection entirely, and so does a missing coordinator.
        if (!coordinator || detectionRadius <= 0f) return;

        int hitCount = Physics.OverlapSphereNonAlloc(CenterT.position, detectionRadius, _hits, targetLayer);

        _current.Clear();
        for (int i = 0; i < hitCount; i++)
        {
            var c = _hits[i];
            if (!c) continue;
            // Only a collider on the center transform itself is excluded. Colliders elsewhere on
            // the same object hierarchy still count.
            if (c.transform == CenterT) continue; // 自身除外
            _current.Add(c);
        }

        // ---- Enter（新規に触れた相手ごと） ----
        if (addOnEnter > 0f)
        {
            // Each newly touching collider triggers its own Enter, so two new contacts in one step
            // add 2×addOnEnter.
            foreach (var c in _current)
            {
                if (!_previous.Contains(c))
                {
                    ApplyDelta(addOnEnter);
                }
            }
        }

        // ---- Stay（1回 か 接触数×）----
        if (addPerSecond > 0f)
        {
            // For example, addPerSecond 5, a step of 0.02 and 4 contacts with the flag off gives
            // 5×0.02×4 = 0.4.
            int baseScale = oncePerFrameWhileTouching ? (_current.Count > 0 ? 1 : 0) : _current.Count;
            if (baseScale > 0)
            {
                float delta = addPerSecond * Time.fixedDeltaTime * baseScale;
                ApplyDelta(delta);
            }
        }

        // 次フレームのために集合を更新
        _previous.Clear();
        foreach (var c in _current) _previous.Add(c);
    }

    // ---------- Apply ----------
    private void ApplyDelta(float delta)
    {
        coordinator.AddAwakenDirect(delta);
    }
}
