/*
 * Pins one hand of an avatar's FullBodyBipedIK to a tracked VR hand transform, and lets it go
 * again. EngageLock stores the target, raises the chosen hand effector's weights toward the lock
 * values, and lowers the pin weight of up to four same-side PuppetMaster arm or hand muscles.
 * OnFBBIKPreUpdate is hooked into the solver's pre-update. Each frame it eases the weights, clamps
 * the target to the shoulder-based reach cached in Awake, and smooths the effector toward it.
 * ReleaseLock restores the pins at once and fades the weights to zero before FinishRelease clears
 * the target and raises OnLockReleased; ForceRelease does all of this in one step.
 */
using UnityEngine;
using UnityEngine.Events;
using RootMotion.FinalIK;
using RootMotion.Dynamics;

/// <summary>
/// VR HandshakeGrabZone から起動される「相手の手首ロック」コントローラ。
///
/// 役割:
///   1. ロック中は FBBIK の指定した hand effector が VR手の位置/回転を追従する
///   2. 目標が腕リーチを超える分は自動で clamp され、肩から届く最大位置に固定される
///   3. PuppetMaster 使用時は手系 muscle の pinWeight を下げて、アニメーションに
///      引き戻されないようにする
///   4. ロック解除時は weight を滑らかに 0 に戻し、PuppetMaster pinWeight も復帰
///
/// 使い方:
///   - HandshakeLockController を相手アバターの Root 付近に 1 個配置
///   - Inspector で FBBIK/PuppetMaster を設定、handSide を選択
///   - HandshakeGrabZone Inspector の Lock Controller に紐付ける
/// </summary>
[AddComponentMenu("Handshake/Handshake Lock Controller")]
public class HandshakeLockController : MonoBehaviour
{
    public enum HandSide { Left, Right }

    [Header("=== 必須参照 ===")]
    [Tooltip("アバターの FullBodyBipedIK コンポーネント")]
    public FullBodyBipedIK fbbik;

    /// <summary>
    /// Chooses which side's effector, arm chain and PuppetMaster muscles get cached; a change at
    /// runtime takes effect only after RecalculateArmReach.
    /// </summary>
    [Tooltip("どちらの手をロックするか")]
    public HandSide handSide = HandSide.Right;

    [Header("=== PuppetMaster (任意) ===")]
    [Tooltip("アバターの PuppetMaster。未設定でも FinalIK だけで動作します")]
    public PuppetMaster puppetMaster;

    /// <summary>
    /// When set, this replaces only the reach origin and the start of the upper-arm measurement;
    /// the forearm and hand bones still come from the FBBIK arm chain.
    /// </summary>
    [Tooltip("リーチ制限の計算基点。未設定なら FBBIK の UpperArm ボーンを自動取得")]
    public Transform shoulderOverride;

    /// <summary>
    /// Example: an upper arm of 0.30 and a forearm of 0.25 with a multiplier of 0.95 give a reach
    /// of (0.30 + 0.25) × 0.95 = 0.5225. The value is read only when CacheArmReach runs.
    /// </summary>
    [Header("=== リーチ制限 ===")]
    [Tooltip("腕の最大伸び距離の倍率 (1.0 = ボーン長そのまま)。少し余裕を持たせたい場合は 0.95 程度に")]
    [Range(0.5f, 1.1f)]
    public float reachMultiplier = 0.95f;

    /// <summary>
    /// These are the targets the effector weights ease toward while locked, not values applied at
    /// once. They are copied into the targets only in EngageLock, so edits during a lock apply from
    /// the next engage.
    /// </summary>
    [Header("=== エフェクター設定 ===")]
    [Tooltip("ロック中の hand effector positionWeight")]
    [Range(0f, 1f)]
    public float lockPositionWeight = 1f;

    [Tooltip("ロック中の hand effector rotationWeight")]
    [Range(0f, 1f)]
    public float lockRotationWeight = 0.8f;

