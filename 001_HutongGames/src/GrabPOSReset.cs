/*
 * Keeps a grabbed object free to move under physics while a hand holds it, and snaps it back to a
 * stored pose when it is let go. Awake records the pose relative to referenceParent, or in world
 * space when that is null, and subscribes to the Grabbable's grab and release events. The handlers
 * switch the Rigidbody between dynamic and kinematic and clear its velocities. On release they
 * also call AlignToInitialNow and then raise OnAlignedOnRelease. Every handler and public method
 * does nothing unless Awake found both components and set _initialized.
 */
using UnityEngine;
using UnityEngine.Events;
using Autohand;

/// <summary>
/// Autohand公式GrabbableToggle.cs を参考にした「掴まれている間は自由、
/// 離された瞬間に初期位置へ戻す」動作の参考コード（VRC Pickup.drawer（引き出し）アシスト寄り）。
/// - Grabbable/Rigidbody の公開APIのみ使用（アセット内部非ビルド依存）
/// - 掴み開始時に isKinematic を一時的に解除（物理的に動かせる状態にする）
/// - 放した瞬間に位置・回転を「初期のローカル座標系」で保持した値に整列させる
/// - 放象時は isKinematic を true に戻して安定化（※変更フラグ）
/// - リリース後の整列で姿勢が崩れないよう、解放直前に線速/角速度をクリア
/// - ガイド線/アーク線の表示は実装しません
/// </summary>
[DisallowMultipleComponent]
public class GrabPOSReset : MonoBehaviour
{
	// ---------------------------
	// 公開パラメータ（Inspector）
	// ---------------------------
	[Header("■ 動作")]
	[Tooltip("リリース時に初期ローカルオフセットへ整列する")]
	[SerializeField] private bool recenterOnRelease = true;

	/// <summary>
	/// When true, the Rigidbody is kinematic from Awake until the first grab and after every
	/// release, and dynamic only while held. When false, isKinematic is never touched and
	/// velocities are not cleared on release.
	/// </summary>
	[Tooltip("リリース中はKinematic、掴み中のみ非Kinematicにする（推奨）")]
	[SerializeField] private bool useKinematicWhenReleased = true;

	[Header("■ 参照")]
	[Tooltip("相対オフセットの基準。未設定なら transform.parent を基準にします")]
	[SerializeField] private Transform referenceParent;

	[Header("■ デバッグ")]
	[SerializeField] private bool enableDebugLog = false;

	[Header("■ UnityEvents（外部連携用）")]
	public UnityEvent OnAlignedOnRelease;

	// ---------------------------
	// 内部参照
	// ---------------------------
	private Grabbable _grabbable;
	private Rigidbody _rb;

	// 初期ローカルオフセット（referenceParentを基準）
	private Vector3 _initialLocalPos;
	private Quaternion _initialLocalRot;

	// 初期化完了フラグ
	private bool _initialized;

	// ログのプレフィックス
	private static readonly string LogPrefix = "[GrabPOSReset] ";

	// ---------------------------
	// ライフサイクル
	// ---------------------------
	private void Awake()
	{
		// 必須コンポーネント取得
		_grabbable = GetComponent<Grabbable>();
		_rb = GetComponent<Rigidbody>();

		// If either component is missing, Awake stops here with _initialized still false. No
		// events are subscribed, and every later call returns early.
		if (_grabbable == null)
		{
			LogError("Grabbable が見つかりません。このスクリプトは Grabbable と一緒に使用してください。");
			return;
		}
		if (_rb == null)
		{
			LogError("Rigidbody が見つかりません。Rigidbody を追加してください。");
			return;
		}

		// 基準親
		if (referenceParent == null)
		{
			// Resolved only once, so later reparenting does not change the reference. A null
			// parent means the pose is kept in world space.
			referenceParent = transform.parent; // 親がなければ null（ワールド基準）
		}

		// 初期ローカルオフセットを記録
		CaptureInitialLocalInternal();

		// 掴み中は非Kinematic、離したらKinematicという方針（推奨）
		if (useKinematicWhenReleased)
		{
			_rb.isKinematic = true; // まずはKinematic（安定）
		}

		// イベント登録
		_grabbable.OnGrabEvent += HandleGrabbed;
		_grabbable.OnReleaseEvent += HandleReleased;

		// Set last, after the pose has been captured, so anything gated on it can rely on the
		// stored pose being valid.
		_initialized = true;
		Log("初期化完了");
	}

	private void OnDestroy()
	{
		// イベント解除（null参照防止）
		if (_grabbable != null)
		{
			_grabbable.OnGrabEvent -= HandleGrabbed;
			_grabbable.OnReleaseEvent -= HandleReleased;
		}
	}

