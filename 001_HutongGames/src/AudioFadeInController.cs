/*
 * Fades an AudioSource in from startVolume to targetVolume over fadeDuration seconds.
 * PlayWithFadeIn first cancels any running fade through StopFade, then starts FadeRoutine.
 * FadeRoutine resets the volume, starts playback if the source is stopped and steps the volume
 * once per frame. Disabling the component stops the fade at its current volume.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioFadeInController : MonoBehaviour
{
	[Header("Volume Settings")]
	[SerializeField]
	[Range(0.0f, 1.0f)]
	[Tooltip("最終的に到達する音量 (0.0 - 1.0)")]
	private float targetVolume = 1.0f;

	[SerializeField]
	[Range(0.0f, 1.0f)]
	[Tooltip("開始時の音量 (0.0 - 1.0)")]
	private float startVolume = 0.0f;

	[Header("Fade Duration")]
	[SerializeField]
	[Range(0.1f, 100.0f)]
	[Tooltip("フェードインにかかる時間（最大100秒まで設定可能）")]
	private float fadeDuration = 10.0f;

	private AudioSource _audioSource;
	private Coroutine _fadeCoroutine;
	private WaitForEndOfFrame _waitForEndOfFrame;

	private void Awake()
	{
		if (!TryGetComponent(out _audioSource))
		{
			Debug.LogError($"[{name}] AudioSource component is missing. Disabling script.");
			enabled = false;
			return;
		}

		_waitForEndOfFrame = new WaitForEndOfFrame();
		_audioSource.volume = startVolume;
	}

	private void OnDisable()
	{
		StopFade();
	}

	public void PlayWithFadeIn()
	{
		StopFade();
		_fadeCoroutine = StartCoroutine(FadeRoutine());
	}

	public void StopFade()
	{
		if (_fadeCoroutine != null)
		{
			StopCoroutine(_fadeCoroutine);
			_fadeCoroutine = null;
		}
	}

	private IEnumerator FadeRoutine()
	{
		float elapsedTime = 0.0f;
		_audioSource.volume = startVolume;

		if (!_audioSource.isPlaying)
		{
			_audioSource.Play();
		}

		while (elapsedTime < fadeDuration)
		{
			elapsedTime += Time.deltaTime;
			// Linear progress: with start 0, target 1 and 10 s, the volume after 2.5 s is 0.25.
			float progress = Mathf.Clamp01(elapsedTime / fadeDuration);
			_audioSource.volume = Mathf.Lerp(startVolume, targetVolume, progress);

			yield return _waitForEndOfFrame;
		}

		// Sets the exact end value, and clearing the handle lets StopFade skip a finished fade.
		_audioSource.volume = targetVolume;
		_fadeCoroutine = null;
	}
}
