/*
 * Moves an AutoHand player rig so its head camera lands on a target Transform, chosen by list
 * index or by name. A request is rejected while another is running or when the index or its
 * Transform is invalid. Otherwise a coroutine raises the start events, waits the target's delay,
 * and computes the rig pose from the head's current offset. It then calls the player's SetPosition
 * and raises the completion event. isTeleporting blocks overlapping requests and is cleared at the
 * end, on a listener exception, or when the object is deactivated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Autohand;

/// <summary>
/// Transformの位置と向きへ、AutoHandPlayerルートを移動させるコンポーネント。
/// XR（HMD）のトラッキング位置と、ゲーム内の任意ポイント（Transform）をワープ／移動させます。
///
/// "Head Target" が指定した位置と一致するように、システムが自動的にオフセット差分を計算して配置します。
/// </summary>
public class TeleportPointTrigger_AutoHandPlayer : MonoBehaviour
{
	[Header("Components")]
	[SerializeField][Tooltip("AutoHand Player本体")]
	private AutoHandPlayer autoHandPlayer;
	[SerializeField][Tooltip("デバッグログ出力")]
	private bool enableDebugLog = false;

	[Header("Configuration")]
	[SerializeField]
	private List<TeleportTarget> teleportTargets = new List<TeleportTarget>();

	[Header("Events")]
	public UnityEvent<int> OnTeleportStart = new UnityEvent<int>();
	public UnityEvent<int> OnTeleportComplete = new UnityEvent<int>();

	private Coroutine moveCoroutine;
	private bool isTeleporting;

	private void Awake()
	{
		if (autoHandPlayer == null)
		{
			// Without an assigned or same-object player, the component disables itself.
			if (TryGetComponent(out AutoHandPlayer player))
			{
				autoHandPlayer = player;
			}
			else
			{
				Debug.LogError($"[TeleportPointTrigger] AutoHandPlayer is missing on {gameObject.name}. Disabling component.");
				enabled = false;
			}
		}
	}

	private void OnDisable()
	{
		// Deactivating the object kills the routine, so its busy flag is cleared here.
		if (gameObject.activeInHierarchy) return;
		moveCoroutine = null;
		isTeleporting = false;
	}

	/// <summary>
	/// 指定したインデックスのターゲットへプレイヤーを移動させます。
	/// 遅延時間はリスト（TeleportTarget）に設定された値を使用します。
	/// </summary>
	/// <param name="index">ターゲットリストのインデックス</param>
	public void TeleportToIndex(int index)
	{
		if (!ValidateRequest(index)) return;

		// The flag is set before starting so that a start-event listener requesting another
		// teleport is rejected. With no delay the routine never yields and finishes before
		// StartCoroutine returns.
		isTeleporting = true;
		moveCoroutine = StartCoroutine(TeleportRoutine(index));
	}

	/// <summary>
	/// ターゲット名（Name）を指定してテレポートします（UnityEvent連携用）。
	/// </summary>
	public void TeleportToName(string targetName)
	{
		// With duplicate names, the first match wins.
		int index = teleportTargets.FindIndex(t => t.targetName == targetName);
		if (index < 0)
		{
			if (enableDebugLog) Debug.LogWarning($"[TeleportPointTrigger] Target name not found: {targetName}");
			return;
		}

		TeleportToIndex(index);
	}

	private bool ValidateRequest(int index)
	{
		if (isTeleporting)
		{
			if (enableDebugLog) Debug.Log("[TeleportPointTrigger] Teleport is already in progress.");
			return false;
		}

		if (index < 0 || index >= teleportTargets.Count)
		{
			if (enableDebugLog) Debug.LogError($"[TeleportPointTrigger] Invalid index: {index}");
			return false;
		}

		if (teleportTargets[index].targetTransform == null)
		{
			if (enableDebugLog) Debug.LogError($"[TeleportPointTrigger] Target Transform is null at index: {index}");
			return false;
		}

		return true;
	}

	private IEnumerator TeleportRoutine(int index)
	{
		TeleportTarget targetData = teleportTargets[index];
		Transform dest = targetData.targetTransform;

		if (enableDebugLog) Debug.Log($"[TeleportPointTrigger] Start Teleport: {targetData.targetName}");

		try
		{
			OnTeleportStart.Invoke(index);
			targetData.OnTeleportRequest.Invoke();
		}
		catch
		{
			// The busy flag is cleared before rethrowing so a failing listener does not block
			// every later request.
			moveCoroutine = null;
			isTeleporting = false;
			throw;
		}

		// 遅延時間の待機
		if (targetData.delaySeconds > 0f)
		{
			// The wait adds up scaled frame time and resumes on the first frame where the total
			// reaches the delay.
			float timer = 0f;
			while (timer < targetData.delaySeconds)
			{
				timer += Time.deltaTime;
				yield return null;
			}
		}

		// 【より正確な計算】
		// 頭（Head）部分の「足からの相対位置」
		Vector3 localHeadPos = autoHandPlayer.transform.InverseTransformPoint(autoHandPlayer.headCamera.transform.position);
		
		// 目的地の回転における、その「相対位置」分の移動量
		Vector3 offsetDueToRotation = dest.rotation * localHeadPos;
		
		// プレイヤールートの目標座標 ＝ ターゲット座標 ー 回転による移動量
		Vector3 targetRigPos = dest.position - offsetDueToRotation;
		
		// With the rig turned to the target rotation, the head lands on dest.position. Example: a
		// head at (0, 1.6, 0.2) in rig space and an unrotated target at (5, 1.6, 0) give a rig at
		// (5, 0, -0.2).
		Quaternion targetRigRot = dest.rotation;

		// ターゲットへ移動
		autoHandPlayer.SetPosition(targetRigPos, targetRigRot);

		if (enableDebugLog) Debug.Log($"[TeleportPointTrigger] Complete. Head Target: {dest.position}, Calculated Rig: {targetRigPos}");
		
		OnTeleportComplete.Invoke(index);

		moveCoroutine = null;
		isTeleporting = false;
	}
}
