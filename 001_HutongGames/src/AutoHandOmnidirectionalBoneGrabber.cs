/*
 * Drives a skinned-mesh bone from a grabbable physics proxy on this object. Awake records the
 * bone's starting pose and the proxy's pose relative to the bone's parent, and finds or optionally
 * adds the Rigidbody, collider and Grabbable. Grab and release events switch a held state:
 * grabbing swaps in grab-time physics values, while releasing restores them and may reset the
 * bone. Each LateUpdate either copies the proxy pose onto the bone while held, or puts the proxy
 * back beside the parent while released. FixedUpdate keeps a world-space joint anchor following
 * the parent and runs a short high-drag settle after each grab.
 */
using UnityEngine;
using Autohand;
using UnityEngine.Events;

/// <summary>
/// AutoHandのGrabbableで掴んだプロキシの位置・回転を、SkinnedMeshのボーンへ反映するスクリプト
/// ・Rigidbody / Collider / Grabbable が無い場合は自動生成（autoSetupComponents）
/// ・ConfigurableJoint のアンカーを親ボーンに追従させ、掴んだ瞬間にリミット内へ補正
/// ・掴み直後の数フレームはDragを強めて挙動を安定化
/// ・離したときにボーンを初期姿勢へ戻し、プロキシを初期位置へ再配置
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(10000)]
public class AutoHandOmnidirectionalBoneGrabber : MonoBehaviour
{
    [Header("■ Target Bone Settings")]
    [Tooltip("伸縮させたいSkinnedMeshのボーン")]
    [SerializeField] private Transform targetBone;
    [Tooltip("通常は空欄でOK。nullなら targetBone.parent を使用")]
    [SerializeField] private Transform targetBoneParentOverride;

    [Header("■ Extension Limits (LateUpdate)")]
    [SerializeField] private float maxDistanceFromParent;

    [Header("■ Axis Inversion")]
    [SerializeField] private bool invertPosX, invertPosY, invertPosZ;
    [SerializeField] private bool invertRotX;
    [SerializeField] private bool invertRotY;
    [SerializeField] private bool invertRotZ;

    [Header("■ Tracking Options")]
    [SerializeField] private bool applyPosition = true;
    [SerializeField] private bool applyRotation = true;

    [Header("■ Release Recovery")]
    [SerializeField] private bool resetBoneOnRelease = true;
    [SerializeField] private bool recenterProxyToInitialOnRelease = true;

    [Header("■ ConfigurableJoint Integration")]
    [SerializeField] private bool syncCJAnchorToBoneParent = true;
    [SerializeField] private bool alignWithinCJLimitOnGrab = true;

    [Header("■ Grab Stabilization")]
    [SerializeField] private int settleFixedFrames = 2;
    [SerializeField][Range(1f, 10f)] private float settleDragMultiplier = 3f;
    /// <summary>
    /// Applied on grab only when above zero; the earlier value is put back on the last release.
    /// </summary>
    [SerializeField] private float grabMaxDepenetrationVelocity = 2f;
    [SerializeField] private bool clearVelOnGrab = true;

    [Header("■ Physics (Rigidbody/Grabbable)")]
    [SerializeField] private bool autoSetupComponents = true;
    /// <summary>
    /// When true the body is kinematic while released and dynamic while held.
    /// </summary>
    [SerializeField] private bool useKinematicWhenReleased = true;
    [SerializeField] private float grabbedDrag = 2f;
    [SerializeField] private float grabbedAngularDrag = 2f;

    [Header("■ Auto Setup Options (Omni-Directional)")]
    [Tooltip("自動生成するコライダの半径。スフィアの見た目にぴったり合わせることで全方向から掴みやすくなります")]
    [SerializeField][Range(0.01f, 1f)] private float autoColliderRadius = 0.06f;
    [Tooltip("自動生成するコライダの中心位置")]
    [SerializeField] private Vector3 autoColliderCenter = Vector3.zero;

    [Header("■ UnityEvents")]
    public UnityEvent OnGrabStarted;
    public UnityEvent OnGrabEnded;
    public UnityEvent OnPoseAppliedLateUpdate;
    public UnityEvent OnResetBoneOnRelease;

