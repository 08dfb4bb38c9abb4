/*
 * Pauses a looping AudioSource while a watched target AudioSource plays, and resumes it once the
 * target stops. Update polls both sources every frame. _isPausedByTarget marks a pause this
 * component made, so only that pause is undone. PlayTarget and StopTarget start and stop the
 * target.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioExclusiveController : MonoBehaviour
{
	[Header("Audio Settings")]
	[SerializeField]
	[Tooltip("再生を監視する対象のオーディオソース")]
	private AudioSource targetSource;

	[SerializeField]
	[Tooltip("ループ再生を行う自身のオーディオソース")]
	private AudioSource loopSource;

	/// <summary>
	/// Set only when Update pauses the loop, so a loop that was never playing is not started when
	/// the target stops.
	/// </summary>
	private bool _isPausedByTarget = false;

	private void Awake()
	{
		if (targetSource == null)
		{
			Debug.LogError($"[{name}] TargetSource is not assigned.");
			enabled = false;
			return;
		}

		if (loopSource == null)
		{
			TryGetComponent(out loopSource);
		}

		if (loopSource == null)
		{
			Debug.LogError($"[{name}] LoopSource is not assigned.");
			enabled = false;
			return;
		}
	}

	private void Update()
	{
		bool isTargetPlaying = targetSource.isPlaying;

		// ターゲットが再生中なら自身は一時停止
		if (isTargetPlaying && loopSource.isPlaying)
		{
			loopSource.Pause();
			_isPausedByTarget = true;
		}
		// ターゲットが停止し、かつ一時停止していた状態なら再開
		else if (!isTargetPlaying && _isPausedByTarget)
		{
			loopSource.UnPause();
			_isPausedByTarget = false;
		}
	}

	public void PlayTarget()
	{
		if (targetSource != null)
		{
			targetSource.Play();
		}
	}

	public void StopTarget()
	{
		if (targetSource != null)
		{
			targetSource.Stop();
		}
	}
}
