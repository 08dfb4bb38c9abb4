/*
 * Controls one AudioSource's volume through named presets, an index, a mute toggle or a stop, and
 * mirrors each value to an optional mixer parameter in decibels. Every public entry funnels into
 * ApplyVolume. ApplyVolume starts playback for a positive volume, stops it at zero, and remembers
 * the last positive volume so TogglePlayback can restore it.
 */
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class AudioVolumePresetManager : MonoBehaviour
{
	[System.Serializable]
	public struct VolumePreset
	{
		public string name;
		[Range(0.0f, 1.0f)]
		public float volume;
	}

	[Header("Target Settings")]
	[Tooltip("制御対象のAudioSource。未指定の場合は自身から取得します。")]
	[SerializeField]
	private AudioSource audioSource;

	[Header("Mixer Settings (Optional)")]
	[Tooltip("連動させるAudioMixer（任意）")]
	[SerializeField]
	private AudioMixer audioMixer;

	[Tooltip("AudioMixer内でExposed設定されたパラメータ名")]
	[SerializeField]
	private string mixerParameterName = "MasterVolume";

	[Header("Volume Presets")]
	[Tooltip("音量プリセットのリスト")]
	[SerializeField]
	private VolumePreset[] volumePresets = new VolumePreset[]
	{
		new VolumePreset { name = "Mute", volume = 0.0f },
		new VolumePreset { name = "Low", volume = 0.3f },
		new VolumePreset { name = "Standard", volume = 0.7f },
		new VolumePreset { name = "Max", volume = 1.0f }
	};

	private const float MIN_VOLUME_CLAMP = 0.0001f;
	/// <summary>
	/// Only positive volumes are stored here, so muting never overwrites the volume to restore.
	/// </summary>
	private float lastActiveVolume = 0.7f;

	private void Awake()
	{
		if (audioSource == null && !TryGetComponent(out audioSource))
		{
			Debug.LogError("[AudioVolumePresetManager] AudioSource not found on this GameObject.", this);
			enabled = false;
			return;
		}

		// 初期値のバックアップ（0以下なら標準値を保持）
		if (audioSource.volume > 0.0f)
		{
			lastActiveVolume = audioSource.volume;
		}
	}

	public void TogglePlayback()
	{
		if (!enabled)
		{
			return;
		}

		// Example: while playing at 0.3, the first call mutes and stops the source, and the next
		// plays it again at 0.3.
		if (audioSource.isPlaying && audioSource.volume > 0.0f)
		{
			ApplyVolume(0.0f);
		}
		else
		{
			if (lastActiveVolume <= 0.0f)
			{
				lastActiveVolume = 0.7f; // フォールバック
			}
			ApplyVolume(lastActiveVolume);
		}
	}

	public void SetVolumeByName(string presetName)
	{
		if (!enabled)
		{
			return;
		}

		for (int i = 0; i < volumePresets.Length; i++)
		{
			// Names are compared exactly and case-sensitively, and the first match wins.
			if (volumePresets[i].name == presetName)
			{
				ApplyVolume(volumePresets[i].volume);
				return;
			}
		}

		Debug.LogWarning("[AudioVolumePresetManager] Preset not found.");
	}

	public void SetVolumeByIndex(int index)
	{
		if (!enabled)
		{
			return;
		}

		// Out-of-range indexes are ignored without a log.
		if (index >= 0 && index < volumePresets.Length)
		{
			ApplyVolume(volumePresets[index].volume);
		}
	}

	public void StopAndMute()
	{
		if (!enabled)
		{
			return;
		}

		ApplyVolume(0.0f);
	}

	private void ApplyVolume(float volume)
	{
		if (volume > 0.0f)
		{
			lastActiveVolume = volume;
			if (!audioSource.isPlaying)
			{
				audioSource.Play();
			}
		}

		audioSource.volume = volume;

		// AudioMixer の Expose 処理（外部から設定された場合のみ実行）
		if (audioMixer != null && !string.IsNullOrEmpty(mixerParameterName))
		{
			// Zero becomes 0.0001, so the mixer receives -80 dB instead of negative infinity.
			float clampedForLog = Mathf.Max(volume, MIN_VOLUME_CLAMP);
			float db = Mathf.Log10(clampedForLog) * 20.0f;
			audioMixer.SetFloat(mixerParameterName, db);
		}

		// The source is stopped after its volume is written, so a later positive volume restarts
		// it with Play.
		if (volume <= 0.0f && audioSource.isPlaying)
		{
			audioSource.Stop();
		}
	}
}