    /// <summary>
    /// Written to every cached muscle in LowerPuppetMasterPinWeights; the previous pin weights are
    /// saved at that moment and written back on release.
    /// </summary>
    [Header("=== PuppetMaster 設定 ===")]
    [Tooltip("ロック中に手/腕の muscle.props.pinWeight をこの値に下げる (0 = 完全にIK優先)")]
    [Range(0f, 1f)]
    public float lockedPinWeight = 0.1f;

    /// <summary>
    /// Both speeds are weight units per second for Mathf.MoveTowards. At 8, a weight goes from 0 to
    /// 1 in 0.125 s on engage; at 5, it falls from 1 to 0 in 0.2 s on release.
    /// </summary>
    [Header("=== スムーズ補間 ===")]
    [Tooltip("ロック開始時の effector weight 補間速度")]
    public float engageSpeed = 8f;

    [Tooltip("ロック解除時の effector weight 補間速度")]
    public float releaseSpeed = 5f;

    /// <summary>
    /// Used as an exponential rate, 1 − e^(−followSpeed·dt). At 20 and 60 fps, each frame closes
    /// about 28% of the remaining gap, so convergence over time does not depend on frame rate.
    /// </summary>
    [Header("=== IK ターゲット追従 ===")]
    [Tooltip("VR手位置への追従の補間速度 (高いほど即座に追従)")]
    public float followSpeed = 20f;

    [Header("=== デバッグ ===")]
    public bool enableDebugLog = false;
    public bool drawGizmos = true;

    /// <summary>
    /// OnLockEngaged fires at the end of a successful EngageLock. OnLockReleased fires only when
    /// the fade has finished or on ForceRelease, not when ReleaseLock starts.
    /// </summary>
    [Header("=== UnityEvents ===")]
    public UnityEvent OnLockEngaged;
    public UnityEvent OnLockReleased;

    // ============================================================
    // State
    // ============================================================
    private bool _isLocked = false;
    /// <summary>
    /// This flag and _isLocked are never both true, which gives three states: idle, locked
    /// (following the VR hand) and releasing (weights fading to zero with no following).
    /// </summary>
    private bool _isReleasing = false;
    public bool IsLocked => _isLocked;

    /// <summary>
    /// Set by EngageLock and cleared when the release completes; it is the only source of the
    /// follow position and rotation.
    /// </summary>
    private Transform _vrHandTarget;
    private IKEffector _handEffector;
    private Transform _shoulderBone;
    private Transform _forearmBone;   // lowerArm
    private Transform _handBone;

    /// <summary>
    /// Straight-line limit from shoulder to hand, cached by CacheArmReach; it is 1 when any arm
    /// bone is missing.
    /// </summary>
    private float _maxArmReach;

    // PuppetMaster 手系 muscle のキャッシュ
    private int[] _armMuscleIndexes;
    /// <summary>
    /// _armMuscleIndexes holds indexes into puppetMaster.muscles, and _originalPinWeights holds the
    /// matching saved pin weights; only the first _armMuscleCount entries are valid.
    /// </summary>
    private int _armMuscleCount;
    private float[] _originalPinWeights;

    // スムーズ遷移用
    private float _currentPosWeight;
    /// <summary>
    /// The current values are what was last written to the effector. The targets are where
    /// MoveTowards heads: the lock weights while engaged, zero while releasing.
    /// </summary>
    private float _currentRotWeight;
    private float _targetPosWeight;
    private float _targetRotWeight;

    // clamp 後のターゲット位置
    private Vector3 _clampedPosition;
    /// <summary>
    /// Recomputed by UpdateClampedTarget on each locked frame; the effector is smoothed toward
    /// these values rather than set to them.
    /// </summary>
    private Quaternion _clampedRotation;

    // ============================================================
    // Lifecycle
    // ============================================================
    private void Awake()
    {
        // Order matters here: CacheArmReach needs the arm bones found by CacheFBBIK. Because Awake
        // runs before OnEnable, an FBBIK found among the parents is already assigned when OnEnable
        // subscribes.
        CacheFBBIK();
        CacheArmReach();
        CachePuppetMasterMuscles();
    }

