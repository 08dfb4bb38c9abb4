/*
 * Drives a skinned-mesh bone from a grabbable proxy object. While any hand holds the proxy,
 * LateUpdate copies the proxy's pose onto the bone relative to the bone's parent, clamped and
 * optionally mirrored per axis. After release it returns the proxy to its starting offset from
 * that parent. Awake records the initial poses and subscribes to the Grabbable's grab and release
 * events. The grab handler raises drag and makes the proxy dynamic, FixedUpdate damps the first
 * physics steps and keeps a world-space joint anchor following the parent, and the release handler
 * restores the saved physics values and the bone. Nothing runs until Awake completes and sets
 * _initialized.
 */
using UnityEngine;
using UnityEngine.Events;
using Autohand;

/// <summary>
/// Autohandで掴んだプロキシの位置・回転をSkinnedMeshのボーンへ反映するドライバースクリプト。
/// 掴んだ瞬間の物理安定化、ConfigurableJoint連携、および解放時のボーン復帰を管理します。
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(10000)] // 確実に実行順を制御
public class AutoHandBoneGrabDriver : MonoBehaviour
{
	// --------------------
	// Inspector設定
	// --------------------

	[Header("■ 対象ボーン設定")]
	[Tooltip("伸縮させたいSkinnedMeshのボーン（例：Chest/UpperChest/Spine3 等）")]
	[SerializeField] private Transform targetBone;

	/// <summary>
	/// This is the space for all pose math; with no parent at all, the initial bone values and the
	/// bone writes use world space instead.
	/// </summary>
	[Tooltip("通常は空欄でOK。nullなら targetBone.parent を使用")]
	[SerializeField] private Transform targetBoneParentOverride;

	[Header("■ 追従オプション")]
	[SerializeField] private bool applyPosition = true;
	[SerializeField] private bool applyRotation = true;

	[Header("■ 伸び制限（ボーン適用側 / LateUpdate）")]
	[SerializeField] private float maxDistanceFromParent = 0f; // 0以下で無制限

	[Header("■ リリース時の復帰")]
	[SerializeField] private bool resetBoneOnRelease = true;
	[SerializeField] private bool recenterProxyToInitialOnRelease = true;

	[Header("■ ConfigurableJoint 連携（既存CJを尊重）")]
	[SerializeField] private bool syncCJAnchorToBoneParent = true;
	[SerializeField] private bool alignWithinCJLimitOnGrab = true;

	/// <summary>
	/// settleFixedFrames is the number of FixedUpdate steps after a grab that run with tripled
	/// drag; zero or less skips that phase.
	/// </summary>
	[Header("■ “握った瞬間”の安定化")]
	[SerializeField] private int settleFixedFrames = 2;

	/// <summary>
	/// This replaces the Rigidbody's maxDepenetrationVelocity while grabbed only when it is above
	/// zero, and the previous value is restored on release.
	/// </summary>
	[SerializeField] private float grabMaxDepenetrationVelocity = 2.0f;

	[SerializeField] private bool clearVelOnGrab = true;

	[Header("■ 物理（Rigidbody/Grabbable）")]
	[SerializeField] private bool autoSetupComponents = true;

	/// <summary>
	/// When set, the proxy is kinematic whenever no hand holds it and dynamic only while grabbed.
	/// </summary>
	[SerializeField] private bool useKinematicWhenReleased = true;

	[SerializeField] private float grabbedDrag = 2f;
	[SerializeField] private float grabbedAngularDrag = 2f;

	/// <summary>
	/// Inverting an axis flips the sign of the offset from the bone's initial position, mirroring
	/// motion around the rest pose.
	/// </summary>
	[Header("■ 位置/回転の軸反転")]
	[SerializeField] private bool invertPosX, invertPosY, invertPosZ;

	/// <summary>
	/// Rotation inversion negates the Euler angle of the change from the initial rotation, not the
	/// absolute angle.
	/// </summary>
	[SerializeField] private bool invertRotX;
	[SerializeField] private bool invertRotY;
	[SerializeField] private bool invertRotZ;

	[Header("■ デバッグ")]
	[SerializeField] private bool enableDebugLog;

	[Header("■ UnityEvents")]
	public UnityEvent OnGrabStarted;
	public UnityEvent OnGrabEnded;
	public UnityEvent OnPoseAppliedLateUpdate;
	public UnityEvent OnResetBoneOnRelease;

	// --------------------
	// 内部参照
	// --------------------
	private static readonly string LogPrefix = "[AutoHandBoneGrabDriver] ";

	private Rigidbody _rb;
	private Grabbable _grabbable;
	private Collider _col;

	private ConfigurableJoint _cj;
	private Transform _boneParent;

