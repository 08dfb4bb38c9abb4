/*
 * Holds a target volume for an AudioSource and writes it to the source on wake, on enable, and
 * whenever SetTargetLoudness supplies a new scale. ApplyNormalizedVolume clamps the value between
 * 0 and _maxGainMultiplier before assigning it.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioLoudnessNormalizer : MonoBehaviour
{
	[System.Serializable]
	public struct VolumeAdjustment
	{
		[Range(0.0f, 1.0f)]
		public float scale;
	}

	[Header("Normalization Settings")]
	[SerializeField]
	[Range(0.0f, 1.0f)]
	[Tooltip("このオーディオが「だいたいこれくらい」で聞こえるべき基準値")]
	private float _targetLoudness = 0.5f;

	[SerializeField]
	[Tooltip("元の音源が小さすぎる場合に持ち上げる最大倍率")]
	private float _maxGainMultiplier = 2.0f;

	private AudioSource _audioSource;

	private void Awake()
	{
		if (!TryGetComponent(out _audioSource))
		{
			Debug.LogError($"[{name}] AudioSource missing.");
			enabled = false;
			return;
		}

		ApplyNormalizedVolume(_targetLoudness);
	}

	public void SetTargetLoudness(VolumeAdjustment request)
	{
		_targetLoudness = request.scale;
		ApplyNormalizedVolume(_targetLoudness);
	}

	private void ApplyNormalizedVolume(float target)
	{
		if (_audioSource == null)
		{
			return;
		}

		// Example: target 0.5 with the default cap of 2 gives 0.5, while a cap of 0.3 would give
		// 0.3.
		float calculatedVolume = Mathf.Clamp(target, 0.0f, _maxGainMultiplier);
		_audioSource.volume = calculatedVolume;
	}

	private void OnEnable()
	{
		ApplyNormalizedVolume(_targetLoudness);
	}
}
