/*
 * Forwards a configured index to an SfxAudioManager's RequestPlay, and does nothing when no
 * manager was assigned.
 */
using UnityEngine;

public class AudioSfxTrigger : MonoBehaviour
{
	[Header("References")]
	[SerializeField]
	private SfxAudioManager manager; // マネージャーをここに指定

	[Header("Trigger Settings")]
	[SerializeField]
	[Tooltip("マネージャーのLibrary内にある要素番号を指定")]
	private int sfxIndex;

	private void Awake()
	{
		if (manager == null)
		{
			Debug.LogError($"[{name}] SfxAudioManager is not assigned.");
			enabled = false;
		}
	}

	public void PlaySfx()
	{
		// Awake clears enabled when the manager is missing.
		if (!enabled)
		{
			return;
		}
		manager.RequestPlay(sfxIndex);
	}
}