    // ── 内部キャッシュ ──
    private Rigidbody _rb;
    private Grabbable _grabbable;
    private Collider _col;
    private ConfigurableJoint _cj;
    private Transform _boneParent;
    private bool _isGrabbed;
    private bool _initialized;
    private bool _isQuitting;
    /// <summary>
    /// Number of hands currently holding; the pre-grab drag values are saved on the first grab and
    /// restored only when this falls back to zero.
    /// </summary>
    private int _grabCount;

    /// <summary>
    /// Body values from before the first grab, written back by HandleOnReleased.
    /// </summary>
    private float _prevDrag;
    private float _prevAngularDrag;
    private float _prevMaxDepenetrationVelocity;
    private int _settleCounter;

    /// <summary>
    /// When the bone has no parent, the two initial-bone fields hold world position and rotation
    /// instead of local ones, and every use below branches the same way.
    /// </summary>
    private Vector3 _initialBoneLocalPos;
    /// <summary>
    /// Proxy pose in the bone parent's space, used by RecenterProxy to place the proxy back on each
    /// released frame.
    /// </summary>
    private Vector3 _initialProxyLocalPosToParent;
    /// <summary>
    /// World-space gap between the joint's connected anchor and the bone parent, kept so the anchor
    /// can follow the parent at the same offset.
    /// </summary>
    private Vector3 _cjConnectedAnchorOffset;
    private Quaternion _initialBoneLocalRot;
    private Quaternion _initialProxyLocalRotToParent;

    // ────────────────────────────────────────────────────────
    // ライフサイクル
    // ────────────────────────────────────────────────────────

    void Awake()
    {
        // Without a bone the component disables itself before any cache is filled, and
        // _initialized stays false, which keeps FixedUpdate and LateUpdate idle.
        if (this.targetBone == null)
        {
            Debug.LogError("[AutoHandOmnidirectionalBoneGrabber] targetBone が未設定です。", this);
            enabled = false;
            return;
        }

        if (this.targetBoneParentOverride != null)
            _boneParent = this.targetBoneParentOverride;
        else
            _boneParent = this.targetBone.parent;

        if (_boneParent != null)
        {
            _initialBoneLocalPos = this.targetBone.localPosition;
            _initialBoneLocalRot = this.targetBone.localRotation;
        }
        else
        {
            _initialBoneLocalPos = this.targetBone.position;
            _initialBoneLocalRot = this.targetBone.rotation;
        }

        TryGetComponent(out _rb);
        TryGetComponent(out _col);
        TryGetComponent(out _grabbable);
        TryGetComponent(out _cj);

        // Only missing pieces are added; an existing collider of any shape is kept, and only an
        // added SphereCollider gets the auto radius and center.
        if (autoSetupComponents)
        {
            if (_rb == null)
                _rb = gameObject.AddComponent<Rigidbody>();

            if (_col == null)
            {
                SphereCollider sphere = gameObject.AddComponent<SphereCollider>();
                sphere.radius = autoColliderRadius;
                sphere.center = autoColliderCenter;
                _col = sphere;
            }

            if (_grabbable == null)
                _grabbable = gameObject.AddComponent<Grabbable>();
        }

        if (_rb == null || _col == null || _grabbable == null)
        {
            Debug.LogError("[AutoHandOmnidirectionalBoneGrabber] 必須コンポーネントが不足しています。", this);
            enabled = false;
            return;
        }

        // Continuous dynamic detection and interpolation are set whether the body was found or
        // added here.
        _rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        _rb.interpolation = RigidbodyInterpolation.Interpolate;

        if (useKinematicWhenReleased)
            _rb.isKinematic = true;

        if (_boneParent != null)
        {
            _initialProxyLocalPosToParent = _boneParent.InverseTransformPoint(transform.position);
            _initialProxyLocalRotToParent = Quaternion.Inverse(_boneParent.rotation) * transform.rotation;
        }
        else
        {
            _initialProxyLocalPosToParent = transform.position;
            _initialProxyLocalRotToParent = transform.rotation;
        }

        // The offset is taken only when the joint has no connected body, the case where
        // connectedAnchor is a world position; the same condition guards the per-step sync in
        // FixedUpdate.
        if (_cj != null && _cj.connectedBody == null && _boneParent != null)
        {
            _cjConnectedAnchorOffset = _cj.connectedAnchor - _boneParent.position;
        }

        _initialized = true;
    }

