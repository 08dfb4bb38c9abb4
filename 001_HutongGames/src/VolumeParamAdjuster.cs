/*
 * Sets one exposed AudioMixer parameter in decibels, either directly or from a linear 0–1 level
 * converted as 20·log10, with the result held between -80 and 0 dB.
 */
using UnityEngine;
using UnityEngine.Audio;

[DisallowMultipleComponent]
public sealed class VolumeParamAdjuster : MonoBehaviour
{
    [Header("Audio Components")]
    [SerializeField]
    [Tooltip("制御対象のAudioMixer")]
    private AudioMixer targetMixer;

    [Header("Parameter Settings")]
    [SerializeField]
    [Tooltip("AudioMixer内でExposeしたパラメータ名")]
    private string exposedParameterName = "MasterVolume";

    [SerializeField]
    [Range(0.0001f, 1.0f)]
    [Tooltip("線形入力(0.0~1.0)の下限値。0に近づくほど消音(-80dB)に近づく")]
    private float minLinearValue = 0.0001f;

    private const float MinDecibels = -80f;
    private const float MaxDecibels = 0f;
    private const float DecibelConversionFactor = 20f;

    private void Awake()
    {
        if (targetMixer == null)
        {
            Debug.LogError($"[{nameof(VolumeParamAdjuster)}] targetMixer is null on {gameObject.name}.", this);
            enabled = false;
            return;
        }

        if (string.IsNullOrEmpty(exposedParameterName))
        {
            Debug.LogError($"[{nameof(VolumeParamAdjuster)}] exposedParameterName is empty on {gameObject.name}.", this);
            enabled = false;
        }
    }

    /// <summary>
    /// Set the value between 0 and 1
    /// </summary>
    public void SetVolumeLinear(float linearValue)
    {
        // The upper bound works out to 1, so the input is held between minLinearValue and 1.
        var clampedLinear = Mathf.Clamp(linearValue, minLinearValue, MaxDecibels + 1f);
        // Examples: 1 gives 0 dB, 0.5 gives about -6 dB, and the default floor of 0.0001 gives -80
        // dB; the floor also keeps Log10 away from zero.
        var targetDb = Mathf.Log10(clampedLinear) * DecibelConversionFactor;
        var clampedDb = Mathf.Clamp(targetDb, MinDecibels, MaxDecibels);

        // SetFloat reports failure through its bool result, for example when the name is not
        // exposed on the mixer, and that result is not used here.
        targetMixer.SetFloat(exposedParameterName, clampedDb);
    }

    /// <summary>
    /// Set Db directly [-80, 0]
    /// </summary>
    public void SetVolumeDecibels(float decibels)
    {
        var clampedDb = Mathf.Clamp(decibels, MinDecibels, MaxDecibels);
        targetMixer.SetFloat(exposedParameterName, clampedDb);
    }
}
