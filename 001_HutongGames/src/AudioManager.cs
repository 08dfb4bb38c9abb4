/*
 * Sets the exposed BGM and SE mixer parameters from linear 0–1 values, converted to decibels.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
	[SerializeField] private AudioMixer mixer;

	private const string BGM_PARAM = "BGMVolume";
	private const string SE_PARAM = "SEVolume";

	public void SetBGMVolume(float normalized)
	{
		mixer.SetFloat(BGM_PARAM, LinearToDb(normalized));
	}

	public void SetSEVolume(float normalized)
	{
		mixer.SetFloat(SE_PARAM, LinearToDb(normalized));
	}

	private float LinearToDb(float value)
	{
		// 1 gives 0 dB and 0.5 about -6 dB; 0 is floored to 0.0001, which gives -80 dB.
		return Mathf.Log10(Mathf.Max(value, 0.0001f)) * 20f;
	}
}
