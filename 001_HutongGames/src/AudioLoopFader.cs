/*
 * Sets an AudioSource to defaultVolume on wake. StartFade then moves it linearly from its current
 * volume to targetVolume over fadeDuration. Each call cancels a running fade first, so the new
 * fade begins wherever the old one stopped. The fade advances in physics steps, not rendered
 * frames.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioLoopFader : MonoBehaviour
{
	[Header("Initial Settings")]
	[SerializeField]
	[Range(0.0f, 1.0f)]
	[Tooltip("起動時の初期音量 (0.0 - 1.0)")]
	private float defaultVolume = 1.0f;

	[Header("Fade Parameters")]
	[SerializeField]
	[Range(0.0f, 1.0f)]
	[Tooltip("フェード後の目標音量 (0.0 - 1.0)")]
	private float targetVolume = 0.2f;

	[SerializeField]
	[Range(0.0f, 10.0f)]
	[Tooltip("目標音量に到達するまでの時間 (秒)")]
	private float fadeDuration = 2.0f;

	private AudioSource _audioSource;
	private Coroutine _fadeCoroutine;
	private WaitForFixedUpdate _waitFixedUpdate;

	private void Awake()
	{
		if (!TryGetComponent(out _audioSource))
		{
			Debug.LogError($"[{name}] AudioSource component is missing.");
			enabled = false;
			return;
		}

		_waitFixedUpdate = new WaitForFixedUpdate();
		_audioSource.volume = defaultVolume;
	}

	private void OnDisable()
	{
		StopCurrentFade();
	}

	public void StartFade()
	{
		// StartCoroutine cannot run on an inactive object, so the call is ignored then.
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		StopCurrentFade();
		_fadeCoroutine = StartCoroutine(FadeRoutine(targetVolume, fadeDuration));
	}

	private IEnumerator FadeRoutine(float target, float duration)
	{
		float startVolume = _audioSource.volume;
		float elapsed = 0.0f;

		// A zero duration sets the target at once and avoids dividing by zero.
		if (duration <= Mathf.Epsilon)
		{
			_audioSource.volume = target;
			yield break;
		}

		while (elapsed < duration)
		{
			elapsed += Time.fixedDeltaTime;
			// Example: fading from 1.0 to 0.2 over 2 s gives progress 0.5 and volume 0.6 after 1
			// s.
			float progress = elapsed / duration;

			_audioSource.volume = Mathf.Lerp(startVolume, target, progress);
			yield return _waitFixedUpdate;
		}

		_audioSource.volume = target;
		_fadeCoroutine = null;
	}

	private void StopCurrentFade()
	{
		if (_fadeCoroutine != null)
		{
			StopCoroutine(_fadeCoroutine);
			_fadeCoroutine = null;
		}
	}
}
