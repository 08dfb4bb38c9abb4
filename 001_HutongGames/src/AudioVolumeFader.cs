/*
 * Fades an AudioSource, and optionally an exposed mixer parameter, to a target volume over a given
 * time. FadeTo replaces any running fade. FadeRoutine steps the volume once per frame through
 * ApplyVolume, starts playback for audible targets and stops it after a fade to zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class AudioVolumeFader : MonoBehaviour
{
	[Header("Target Settings")]
	[SerializeField] private AudioSource audioSource;

	[Header("Mixer Settings (Optional)")]
	[Tooltip("AudioMixer経由で制御したい場合に割り当て")]
	[SerializeField] private AudioMixer audioMixer;
	[Tooltip("Exposed Parameterの名前")]
	[SerializeField] private string mixerParameterName = "MasterVolume";

	private Coroutine _fadeRoutine;

	private void Awake()
	{
		if (audioSource == null && !TryGetComponent(out audioSource))
		{
			Debug.LogError("AudioSource not found on " + gameObject.name);
			enabled = false;
			return;
		}
	}

	public void FadeTo(float targetVolume, float duration)
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		if (_fadeRoutine != null)
		{
			StopCoroutine(_fadeRoutine);
		}

		_fadeRoutine = StartCoroutine(FadeRoutine(targetVolume, duration));
	}

	private IEnumerator FadeRoutine(float targetVolume, float duration)
	{
		float startVolume = audioSource.volume;
		float elapsed = 0f;

		if (!audioSource.isPlaying && targetVolume > 0.0f)
		{
			audioSource.Play();
		}

		// A duration of zero or less skips the loop and applies the target at once.
		while (elapsed < duration)
		{
			elapsed += Time.deltaTime;
			float newVolume = Mathf.Lerp(startVolume, targetVolume, elapsed / duration);

			ApplyVolume(newVolume);

			yield return null;
		}

		ApplyVolume(targetVolume);

		if (targetVolume <= 0.0f)
		{
			audioSource.Stop();
		}

		_fadeRoutine = null;
	}

	private void ApplyVolume(float volume)
	{
		audioSource.volume = volume;

		if (audioMixer != null && !string.IsNullOrEmpty(mixerParameterName))
		{
			// The same linear value in decibels: 0.75 gives about -2.5 dB, and 0 is floored to -80
			// dB.
			float db = Mathf.Log10(Mathf.Max(volume, 0.0001f)) * 20f;
			audioMixer.SetFloat(mixerParameterName, db);
		}
	}
}
