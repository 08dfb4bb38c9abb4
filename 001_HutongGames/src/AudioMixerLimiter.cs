/*
 * Writes a linear volume, capped by _maxVolumeLimit, to an exposed AudioMixer parameter in
 * decibels. UpdateMixerVolume handles runtime requests. OnValidate pushes the cap itself to the
 * mixer whenever inspector values change. Values at or below 0.0001 map to -80 dB, which equals
 * log10(0.0001) × 20, so the curve has no jump.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioMixerLimiter : MonoBehaviour
{
	[System.Serializable]
	public struct LimitRequest
	{
		[Range(0.0f, 1f)]
		public float targetVolume;
	}

	[Header("References")]
	[SerializeField]
	private AudioMixer _mixer;

	[SerializeField]
	[Tooltip("ExposedされたAudioMixerのパラメータ名")]
	private string _parameterName = "MasterVolume";

	[Header("Clamping")]
	[SerializeField]
	[Range(0.0f, 1.0f)]
	[Tooltip("全体の最大音量制限 (0-1)")]
	private float _maxVolumeLimit = 1.0f;

	private void Awake()
	{
		if (_mixer == null)
		{
			Debug.LogError($"[{name}] AudioMixer is not assigned.");
			enabled = false;
			return;
		}
	}

	/// <summary>
	/// Example: a request of 0.8 with a limit of 0.5 is cut to 0.5, about -6 dB.
	/// </summary>
	public void UpdateMixerVolume(LimitRequest request)
	{
		// 入力された値を、インスペクタで設定した上限でクランプ
		float clampedLinear = Mathf.Min(request.targetVolume, _maxVolumeLimit);
		
		// リニア値(0.0 - 1.0)をデシベルに変換
		// log10(x) * 20 は振幅比からデシベルへの変換式
		// 0の場合は対数が-infになるため、ミュー相当の-80dBに設定
		float decibel = clampedLinear > 0.0001f 
			? Mathf.Log10(clampedLinear) * 20f 
			: -80f;

		_mixer.SetFloat(_parameterName, decibel);
	}

	/// <summary>
	/// エディタ上での数値変更時に、プレビュー的に制限を適用する
	/// </summary>
	private void OnValidate()
	{
		if (_mixer != null && !string.IsNullOrEmpty(_parameterName))
		{
			float clampedLinear = _maxVolumeLimit;
			float decibel = clampedLinear > 0.0001f 
				? Mathf.Log10(clampedLinear) * 20f 
				: -80f;
			_mixer.SetFloat(_parameterName, decibel);
		}
	}
}