	private bool _isGrabbed;
	private bool _initialized;
	private bool _isQuitting;

	private float _prevDrag;
	private float _prevAngularDrag;
	private float _prevMaxDepenetrationVelocity;

	private int _settleCounter;
	/// <summary>
	/// _grabCount counts overlapping grabs, such as two hands. _isGrabbed turns on at the first
	/// grab and turns off only when the count returns to zero.
	/// </summary>
	private int _grabCount;

	// ボーンの初期状態を保持（リリース時に戻すため）
	private Vector3 _initialBoneLocalPos;
	/// <summary>
	/// Despite the Local names, the initial bone and proxy values hold world position and rotation
	/// when there is no bone parent.
	/// </summary>
	private Vector3 _initialProxyLocalPosToParent;
	/// <summary>
	/// This is the world-space offset of the joint's connectedAnchor from the bone parent, captured
	/// in Awake only when the joint has no connected body.
	/// </summary>
	private Vector3 _cjConnectedAnchorOffset;

	private Quaternion _initialBoneLocalRot;
	private Quaternion _initialProxyLocalRotToParent;

	// --------------------
	// Unity メソッド
	// --------------------

	private void Awake()
	{
		// Any early return leaves _initialized false, so FixedUpdate and LateUpdate stay idle and
		// no grab events are subscribed.
		if (targetBone == null)
		{
			LogError("targetBone が未設定です。");
			return;
		}

		_boneParent = targetBoneParentOverride != null ? targetBoneParentOverride : targetBone.parent;

		// ボーンのオリジナル姿勢を取得
		if (_boneParent != null)
		{
			_initialBoneLocalPos = targetBone.localPosition;
			_initialBoneLocalRot = targetBone.localRotation;
		}
		else
		{
			_initialBoneLocalPos = targetBone.position;
			_initialBoneLocalRot = targetBone.rotation;
		}

		_rb = GetComponent<Rigidbody>();
		_col = GetComponent<Collider>();
		_grabbable = GetComponent<Grabbable>();
		_cj = GetComponent<ConfigurableJoint>();

		if (autoSetupComponents)
		{
			if (_rb == null) _rb = gameObject.AddComponent<Rigidbody>();
			if (_col == null)
			{
				var sc = gameObject.AddComponent<SphereCollider>();
				sc.radius = 0.06f;
				_col = sc;
			}
			if (_grabbable == null) _grabbable = gameObject.AddComponent<Grabbable>();
		}

		if (_rb == null || _col == null || _grabbable == null)
		{
			LogError("Rigidbody / Collider / Grabbable のいずれかが不足しています。");
			return;
		}

		// 物理設定
		_rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
		_rb.interpolation = RigidbodyInterpolation.Interpolate;

		// The proxy starts kinematic so it stays put until the first grab makes it dynamic.
		if (useKinematicWhenReleased)
			_rb.isKinematic = true;

		if (_boneParent != null)
		{
			// RecenterProxy restores this rest pose relative to the parent after each release.
			_initialProxyLocalPosToParent = _boneParent.InverseTransformPoint(transform.position);
			_initialProxyLocalRotToParent = Quaternion.Inverse(_boneParent.rotation) * transform.rotation;
		}
		else
		{
			_initialProxyLocalPosToParent = transform.position;
			_initialProxyLocalRotToParent = transform.rotation;
		}

		if (_cj != null && _cj.connectedBody == null && _boneParent != null)
		{
			// With no connected body, connectedAnchor is in world space, so storing its offset
			// lets FixedUpdate move it along with the parent.
			_cjConnectedAnchorOffset = _cj.connectedAnchor - _boneParent.position;
		}

		_grabbable.OnGrabEvent += HandleOnGrabbed;
		_grabbable.OnReleaseEvent += HandleOnReleased;

		_initialized = true;
		Log("初期化完了");
	}

	private void OnDestroy()
	{
		// シーン終了時のNull参照エラー回避
		if (_grabbable != null)
		{
			_grabbable.OnGrabEvent -= HandleOnGrabbed;
			_grabbable.OnReleaseEvent -= HandleOnReleased;
		}
	}

	private void OnApplicationQuit()
	{
		_isQuitting = true;
	}

	private void FixedUpdate()
	{
		if (!_initialized || _isQuitting) return;

		if (syncCJAnchorToBoneParent && _cj != null && _cj.connectedBody == null && _boneParent != null)
		{
			_cj.connectedAnchor = _boneParent.position + _cjConnectedAnchorOffset;
		}

		// Example with settleFixedFrames 2 and grabbedDrag 2: the first step after a grab leaves
		// drag at 6. The second step sets 6, reaches zero and ends at 2 within the same call.
		if (_isGrabbed && _settleCounter > 0 && _rb != null)
		{
			_settleCounter--;
			_rb.drag = grabbedDrag * 3f;
			_rb.angularDrag = grabbedAngularDrag * 3f;

			if (_settleCounter == 0)
			{
				_rb.drag = grabbedDrag;
				_rb.angularDrag = grabbedAngularDrag;
			}
		}
	}

