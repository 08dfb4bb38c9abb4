/*
 * Blends a FinalIK FullBodyBipedIK effector onto targetAnchor while a handshake is active and back
 * off when it ends. InitiateHandshake and ReleaseHandshake only flip _isHandshaking and raise the
 * matching UnityEvent once per change. Update then moves a shared weight toward 1 or 0 and writes
 * it to the effector. Awake disables the component when the IK, the anchor or the effector is
 * missing, so Update never runs against a null effector.
 */
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// HandshakeSystem
/// VR・インタラクティブなデモにおける「握手」モーションを実現するクラスです。
/// 状態（Idle / Handshaking）を管理し、滑らかなウェイト補間を行います。
/// </summary>
[RequireComponent(typeof(FullBodyBipedIK))]
public class HandshakeSystem : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    [Tooltip("握手対象（プレイヤーの手など）")]
    private Transform targetAnchor;

    [Header("IK Settings")]
    [SerializeField]
    private FullBodyBipedEffector effectorType = FullBodyBipedEffector.RightHand;

    /// <summary>
    /// Weight change per second. At 5 with a 0.02 s frame the weight moves 0.1 per frame, so a full
    /// blend takes 10 frames (0.2 s).
    /// </summary>
    [SerializeField, Range(0f, 20f)]
    private float transitionSpeed = 5f;

    [Header("Events")]
    public UnityEvent OnHandshakeStarted;
    public UnityEvent OnHandshakeEnded;

    // --- Internal State ---
    private FullBodyBipedIK _ik;
    private IKEffector _effector;

    // 現在のウェイトとターゲット状態
    private float _currentWeight = 0f;
    private bool _isHandshaking = false;

    private void Awake()
    {
        if (!TryGetComponent(out _ik))
        {
            Debug.LogError($"[{name}] FullBodyBipedIK component is missing.");
            enabled = false;
            return;
        }

        if (targetAnchor == null)
        {
            Debug.LogError($"[{name}] TargetAnchor is not assigned.");
            enabled = false;
            return;
        }

        _effector = _ik.solver.GetEffector(effectorType);
        if (_effector == null)
        {
            Debug.LogError($"[{name}] Specified Effector ({effectorType}) not found in FBBIK Solver.");
            enabled = false;
        }
    }

    private void OnDisable()
    {
        // 無効化された場合でもクリーンな状態を保つ
        _isHandshaking = false;
        if (_effector != null)
        {
            _effector.positionWeight = 0f;
            _effector.rotationWeight = 0f;
        }
    }

    private void Update()
    {
        // 1. マシンの状態（State Machine）の更新: ターゲットウェイトの決定
        float targetWeight = _isHandshaking ? 1f : 0f;

        // 2. 滑らかな補間（MoveTowardsによる遷移）
        if (Mathf.Abs(_currentWeight - targetWeight) > Mathf.Epsilon)
        {
            // Weights are written only while they still differ from the target, so once settled
            // this component stops overwriting effector weights.
            _currentWeight = Mathf.MoveTowards(_currentWeight, targetWeight, transitionSpeed * Time.deltaTime);

            // FBBIkにウェイトを適用
            _effector.positionWeight = _currentWeight;
            _effector.rotationWeight = _currentWeight;
        }

        // 3. ターゲット位置の常時追従（ウェイトが0より大きい場合）
        // FBBIkのDefaultUpdate（LateUpdate）内で適用されるように、ここで位置を渡しておく
        if (_isHandshaking && _currentWeight > 0f)
        {
            // Position and rotation follow the anchor only while handshaking. During the fade-out
            // the effector keeps its last anchor pose while the weight falls to 0.
            _effector.position = targetAnchor.position;
            _effector.rotation = targetAnchor.rotation;
        }
    }

    /// <summary>
    /// 掴み判定システムから呼び出される握手開始用メソッド。
    /// </summary>
    public void InitiateHandshake()
    {
        if (_isHandshaking) return;
        _isHandshaking = true;
        OnHandshakeStarted?.Invoke();
    }

    /// <summary>
    /// 手を離した（掴みが解除された）際に呼び出されるメソッド。
    /// </summary>
    public void ReleaseHandshake()
    {
        if (!_isHandshaking) return;
        _isHandshaking = false;
        OnHandshakeEnded?.Invoke();
    }
}