	// ---------------------------
	// イベントハンドラ
	// ---------------------------
	private void HandleGrabbed(Hand hand, Grabbable grabbed)
	{
		if (!_initialized) { return; }
		// 掴んだら物理で動かせるように
		if (useKinematicWhenReleased && _rb.isKinematic)
		{
			_rb.isKinematic = false;
		}
		// The body is made dynamic first so that this call, which only acts on non-kinematic
		// bodies, clears any leftover motion before the hand drives the object.
		ZeroVelocityIfDynamic();
		Log("Grabbed");
	}

	private void HandleReleased(Hand hand, Grabbable grabbed)
	{
		if (!_initialized) { return; }
		if (useKinematicWhenReleased)
		{
			// 整列直前の付加を消すため 速度をゼロに
			ZeroVelocityIfDynamic();
			// Velocities are cleared above while the body is still dynamic; setting isKinematic
			// first would make ZeroVelocityIfDynamic skip them.
			_rb.isKinematic = true;
		}

		// 整列に失敗してもKinematicには戻しておくと安定
		if (recenterOnRelease)
		{
			// Alignment writes both the Rigidbody and the Transform before OnAlignedOnRelease
			// fires, so listeners see the object already back at its stored pose.
			AlignToInitialNow();
			// アセット外でパラメターをロードするために使う。
			if (OnAlignedOnRelease != null) { OnAlignedOnRelease.Invoke(); }
			Log("Released -> Align to initial local offset");
		}
		else
		{
			Log("Released (recenterOnRelease==false)");
		}
	}

	// ---------------------------
	// 公開メソッド
	// ---------------------------

	/// <summary>
	/// 記録済みの「初期ローカルオフセット」に即座に整列させる
	/// - 外付けトリガ（UIボタンなど）から任意に呼び出し可能
	/// </summary>
	public void AlignToInitialNow()
	{
		if (!_initialized) { return; }
		Vector3 targetPos;
		Quaternion targetRot;

		// The target follows a moved parent. With the parent at (0,1,0), no rotation or scale, and
		// the object at (0,1.5,0.2), the stored local position is (0,0.5,0.2). After the parent
		// moves to (2,1,0), this puts the object at (2,1.5,0.2).
		if (referenceParent != null)
		{
			// 基準親のローカル空間 → ワールドへ変換
			targetPos = referenceParent.TransformPoint(_initialLocalPos);
			targetRot = referenceParent.rotation * _initialLocalRot;
		}
		else
		{
			// ワールドローカル＝ワールド
			targetPos = _initialLocalPos;
			targetRot = _initialLocalRot;
		}

		// Rigidbodyの運動を考慮しSetPositionAndRotationで設定（物理同期に有利）
		_rb.position = targetPos;
		_rb.rotation = targetRot;
		// The Transform is set as well as the Rigidbody so the new pose shows at once rather than
		// after the next physics step.
		transform.SetPositionAndRotation(targetPos, targetRot);
	}

	/// <summary>
	/// 現在の姿勢を「初期ローカルオフセット」として再記録する
	/// - 必要に応じて任意のタイミングで更新可能
	/// </summary>
	public void CaptureCurrentAsInitial()
	{
		// Uses the same relative-pose math as CaptureInitialLocalInternal but is guarded by
		// _initialized, so it does nothing on an object whose Awake failed.
		if (!_initialized) { return; }
		if (referenceParent != null)
		{
			_initialLocalPos = referenceParent.InverseTransformPoint(transform.position);
			_initialLocalRot = Quaternion.Inverse(referenceParent.rotation) * transform.rotation;
		}
		else
		{
			_initialLocalPos = transform.position;
			_initialLocalRot = transform.rotation;
		}
		Log("Re-captured current local offset as initial");
	}

	/// <summary>
	/// デバッグログをオンオフ
	/// </summary>
	public void SetDebugLogEnabled(bool flag)
	{
		enableDebugLog = flag;
	}

	// ---------------------------
	// 内部ユーティリティ
	// ---------------------------

	private void CaptureInitialLocalInternal()
	{
		// Has no _initialized guard because Awake calls it before that flag is set.
		if (referenceParent != null)
		{
			_initialLocalPos = referenceParent.InverseTransformPoint(transform.position);
			_initialLocalRot = Quaternion.Inverse(referenceParent.rotation) * transform.rotation;
		}
		else
		{
			// 親がない場合はワールドを基準に
			_initialLocalPos = transform.position;
			_initialLocalRot = transform.rotation;
		}
	}

	private void ZeroVelocityIfDynamic()
	{
		if (_rb == null) { return; }
		if (!_rb.isKinematic)
		{
			_rb.velocity = Vector3.zero;
			_rb.angularVelocity = Vector3.zero;
		}
	}
	/// <summary>
	/// Info messages obey enableDebugLog, while LogError in Awake always prints.
	/// </summary>
	private void Log(string msg)
	{
		if (enableDebugLog) { Debug.Log(LogPrefix + msg, this); }
	}
	private void LogError(string msg)
	{
		Debug.LogError(LogPrefix + msg, this);
	}
}