    private void OnEnable()
    {
        if (fbbik != null)
        {
            // OnPreUpdate runs before the solver on each update, so the weights and pose written
            // in the handler are used by that same solve.
            fbbik.solver.OnPreUpdate += OnFBBIKPreUpdate;
        }
    }

    private void OnDisable()
    {
        if (fbbik != null)
        {
            fbbik.solver.OnPreUpdate -= OnFBBIKPreUpdate;
        }

        // With the handler already unsubscribed, a fade could no longer progress, so a lock or
        // release that is still active is ended at once instead.
        if (_isLocked || _isReleasing)
        {
            ForceRelease();
        }
    }

    private void OnFBBIKPreUpdate()
    {
        // Idle frames write nothing to the effector.
        if (!_isLocked && !_isReleasing) return;

        float dt = Time.deltaTime;
        // The speed follows the state: engageSpeed while locked, releaseSpeed while fading out.
        float speed = _isReleasing ? releaseSpeed : engageSpeed;

        // weight を MoveTowards で滑らかに遷移
        _currentPosWeight = Mathf.MoveTowards(_currentPosWeight, _targetPosWeight, speed * dt);
        _currentRotWeight = Mathf.MoveTowards(_currentRotWeight, _targetRotWeight, speed * dt);

        _handEffector.positionWeight = _currentPosWeight;
        _handEffector.rotationWeight = _currentRotWeight;

        // ===== ロック中はターゲットに追従 =====
        if (_isLocked && _vrHandTarget != null)
        {
            // Position and rotation share one blend factor (numbers under followSpeed). On the
            // first frame, following starts from the hand-bone pose set in EngageLock.
            UpdateClampedTarget();

            // 目標位置へ Lerp (followSpeed で補間)
            _handEffector.position = Vector3.Lerp(
                _handEffector.position, _clampedPosition, 1f - Mathf.Exp(-followSpeed * dt));
            _handEffector.rotation = Quaternion.Slerp(
                _handEffector.rotation, _clampedRotation, 1f - Mathf.Exp(-followSpeed * dt));
        }

        // 解除中: weight が 0 に到達したら完全解除
        if (_isReleasing && _currentPosWeight <= 0.001f && _currentRotWeight <= 0.001f)
        {
            FinishRelease();
        }
    }

    // ============================================================
    // Public API
    // ============================================================

    /// <summary>
    /// ハンドシェイクロック開始 (Autohand 版)。
    /// <paramref name="grab"/> は引数規約のため受け取るが本クラスでは未使用。
    /// </summary>
    public void EngageLock(Autohand.Hand hand, Autohand.Grabbable grab)
    {
        // A null hand is ignored without any warning, unlike in the Transform overload.
        if (hand != null)
        {
            EngageLock(hand.transform);
        }
    }

    /// <summary>
    /// ハンドシェイクロック開始 (Transform 版)。primary hand の transform を受け取る。
    /// </summary>
    [ContextMenu("Debug: Engage Lock (needs vrHandTarget set)")]
    public void EngageLock(Transform vrHandTransform)
    {
        if (vrHandTransform == null)
        {
            if (enableDebugLog) Debug.LogWarning("[HandshakeLock] EngageLock: vrHandTransform が null です", this);
            return;
        }

        // Only an active lock blocks a second engage. A call during a release is allowed and takes
        // over from it.
        if (_isLocked)
        {
            if (enableDebugLog) Debug.Log("[HandshakeLock] 既にロック中です", this);
            return;
        }

        // _handEffector stays null when CacheFBBIK found no FullBodyBipedIK, so the lock never
        // starts in that case.
        if (_handEffector == null)
        {
            if (enableDebugLog) Debug.LogError("[HandshakeLock] FBBIK hand effector が未設定です", this);
            return;
        }

        _vrHandTarget = vrHandTransform;

        // Clearing _isReleasing cancels any fade in progress, so FinishRelease will not fire for
        // it.
        _isLocked = true;
        _isReleasing = false;

        // 1. FinalIK 全体 weight + effector weight を引き上げ
        fbbik.solver.IKPositionWeight = 1f;
        // Starting from the effector's present weights rather than zero lets a re-engage during a
        // fade continue smoothly. For example, from 0.4 the position weight climbs to 1 in (1 −
        // 0.4) / 8 = 0.075 s.
        _currentPosWeight = _handEffector.positionWeight;
        _currentRotWeight = _handEffector.rotationWeight;
        _targetPosWeight = lockPositionWeight;
        _targetRotWeight = lockRotationWeight;

        // 2. effector の初期位置を現在の手首位置に揃える (ジャンプを防ぐ)
        _handEffector.position = _handBone != null ? _handBone.position : vrHandTransform.position;
        // Falls back to the VR hand pose only when the arm chain supplied no hand bone.
        _handEffector.rotation = _handBone != null ? _handBone.rotation : vrHandTransform.rotation;

        // 3. PuppetMaster muscle pinWeight を下げる
        LowerPuppetMasterPinWeights();

        if (enableDebugLog)
        {
            Debug.Log($"[HandshakeLock] ロック開始: {handSide} → {vrHandTransform.name}", this);
        }

        OnLockEngaged?.Invoke();
    }