    void OnEnable()
    {
        // Awake runs before OnEnable on the same object, so this sees the Grabbable found or added
        // there; if Awake returned early the field may be null and nothing is subscribed.
        if (_grabbable != null)
        {
            _grabbable.OnGrabEvent += HandleOnGrabbed;
            _grabbable.OnReleaseEvent += HandleOnReleased;
        }
    }

    void OnDisable()
    {
        if (_grabbable != null)
        {
            _grabbable.OnGrabEvent -= HandleOnGrabbed;
            _grabbable.OnReleaseEvent -= HandleOnReleased;
        }
    }

    void OnApplicationQuit()
    {
        // Lets the physics step, LateUpdate and the grab handlers stop touching the body while the
        // application shuts down.
        _isQuitting = true;
    }

    // ────────────────────────────────────────────────────────
    // FixedUpdate：ジョイントアンカー追従と掴み直後の安定化
    // ────────────────────────────────────────────────────────

    void FixedUpdate()
    {
        if (!_initialized || _isQuitting) return;

        if (syncCJAnchorToBoneParent && _cj != null && _cj.connectedBody == null && _boneParent != null)
        {
            _cj.connectedAnchor = _boneParent.position + _cjConnectedAnchorOffset;
        }

        // Example with settleFixedFrames 2, multiplier 3 and grabbedDrag 2: the first step sets
        // drag 6 and leaves the counter at 1; the second sets 6, reaches 0 and writes the base 2
        // back in the same call.
        if (_isGrabbed && _settleCounter > 0 && _rb != null)
        {
            _settleCounter--;
            _rb.drag = grabbedDrag * settleDragMultiplier;
            _rb.angularDrag = grabbedAngularDrag * settleDragMultiplier;

            if (_settleCounter == 0)
            {
                _rb.drag = grabbedDrag;
                _rb.angularDrag = grabbedAngularDrag;
            }
        }
    }

    // ────────────────────────────────────────────────────────
    // LateUpdate：ポスト物理処理
    // ────────────────────────────────────────────────────────

    void LateUpdate()
    {
        if (!_initialized || _isQuitting || targetBone == null) return;

        // While held the bone follows the proxy and recentering is skipped; once released the
        // proxy is pulled back every frame.
        if (_isGrabbed)
        {
            ApplyBonePose();
            return;
        }

        if (recenterProxyToInitialOnRelease && _boneParent != null)
        {
            RecenterProxy();
        }
    }

    // ────────────────────────────────────────────────────────
    // プロキシの姿勢をボーンへ反映
    // ────────────────────────────────────────────────────────

