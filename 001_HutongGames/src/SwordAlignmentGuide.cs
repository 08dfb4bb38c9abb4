/*
 * While guiding is on, each physics step turns a Rigidbody toward the sheath anchor's rotation and
 * pulls it so a point at _tipOffset in its local frame moves toward the anchor's position.
 * SetGuideActive is the only switch, and there is no tolerance, so both corrections are applied on
 * every step however small the error.
 */
using UnityEngine;

/// <summary>
/// 鞘の入り口（Anchor）に対して剣を優しく誘導するガイダンス・コントローラー。
/// Rigidbodyの物理挙動を阻害しないよう、滑らかな補間（Lerp/Slerp）でのみ動作します。
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class SwordAlignmentGuide : MonoBehaviour
{
    [Header("Adjustment Settings")]
    [SerializeField, Range(0f, 20f), Tooltip("剣先が穴を向く回転の強さ")] 
    private float _rotationSmoothness = 10f;

    [SerializeField, Range(0f, 20f), Tooltip("剣が穴の中心に寄る移動の強さ")] 
    private float _positionSmoothness = 5f;

    [Header("Sword Offset")]
    [SerializeField, Tooltip("剣の中心から『先端』までの距離（例: Z方向に0.3）")] 
    private Vector3 _tipOffset = new Vector3(0, 0, 0.3f);

    [Header("Target Anchor")]
    [SerializeField, Tooltip("鞘の入り口に配置した空のGameObjectを指定")] 
    private Transform _sheathEntryAnchor;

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

        // Only a warning, because the anchor may be assigned later and FixedUpdate simply skips
        // while it is null.
        if (_sheathEntryAnchor == null)
        {
            Debug.LogWarning($"[{name}] Sheath Entry Anchor is not set.");
        }
    }

    /// <summary>
    /// 外部スクリプトからアライメントのオン/オフを制御
    /// </summary>
    public void SetGuideActive(bool active) => _isGuiding = active;

    private void FixedUpdate()
    {
        if (!_isGuiding || _sheathEntryAnchor == null) return;

        // 剣の先端位置の計算
        Vector3 currentTipPos = _rb.position + (_rb.rotation * _tipOffset);

        // アンカーの座標系を取得
        Vector3 targetPos = _sheathEntryAnchor.position;
        Quaternion targetRot = _sheathEntryAnchor.rotation;

        // --- 1. 向き補正（剣先を穴に向ける） ---
        // 現在の向きから、ターゲットの向きへ滑らかに回転
        _rb.MoveRotation(Quaternion.Slerp(_rb.rotation, targetRot, Time.fixedDeltaTime * _rotationSmoothness));

        // --- 2. 位置補正（剣先を穴の中心へ寄せる） ---
        // 剣先が穴の座標に、リジッドボディを介してゆっくり引き寄せられるベクトルを計算
        Vector3 posError = targetPos - currentTipPos;
        // Shifts the body by the tip's error times fixedDeltaTime × _positionSmoothness, e.g. 0.02
        // × 5 = 0.1 of the gap per step.
        _rb.MovePosition(_rb.position + posError * (Time.fixedDeltaTime * _positionSmoothness));
    }
}
