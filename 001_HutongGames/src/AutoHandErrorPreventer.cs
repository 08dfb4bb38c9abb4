/*
 * Reactivates a target GameObject, this one by default, by deactivating it and activating it
 * again. This runs once at wake and again whenever OnExternalTrigger is called. The early
 * execution order runs the first cycle ahead of scripts with a later order.
 */
using UnityEngine;

/// <summary>
/// Order Of Executionの恩恵を受けられない外部インポートスクリプト(AutoHand)向けの強制リロード用クラス。
/// SceneStartなどから外部トリガーで確実に実行することを想定したもの。
/// </summary>
[DefaultExecutionOrder(-9999)]
public class AutoHandErrorPreventer : MonoBehaviour
{
	[Header("Target")]
	[SerializeField]
	[Tooltip("AutoHandPlayerがアタッチされているオブジェクト")]
	private GameObject targetPlayer;

	private void Awake()
	{
		if (targetPlayer == null)
		{
			targetPlayer = gameObject;
		}

		EnsureEssentialReferences();
	}

	private void EnsureEssentialReferences()
	{
		if (targetPlayer.activeInHierarchy)
		{
			targetPlayer.SetActive(false);
			targetPlayer.SetActive(true);
		}
	}

	/// <summary>
	/// 外部（UnityのSceneStartイベントなど）から呼び出され、強制リセットを実行する
	/// </summary>
	public void OnExternalTrigger()
	{
		// Unlike the wake path, this also activates a target that was inactive.
		if (targetPlayer != null)
		{
			targetPlayer.SetActive(false);
			targetPlayer.SetActive(true);
		}
	}
}