    private void ApplyBonePose()
    {
        // Works on a copy of the proxy position, so the clamp shapes the bone pose without moving
        // the proxy.
        Vector3 proxyPos = transform.position;

        if (maxDistanceFromParent > 0f && _boneParent != null)
        {
            Vector3 parentPos = _boneParent.position;
            Vector3 offset = proxyPos - parentPos;
            float sqrDist = offset.sqrMagnitude;
            float sqrMax = maxDistanceFromParent * maxDistanceFromParent;
            // Squared lengths avoid a square root unless a clamp is needed. Example: a max of 0.2
            // and a proxy 0.5 away along +X give a point 0.2 along +X from the parent.
            if (sqrDist > sqrMax)
            {
                float dist = Mathf.Sqrt(sqrDist);
                proxyPos = parentPos + offset / dist * maxDistanceFromParent;
            }
        }

        if (applyPosition)
        {
            if (_boneParent != null)
            {
                // The delta is taken against the bone's starting local position, so with no
                // inversion the bone lands on the proxy's parent-space position; an inverted axis
                // mirrors it about the start, e.g. a parent-space x of 0.1, a start of 0 and
                // invertPosX give -0.1.
                Vector3 delta = _boneParent.InverseTransformPoint(proxyPos) - _initialBoneLocalPos;
                if (invertPosX) delta.x = -delta.x;
                if (invertPosY) delta.y = -delta.y;
                if (invertPosZ) delta.z = -delta.z;
                targetBone.localPosition = _initialBoneLocalPos + delta;
            }
            else
            {
                Vector3 delta = proxyPos - _initialBoneLocalPos;
                if (invertPosX) delta.x = -delta.x;
                if (invertPosY) delta.y = -delta.y;
                if (invertPosZ) delta.z = -delta.z;
                targetBone.position = _initialBoneLocalPos + delta;
            }
        }

        if (applyRotation)
        {
            Quaternion proxyRot = transform.rotation;

            if (_boneParent != null)
            {
                // Removes the parent's rotation and the bone's starting rotation; with no axis
                // inverted the final local rotation equals the proxy's rotation in parent space.
                Quaternion deltaRot = Quaternion.Inverse(_boneParent.rotation) * proxyRot * Quaternion.Inverse(_initialBoneLocalRot);
                Vector3 euler = NormalizeEuler(deltaRot.eulerAngles);
                if (invertRotX) euler.x = -euler.x;
                if (invertRotY) euler.y = -euler.y;
                if (invertRotZ) euler.z = -euler.z;
                targetBone.localRotation = Quaternion.Euler(euler) * _initialBoneLocalRot;
            }
            else
            {
                // Without a parent the same steps run on world rotations.
                Vector3 euler = NormalizeEuler((proxyRot * Quaternion.Inverse(_initialBoneLocalRot)).eulerAngles);
                if (invertRotX) euler.x = -euler.x;
                if (invertRotY) euler.y = -euler.y;
                if (invertRotZ) euler.z = -euler.z;
                targetBone.rotation = Quaternion.Euler(euler) * _initialBoneLocalRot;
            }
        }

        OnPoseAppliedLateUpdate?.Invoke();
    }

    // ────────────────────────────────────────────────────────
    // プロキシを初期位置へ戻す
    // ────────────────────────────────────────────────────────

    private void RecenterProxy()
    {
        // Uses the parent's current transform, so a released proxy follows the parent as it moves.
        if (_rb == null || _boneParent == null) return;

        Vector3 worldAnchor = _boneParent.TransformPoint(_initialProxyLocalPosToParent);
        Quaternion worldRot = _boneParent.rotation * _initialProxyLocalRotToParent;

        // Velocity is cleared before switching to kinematic, since ZeroVelocityIfDynamic only acts
        // on a dynamic body.
        if (useKinematicWhenReleased && !_rb.isKinematic)
        {
            ZeroVelocityIfDynamic();
            _rb.isKinematic = true;
        }
        else
        {
            ZeroVelocityIfDynamic();
        }

        // The body and the Transform are both written so they agree on the new pose.
        _rb.position = worldAnchor;
        _rb.rotation = worldRot;
        transform.SetPositionAndRotation(worldAnchor, worldRot);
    }

    // ────────────────────────────────────────────────────────
    // 掴みハンドラ
    // ────────────────────────────────────────────────────────

    private void HandleOnGrabbed(Hand hand, Grabbable grabbed)
    {
        if (_isQuitting || _rb == null) return;

        _isGrabbed = true;

        // Post-increment: only the first of overlapping grabs saves the pre-grab drag, angular
        // drag and depenetration speed, so a second hand does not record the grab values as the
        // ones to restore.
        if (_grabCount++ == 0)
        {
            _prevDrag = _rb.drag;
            _prevAngularDrag = _rb.angularDrag;
            _prevMaxDepenetrationVelocity = _rb.maxDepenetrationVelocity;
        }

        _rb.drag = grabbedDrag;
        _rb.angularDrag = grabbedAngularDrag;

        if (grabMaxDepenetrationVelocity > 0f)
            _rb.maxDepenetrationVelocity = grabMaxDepenetrationVelocity;

        if (useKinematicWhenReleased && _rb.isKinematic)
            _rb.isKinematic = false;

        if (clearVelOnGrab)
            ZeroVelocityIfDynamic();

        // Every grab, a second hand's included, restarts the settle count.
        _settleCounter = settleFixedFrames > 0 ? settleFixedFrames : 0;

        // Runs after the body was made dynamic, so the outward velocity trim inside can apply.
        if (alignWithinCJLimitOnGrab)
            SnapInsideCJLimitIfNeeded();

        OnGrabStarted?.Invoke();
    }