	private void LateUpdate()
	{
		if (!_initialized || _isQuitting || targetBone == null) return;

		if (_isGrabbed)
		{
			ApplyBonePose();
			return;
		}

		// While released, the proxy is snapped back every frame, so anything that moves it without
		// a grab is undone.
		if (recenterProxyToInitialOnRelease && _boneParent != null)
		{
			RecenterProxy();
		}
	}

	// --------------------
	// 内部メソッド
	// --------------------
	private void ApplyBonePose()
	{
		Vector3 proxyPos = transform.position;

		// This clamps the proxy onto a sphere around the parent; with a max of 0.1 and the proxy
		// 0.3 above the parent, the bone target becomes 0.1 above it.
		if (maxDistanceFromParent > 0f && _boneParent != null)
		{
			Vector3 parentPos = _boneParent.position;
			Vector3 toProxy = proxyPos - parentPos;
			float dist = toProxy.magnitude;

			if (dist > maxDistanceFromParent)
			{
				proxyPos = parentPos + (toProxy / dist) * maxDistanceFromParent;
			}
		}

		// 位置を適用
		if (applyPosition)
		{
			if (_boneParent != null)
			{
				// Without inversion, the bone's local position ends up equal to the proxy's
				// position in parent space. Example: rest y 0.2 and proxy y 0.25 give 0.25, or
				// 0.15 with invertPosY.
				Vector3 localPos = _boneParent.InverseTransformPoint(proxyPos);
				Vector3 posDelta = localPos - _initialBoneLocalPos;

				if (invertPosX) posDelta.x = -posDelta.x;
				if (invertPosY) posDelta.y = -posDelta.y;
				if (invertPosZ) posDelta.z = -posDelta.z;

				targetBone.localPosition = _initialBoneLocalPos + posDelta;
			}
			else
			{
				// Without a parent, the same delta is taken in world space against the world
				// position stored in Awake.
				Vector3 worldDelta = proxyPos - _initialBoneLocalPos;

				if (invertPosX) worldDelta.x = -worldDelta.x;
				if (invertPosY) worldDelta.y = -worldDelta.y;
				if (invertPosZ) worldDelta.z = -worldDelta.z;

				targetBone.position = _initialBoneLocalPos + worldDelta;
			}
		}

		// 回転を適用（Quaternion演算ベース）
		if (applyRotation)
		{
			Quaternion proxyWorldRot = transform.rotation;

			if (_boneParent != null)
			{
				Quaternion relativeRot = Quaternion.Inverse(_boneParent.rotation) * proxyWorldRot;
				// deltaRot is the rotation that turns the initial local rotation into the proxy's
				// rotation in parent space; without inversion the bone ends up matching the
				// proxy's orientation.
				Quaternion deltaRot = relativeRot * Quaternion.Inverse(_initialBoneLocalRot);

				// Angles are mapped into -180..180 so that negation mirrors them: 350 becomes -10,
				// and inverted it becomes +10 rather than -350.
				Vector3 deltaEuler = NormalizeEuler(deltaRot.eulerAngles);

				if (invertRotX) deltaEuler.x = -deltaEuler.x;
				if (invertRotY) deltaEuler.y = -deltaEuler.y;
				if (invertRotZ) deltaEuler.z = -deltaEuler.z;

				targetBone.localRotation = Quaternion.Euler(deltaEuler) * _initialBoneLocalRot;
			}	
			else
			{
				Quaternion deltaWorldRot = proxyWorldRot * Quaternion.Inverse(_initialBoneLocalRot);
				Vector3 deltaEuler = NormalizeEuler(deltaWorldRot.eulerAngles);

				if (invertRotX) deltaEuler.x = -deltaEuler.x;
				if (invertRotY) deltaEuler.y = -deltaEuler.y;
				if (invertRotZ) deltaEuler.z = -deltaEuler.z;

				targetBone.rotation = Quaternion.Euler(deltaEuler) * _initialBoneLocalRot;
			}
		}

		OnPoseAppliedLateUpdate?.Invoke();
	}

