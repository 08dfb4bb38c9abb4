/*
 * Overrides the SphereCollider size on this object and can switch off any component whose type is
 * named GrabbablePose. All tuning happens once in Start, which follows every Awake, so a sphere
 * added by the bone grabber's auto setup is already present and has its radius replaced by this
 * one.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// AutoHandの掴み判定を「球体の見た目（カプセルライド等）」に最適化するチューニング補助スクリプト。
///
/// Driver側と組み合わせて、全方位からスムーズに掴めるようにするためのクラス。
/// 行われる主なチューニング内容は以下の通りです：
/// 
/// SphereCollider の半径を視覚モデルに一致するように固定。
/// もし既存の GrabbablePose が残留していた場合、向きに依存した操作感の悪化を防ぐために　enabled = false で無効化。
/// 
/// ※ Driver側で自動生成されたコライダ等を上書きして競合を避けます。
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(10010)] // Driver(10000) より後に動作させる
public class AutoHandSphereGrabTuner : MonoBehaviour
{
    [Header("■ Collider Tuning")]
    [Tooltip("スフィアの見た目に合わせた正しい半径（メートル）")]
    [SerializeField][Range(0.01f, 1.0f)] private float _targetRadius = 0.5f;
    [Tooltip("メッシュと重心がずれている場合の位置補正")]
    [SerializeField] private Vector3 _targetCenter = Vector3.zero;

    [Header("■ Pose Configuration")]
    [Tooltip("全方位から自由に掴めるよう、既存のポーズ設定を強制的に無効化するか")]
    [SerializeField] private bool _disableGrabbablePose = true;

    private SphereCollider _sphereCollider;
    private readonly List<Behaviour> _behavioursCache = new List<Behaviour>(8); // アロケーション抑制

    private void Start()
    {
        ApplyTunings();
    }

    private void ApplyTunings()
    {
        // 球体コライダのグリップ感チューニング
        if (TryGetComponent(out _sphereCollider))
        {
            _sphereCollider.radius = _targetRadius;
            _sphereCollider.center = _targetCenter;
        }
        else
        {
            Debug.LogWarning("[AutoHandSphereGrabTuner] SphereCollider が見つかりません。Driver側の自動生成設定を確認してください。", this);
        }

        // 既存の GrabbablePose を検索して必要に応じて無効化
        if (_disableGrabbablePose)
        {
            // ゲームオブジェクト上の Behaviour のみを拾い、GetTypeのallocを抑える
            GetComponents(_behavioursCache);
            for (int i = 0; i < _behavioursCache.Count; i++)
            {
                var b = _behavioursCache[i];
                // Matches the exact runtime type name, so derived types with another name stay
                // enabled, and no compile-time reference to that type is needed.
                if (b != null && b.GetType().Name == "GrabbablePose")
                {
                    b.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// ランタイムで半径を動的に変更したい場合のAPI
    /// </summary>
    public void UpdateColliderRadius(float newRadius)
    {
        // Called before Start, the value is only stored and then applied when Start runs; if Start
        // found no sphere, the collider is never changed.
        _targetRadius = newRadius;
        if (_sphereCollider != null)
        {
            _sphereCollider.radius = _targetRadius;
        }
    }
}