    /// <summary>
    /// ハンドシェイクロック解除
    /// </summary>
    [ContextMenu("Debug: Release Lock")]
    public void ReleaseLock()
    {
        if (!_isLocked && !_isReleasing)
        {
            if (enableDebugLog) Debug.Log("[HandshakeLock] ロックされていません", this);
            return;
        }

        _isLocked = false;
        _isReleasing = true;
        _targetPosWeight = 0f;
        _targetRotWeight = 0f;

        // Unlike the effector weights, the pin weights return to their saved values immediately
        // instead of fading.
        RestorePuppetMasterPinWeights();

        if (enableDebugLog)
        {
            Debug.Log($"[HandshakeLock] ロック解除開始: {handSide}", this);
        }
    }

    /// <summary>
    /// 即座にロック解除 (Disable 時や緊急時)
    /// </summary>
    public void ForceRelease()
    {
        // Does nothing when idle, so a later OnDestroy after OnDisable does not raise
        // OnLockReleased a second time.
        if (!_isLocked && !_isReleasing) return;

        _isLocked = false;
        _isReleasing = false;
        _vrHandTarget = null;
        if (_handEffector != null)
        {
            _handEffector.positionWeight = 0f;
            _handEffector.rotationWeight = 0f;
        }
        _currentPosWeight = 0f;
        _currentRotWeight = 0f;

        RestorePuppetMasterPinWeights();

        if (enableDebugLog)
        {
            Debug.Log("[HandshakeLock] 強制解除", this);
        }
        OnLockReleased?.Invoke();
    }

    /// <summary>
    /// リーチ制限を再計算 (アバター差し替え時など)
    /// </summary>
    public void RecalculateArmReach()
    {
        // Reruns the Awake caching only; the OnPreUpdate subscription made in OnEnable is not
        // redone here.
        CacheFBBIK();
        CacheArmReach();
        CachePuppetMasterMuscles();
    }

    // ============================================================
    // Internal
    // ============================================================

    private void CacheFBBIK()
    {
        // Falls back to the nearest FullBodyBipedIK on this object or its parents, and stores it
        // in fbbik.
        if (fbbik == null)
        {
            // 親階層から検索
            fbbik = GetComponentInParent<FullBodyBipedIK>();
            if (fbbik == null)
            {
                Debug.LogError("[HandshakeLock] FullBodyBipedIK が見つかりません", this);
                return;
            }
        }

        var solver = fbbik.solver;
        // Nodes 0, 1 and 2 of the FinalIK arm chain are taken as upper arm, forearm and hand.
        if (handSide == HandSide.Right)
        {
            _handEffector = solver.rightHandEffector;
            _shoulderBone = shoulderOverride != null ? shoulderOverride : solver.rightArmChain.nodes[0].transform;
            _forearmBone = solver.rightArmChain.nodes[1].transform;
            _handBone = solver.rightArmChain.nodes[2].transform;
        }
        else
        {
            _handEffector = solver.leftHandEffector;
            _shoulderBone = shoulderOverride != null ? shoulderOverride : solver.leftArmChain.nodes[0].transform;
            _forearmBone = solver.leftArmChain.nodes[1].transform;
            _handBone = solver.leftArmChain.nodes[2].transform;
        }

        if (enableDebugLog)
        {
            Debug.Log($"[HandshakeLock] FBBIK cached: shoulder={_shoulderBone.name}, hand={_handBone.name}", this);
        }
    }

