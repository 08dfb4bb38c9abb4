using UnityEngine;
using Autohand;

/// <summary>
/// Ensures critical AutoHandPlayer references are set to null-safe defaults 
/// to prevent NullReferenceException in HandleUserPhysics.
/// </summary>
[RequireComponent(typeof(AutoHandPlayer))]
public class AutoHandErrorSuppressor : MonoBehaviour
{
	[Header("Settings")]
	[Tooltip("参照解決に失敗した場合、エラーを防ぐためにAutoHandPlayerを無効化するか")]
	[SerializeField] private bool disableOnNull = true;

	private AutoHandPlayer targetPlayer;

	private void Awake()
	{
		if (!TryGetComponent(out targetPlayer))
		{
			Debug.LogError($"[{name}] AutoHandPlayer not found.");
			enabled = false;
			return;
		}

		ValidateReferences();
	}

	/// <summary>
	/// Validates core dependencies. If a critical reference is null,
	/// it attempts to find a fallback or disables the player script.
	/// </summary>
	public void ValidateReferences()
	{
		// 主な例外原因である headCamera の検証
		if (targetPlayer.headCamera == null)
		{
			// Camera.main is used only when headCamera is unset.
			Camera mainCam = Camera.main;
			if (mainCam != null)
			{
				targetPlayer.headCamera = mainCam;
			}
			else
			{
				HandleNullReference("headCamera (Camera.main auto-detection failed)");
			}
		}
	}

	private void HandleNullReference(string memberName)
	{
		// When disableOnNull is off, the missing reference is left as it is and nothing is logged.
		if (disableOnNull)
		{
			Debug.LogError($"[{name}] Suppressing NullReferenceException: {memberName} is missing. Disabling AutoHandPlayer to prevent physics errors.");
			targetPlayer.enabled = false;
			enabled = false;
		}
	}

	/// <summary>
	/// Manually re-enables the player after external scene initialization is complete.
	/// </summary>
	public void ManualEnable()
	{
		// Re-enables both components without running ValidateReferences again.
		if (targetPlayer != null)
		{
			targetPlayer.enabled = true;
			enabled = true;
		}
	}
}