    // ────────────────────────────────────────────────────────
    // 離しハンドラ
    // ────────────────────────────────────────────────────────

    private void HandleOnReleased(Hand hand, Grabbable grabbed)
    {
        if (_isQuitting || _rb == null) return;

        // The proxy stays held while another hand still grabs it.
        if (_grabCount > 0) _grabCount--;
        // Example: with two hands the count is 2; the first release leaves 1 and returns here, and
        // the second reaches 0 and runs the full release.
        if (_grabCount > 0) return;

        _isGrabbed = false;

        _rb.drag = _prevDrag;
        _rb.angularDrag = _prevAngularDrag;
        _rb.maxDepenetrationVelocity = _prevMaxDepenetrationVelocity;

        if (useKinematicWhenReleased)
        {
            ZeroVelocityIfDynamic();
            _rb.isKinematic = true;
        }

        if (resetBoneOnRelease && targetBone != null)
        {
            // Mirrors Awake: a local pose with a parent, a world pose without one.
            if (_boneParent != null)
            {
                targetBone.localPosition = _initialBoneLocalPos;
                targetBone.localRotation = _initialBoneLocalRot;
            }
            else
            {
                targetBone.SetPositionAndRotation(_initialBoneLocalPos, _initialBoneLocalRot);
            }

            OnResetBoneOnRelease?.Invoke();
        }

        OnGrabEnded?.Invoke();
    }

    // ────────────────────────────────────────────────────────
    // ConfigurableJoint のリミット外にいる場合はリミット内へ寄せる
    // ────────────────────────────────────────────────────────

    private void SnapInsideCJLimitIfNeeded()
    {
        // Acts only when at least one linear axis is Limited and the limit exceeds float epsilon;
        // the straight-line distance from the anchor is checked against the single linear limit.
        if (_cj == null || _rb == null) return;

        bool hasLimitedAxis = _cj.xMotion == ConfigurableJointMotion.Limited
            || _cj.yMotion == ConfigurableJointMotion.Limited
            || _cj.zMotion == ConfigurableJointMotion.Limited;
        float limit = _cj.linearLimit.limit;
        if (!hasLimitedAxis || limit <= Mathf.Epsilon) return;

        // connectedAnchor is in the connected body's local space when there is one, and a world
        // position otherwise.
        Vector3 anchorWorld = _cj.connectedBody != null
            ? _cj.connectedBody.transform.TransformPoint(_cj.connectedAnchor)
            : _cj.connectedAnchor;
        Vector3 offset = _rb.position - anchorWorld;

        if (offset.sqrMagnitude > limit * limit)
        {
            // Example: a limit of 0.1 and a body 0.15 from the anchor moves it to 0.099 along the
            // same direction, just inside the limit.
            _rb.MovePosition(anchorWorld + offset.normalized * (limit - 0.001f));

            if (!_rb.isKinematic)
            {
                // Only the outward part of the velocity is removed; inward or sideways motion
                // stays.
                float outwardSpeed = Vector3.Dot(_rb.velocity, offset.normalized);
                if (outwardSpeed > 0f)
                    _rb.velocity -= offset.normalized * outwardSpeed;
            }
        }
    }

    private void ZeroVelocityIfDynamic()
    {
        if (_rb != null && !_rb.isKinematic)
        {
            _rb.velocity = Vector3.zero;
            _rb.angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Maps eulerAngles output from 0..360 to -180..180, e.g. 350 becomes -10, so each axis sign
    /// flip works on the smaller signed angle.
    /// </summary>
    private static Vector3 NormalizeEuler(Vector3 e)
    {
        if (e.x > 180f) e.x -= 360f;
        if (e.y > 180f) e.y -= 360f;
        if (e.z > 180f) e.z -= 360f;
        return e;
    }

    // ────────────────────────────────────────────────────────
    // 公開API
    // ────────────────────────────────────────────────────────

    public void SetMaxDistance(float maxDist)
    {
        // Zero or a negative value turns the clamp off in ApplyBonePose.
        maxDistanceFromParent = maxDist;
    }

    public void ForceReleaseNoThrow()
    {
        if (_grabbable != null)
            _grabbable.ForceHandsRelease();
    }
}