    private void CacheArmReach()
    {
        if (_shoulderBone == null || _forearmBone == null || _handBone == null)
        {
            _maxArmReach = 1f;
            return;
        }

        // The lengths are measured from the pose at call time. With shoulderOverride set, the
        // first segment runs from that transform to the forearm.
        float upperArmLength = Vector3.Distance(_shoulderBone.position, _forearmBone.position);
        float forearmLength = Vector3.Distance(_forearmBone.position, _handBone.position);
        _maxArmReach = (upperArmLength + forearmLength) * reachMultiplier;

        if (enableDebugLog)
        {
            Debug.Log($"[HandshakeLock] 腕リーチ: upper={upperArmLength:F3} fore={forearmLength:F3} max={_maxArmReach:F3}", this);
        }
    }

    private void UpdateClampedTarget()
    {
        Vector3 shoulderPos = _shoulderBone.position;
        Vector3 desiredPos = _vrHandTarget.position;

        Vector3 toTarget = desiredPos - shoulderPos;
        float distance = toTarget.magnitude;

        // Only targets beyond reach are moved; they are pulled along the shoulder-to-target line
        // to exactly _maxArmReach. With a reach of 0.5225 and a target 1.0 straight ahead of the
        // shoulder, the clamped point is 0.5225 ahead on the same line. The 0.001 check keeps the
        // division away from zero.
        if (distance > _maxArmReach && distance > 0.001f)
        {
            _clampedPosition = shoulderPos + (toTarget / distance) * _maxArmReach;
        }
        else
        {
            _clampedPosition = desiredPos;
        }

        // Rotation is taken from the VR hand as it is; only position is limited.
        _clampedRotation = _vrHandTarget.rotation;
    }

    private void CachePuppetMasterMuscles()
    {
        // Without a PuppetMaster, the existing cache and count are left as they are.
        if (puppetMaster == null) return;

        // 最大想定 = 片腕分の muscle 4 個
        if (_armMuscleIndexes == null || _armMuscleIndexes.Length < 4)
        {
            _armMuscleIndexes = new int[4];
            _originalPinWeights = new float[4];
        }
        _armMuscleCount = 0;

        Muscle[] muscles = puppetMaster.muscles;
        // Muscles are scanned in array order, and the first four that match are kept; any further
        // matches are ignored.
        for (int i = 0; i < muscles.Length && _armMuscleCount < 4; i++)
        {
            var group = muscles[i].props.group;
            if (group != Muscle.Group.Hand && group != Muscle.Group.Arm) continue;

            // 左右判別: target ボーン名に "right"/"Right" を含むかで判定
            bool isRight = IsRightSideMuscle(muscles[i]);
            bool wantRight = handSide == HandSide.Right;
            if (isRight != wantRight) continue;

            _armMuscleIndexes[_armMuscleCount] = i;
            // This first saved value is overwritten when the lock engages, so it stands only until
            // then.
            _originalPinWeights[_armMuscleCount] = muscles[i].props.pinWeight;
            _armMuscleCount++;
        }

        if (enableDebugLog)
        {
            Debug.Log($"[HandshakeLock] PM muscles cached: count={_armMuscleCount}", this);
        }
    }

    private bool IsRightSideMuscle(Muscle muscle)
    {
        if (muscle.target == null) return false;
        string name = muscle.target.name;
        // 大文字小文字無視で "right" を検索
        for (int i = 0; i <= name.Length - 5; i++)
        {
            if ((name[i] == 'R' || name[i] == 'r') &&
                (name[i+1] == 'i' || name[i+1] == 'I') &&
                (name[i+2] == 'g' || name[i+2] == 'G') &&
                (name[i+3] == 'h' || name[i+3] == 'H') &&
                (name[i+4] == 't' || name[i+4] == 'T'))
            {
                return true;
            }
        }
        return false;
    }

