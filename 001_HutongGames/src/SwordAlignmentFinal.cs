/*
 * While guiding is on, steers a Rigidbody so that a point at _tipOffset in its local frame moves
 * onto a sheath-entry anchor and its rotation matches the anchor's rotation. SetGuideActive is the
 * switch, optionally thrown in Start, and FixedUpdate corrects position then rotation each physics
 * step, each skipped once its error is inside a small tolerance so the sword stops adjusting
 * instead of jittering.
 */
using UnityEngine;

/// <summary>
/// 鞘の入り口（Anchor）に対して剣を全行程で安定して誘導し続けるコントローラー。
/// 再利用を想定し、ターゲットの動的変更とギャップの補正をサポートします。
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class SwordAlignmentFinal : MonoBehaviour
{
    [Header("Stability Settings")]
    [SerializeField, Range(0f, 30f)] 
    private float _lerpSpeed = 15.0f;
    
    [SerializeField, Range(0f, 0.05f), Tooltip("微小なズレ（メートル）を無視して震えを防止")] 
    private float _deadZone = 0.002f;

    [Header("Target")]
    [SerializeField, Tooltip("鞘の入り口に配置した空のGameObject（Anchor）を指定")] 
    private Transform _sheathEntryAnchor;

    [Header("Sword Tip Offset")]
    [SerializeField, Tooltip("剣の重心から先端（Tip）までのローカル距離")] 
    private Vector3 _tipOffset = new Vector3(0, 0, 0.3f);

    [Header("Start Settings")]
    [SerializeField, Tooltip("チェックを入れると、開始時に自動でガイドが有効になります")]
    private bool _autoStartGuide;

    private Rigidbody _rb;
    private bool _isGuiding;

    private void Awake()
    {
        if (!TryGetComponent(out _rb))
        {
            Debug.LogError($"[{name}] Rigidbody missing.");
            enabled = false;
            return;
        }
        // Set here so every instance gets interpolated rendering between physics steps and
        // continuous collision detection, whatever the Inspector had.
        _rb.interpolation = RigidbodyInterpolation.Interpolate;
        _rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
    }

    private void Start()
    {
        // Inspectorのチェックに基づいて初期状態をセットする
        if (_autoStartGuide) SetGuideActive(true);
    }

    /// <summary>
    /// 外部スクリプトからアライメントのオン/オフを制御
    /// </summary>
    public void SetGuideActive(bool active) => _isGuiding = active;

    private void FixedUpdate()
    {
        if (!_isGuiding || _sheathEntryAnchor == null) return;

        // 鞘とアンカーの座標系を取得
        Vector3 anchorPos = _sheathEntryAnchor.position;
        Quaternion anchorRot = _sheathEntryAnchor.rotation;

        // 剣の先端の現在位置
        Vector3 swordTipPos = _rb.position + _rb.rotation * _tipOffset;

        // 1. 引き寄せロジック (先端基準) ---------------------------------
        // 剣先とアンカーが離れている場合は、先に先端を入り口に合わせる
        if ((anchorPos - swordTipPos).sqrMagnitude > _deadZone * _deadZone)
        {
            Vector3 diff = anchorPos - swordTipPos;
            _rb.MovePosition(_rb.position + diff * (Time.fixedDeltaTime * _lerpSpeed));
        }

        // 2. 向き補正ロジック ------------------------------------------------
        // 極端すぎる微小な揺れを抑えつつ、スムーズに向く
        if (Quaternion.Angle(_rb.rotation, anchorRot) > 0.5f)
        {
            _rb.MoveRotation(Quaternion.Slerp(_rb.rotation, anchorRot, Time.fixedDeltaTime * _lerpSpeed));
        }
    }
}