	private void RecenterProxy()
	{
		if (_rb == null || _boneParent == null) return;

		// The pose is rebuilt from the offsets captured in Awake, so the resting proxy follows the
		// parent as it moves.
		Vector3 desiredPos = _boneParent.TransformPoint(_initialProxyLocalPosToParent);
		Quaternion desiredRot = _boneParent.rotation * _initialProxyLocalRotToParent;

		if (useKinematicWhenReleased && !_rb.isKinematic)
		{
			ZeroVelocityIfDynamic();
			_rb.isKinematic = true;
		}
		else
		{
			ZeroVelocityIfDynamic();
		}

		// The Rigidbody pose and the Transform are written together so neither lags the other.
		_rb.position = desiredPos;
		_rb.rotation = desiredRot;
		transform.SetPositionAndRotation(desiredPos, desiredRot);
	}

	private void HandleOnGrabbed(Hand hand, Grabbable grabbed)
	{
		if (_isQuitting || _rb == null) return;

		_grabCount++;
		// Further grabs while already held only raise the count, so the physics changes below run
		// once per grab session.
		if (_isGrabbed) return;

		_isGrabbed = true;

		// 空気抵抗の一時的な増強
		_prevDrag = _rb.drag;
		// These saved values are what the release handler restores, so they must be read before
		// any grab-time change.
		_prevAngularDrag = _rb.angularDrag;
		_prevMaxDepenetrationVelocity = _rb.maxDepenetrationVelocity;

		_rb.drag = grabbedDrag;
		_rb.angularDrag = grabbedAngularDrag;

		if (grabMaxDepenetrationVelocity > 0f)
			_rb.maxDepenetrationVelocity = grabMaxDepenetrationVelocity;

		if (useKinematicWhenReleased && _rb.isKinematic)
			_rb.isKinematic = false;

		if (clearVelOnGrab)
		{
			ZeroVelocityIfDynamic();
		}

		// A negative settleFixedFrames counts as zero, which skips the settle phase in
		// FixedUpdate.
		_settleCounter = settleFixedFrames > 0 ? settleFixedFrames : 0;

		if (alignWithinCJLimitOnGrab)
		{
			SnapInsideCJLimitIfNeeded();
		}

		OnGrabStarted?.Invoke();
	}

	private void HandleOnReleased(Hand hand, Grabbable grabbed)
	{
		if (_isQuitting || _rb == null) return;

		// The count never drops below zero, and the release logic runs only when the last grab
		// ends.
		if (_grabCount > 0) _grabCount--;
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
			// The bone reset uses local values when there is a parent and world values when there
			// is none, matching how Awake captured them.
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

	private void SnapInsideCJLimitIfNeeded()
	{
		if (_cj == null || _rb == null) return;

		// Snapping applies only when some linear axis is Limited and the limit is positive.
		bool motion = (_cj.xMotion == ConfigurableJointMotion.Limited ||
					   _cj.yMotion == ConfigurableJointMotion.Limited ||
					   _cj.zMotion == ConfigurableJointMotion.Limited);
		float limit = _cj.linearLimit.limit;

		if (!motion || limit <= 0f) return;

		// A connected body's anchor is in that body's local space; otherwise it is already in
		// world space.
		Vector3 anchorWorld = (_cj.connectedBody != null)
			? _cj.connectedBody.transform.TransformPoint(_cj.connectedAnchor)
			: _cj.connectedAnchor;

		Vector3 toBody = _rb.position - anchorWorld;
		float dist = toBody.magnitude;

		// Example: with a limit of 0.2 and the body 0.3 from the anchor, it moves to 0.199 along
		// the same direction, and any outward velocity component is removed.
		if (dist > limit)
		{
			Vector3 dir = toBody.normalized;
			_rb.MovePosition(anchorWorld + dir * (limit - 0.001f));

			if (!_rb.isKinematic)
			{
				float vn = Vector3.Dot(_rb.velocity, dir);
				if (vn > 0f) _rb.velocity -= dir * vn;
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

	private static Vector3 NormalizeEuler(Vector3 e)
	{
		if (e.x > 180f) e.x -= 360f;
		if (e.y > 180f) e.y -= 360f;
		if (e.z > 180f) e.z -= 360f;
		return e;
	}

	/// <summary>
	/// Normal logs require enableDebugLog, while errors are always written.
	/// </summary>
	private void Log(string msg) { if (enableDebugLog) Debug.Log(LogPrefix + msg, this); }
	private void LogError(string msg) { Debug.LogError(LogPrefix + msg, this); }

	// --------------------
	// 公開メソッド（UnityEvent / スクリプト向け）
	// --------------------

	/// <summary>実行時に伸び制限距離を変更する（0以下で無制限）。</summary>
	public void SetMaxDistance(float maxDist) => maxDistanceFromParent = maxDist;

	/// <summary>
	/// This does nothing if no Grabbable was found or added in Awake.
	/// </summary>
	public void ForceReleaseNoThrow()
	{
		if (_grabbable != null)
			_grabbable.ForceHandsRelease();
	}
}
