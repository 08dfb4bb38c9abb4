/*
 * Fades a playing AudioSource linearly from its current volume to silence, then stops it and
 * raises onFadeComplete. StartFadeOut captures the start volume and resets the timer. Update
 * advances the fade each frame while isFading is set.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AudioSource))]
public class AudioFader : MonoBehaviour
{
	[Header("Settings")]
	[SerializeField]
	[Range(0.1f, 10.0f)]
	[Tooltip("フェードアウトにかかる時間（秒）")]
	private float fadeDuration = 1.0f;

	[Header("Events")]
	[SerializeField]
	private UnityEvent onFadeComplete;

	private AudioSource targetSource;
	private float startVolume;
	private float timer;
	private bool isFading = false;

	private void Awake()
	{
		if (!TryGetComponent(out targetSource))
		{
			Debug.LogError($"[{name}] AudioSource missing.");
			enabled = false;
			return;
		}
	}

	private void Update()
	{
		if (!isFading)
		{
			return;
		}

		timer += Time.deltaTime;
		float progress = timer / fadeDuration;

		if (progress >= 1.0f)
		{
			CompleteFade();
		}
		else
		{
			// Example: with start 0.8 and a 1 s duration, the volume at 0.25 s is 0.6.
			targetSource.volume = Mathf.Lerp(startVolume, 0.0f, progress);
		}
	}

	public void StartFadeOut()
	{
		if (targetSource == null || !targetSource.isPlaying)
		{
			return;
		}

		startVolume = targetSource.volume;
		timer = 0.0f;
		isFading = true;
	}

	private void CompleteFade()
	{
		targetSource.volume = 0.0f;
		targetSource.Stop();
		isFading = false;

		onFadeComplete?.Invoke();
	}

	private void OnDisable()
	{
		// The volume stays wherever the fade left off.
		isFading = false;
	}
}