    private void LowerPuppetMasterPinWeights()
    {
        if (puppetMaster == null || _armMuscleCount == 0) return;

        Muscle[] muscles = puppetMaster.muscles;
        for (int i = 0; i < _armMuscleCount; i++)
        {
            int idx = _armMuscleIndexes[i];
            // Skips cached indexes that no longer fit if the muscle array has become shorter since
            // caching.
            if (idx < muscles.Length)
            {
                // Pin weights are re-read at each engage, so the restore brings back the values in
                // effect just before this lock.
                _originalPinWeights[i] = muscles[idx].props.pinWeight;
                muscles[idx].props.pinWeight = lockedPinWeight;
            }
        }

        if (enableDebugLog)
        {
            Debug.Log($"[HandshakeLock] PM pinWeight → {lockedPinWeight}", this);
        }
    }

    private void RestorePuppetMasterPinWeights()
    {
        if (puppetMaster == null || _armMuscleCount == 0) return;

        Muscle[] muscles = puppetMaster.muscles;
        for (int i = 0; i < _armMuscleCount; i++)
        {
            int idx = _armMuscleIndexes[i];
            if (idx < muscles.Length)
            {
                muscles[idx].props.pinWeight = _originalPinWeights[i];
            }
        }

        if (enableDebugLog)
        {
            Debug.Log($"[HandshakeLock] PM pinWeight 復帰", this);
        }
    }

    private void FinishRelease()
    {
        // Reached from OnFBBIKPreUpdate once both weights are zero. The pins were already restored
        // in ReleaseLock, so only the effector and the target are cleared here.
        _isReleasing = false;
        _vrHandTarget = null;

        _handEffector.positionWeight = 0f;
        _handEffector.rotationWeight = 0f;
        _currentPosWeight = 0f;
        _currentRotWeight = 0f;

        if (enableDebugLog)
        {
            Debug.Log($"[HandshakeLock] ロック解除完了", this);
        }

        OnLockReleased?.Invoke();
    }

    private void OnDestroy()
    {
        // OnDisable normally runs first and has already released, in which case this check makes
        // the call a no-op.
        if (_isLocked || _isReleasing)
        {
            ForceRelease();
        }
    }

    // ============================================================
    // Debug
    // ============================================================
    [ContextMenu("Diagnose FBBIK State")]
    public void Diagnose()
    {
        if (fbbik == null)
        {
            Debug.LogError("[HandshakeLock] FBBIK が null です", this);
            return;
        }

        var solver = fbbik.solver;
        var chain = handSide == HandSide.Right ? solver.rightArmChain : solver.leftArmChain;
        var effector = handSide == HandSide.Right ? solver.rightHandEffector : solver.leftHandEffector;

        string msg = $"[HandshakeLock Diagnose]\n" +
                     $"  fbbik enabled          : {fbbik.enabled}\n" +
                     $"  solver.IKPositionWeight: {solver.IKPositionWeight}\n" +
                     $"  handEffector.posWeight : {effector.positionWeight}\n" +
                     $"  handEffector.rotWeight : {effector.rotationWeight}\n" +
                     $"  handEffector.position  : {effector.position}\n" +
                     $"  chain.pull             : {chain.pull}\n" +
                     $"  chain.reach            : {chain.reach}\n" +
                     $"  chain nodes[0] (Upper) : {chain.nodes[0].transform?.name}\n" +
                     $"  chain nodes[1] (Fore)  : {chain.nodes[1].transform?.name}\n" +
                     $"  chain nodes[2] (Hand)  : {chain.nodes[2].transform?.name}\n" +
                     $"  _maxArmReach           : {_maxArmReach}\n" +
                     $"  _isLocked              : {_isLocked}\n" +
                     $"  _isReleasing           : {_isReleasing}\n" +
                     $"  _vrHandTarget          : {(_vrHandTarget != null ? _vrHandTarget.name : "null")}";

        Debug.Log(msg, this);
    }
}
