/*
 * Writes alphaValue into the _AlphaMaskValue float of an assigned lilToon material, both when
 * enabled and whenever SetAlphaValue runs.
 */
using UnityEngine;

public class LilToonAlphaAdjuster : MonoBehaviour
{
    [SerializeField]
    private Material targetMaterial;
    [SerializeField]
    private float alphaValue = 1f;
    private void OnEnable()
    {
        AdjustAlphaTransparency();
    }
    private void AdjustAlphaTransparency()
    {
        if (targetMaterial != null && targetMaterial.shader.name.Contains("lilToon"))
        {
            targetMaterial.SetFloat("_AlphaMaskValue", alphaValue);
        }
        else
        {
            Debug.LogWarning("Target material is not set or is not using lilToon shader.");
        }
    }

    public void SetAlphaValue(float value)
    {
        // Inspector values are not clamped, but values passed in here end up between 0 and 1.
        alphaValue = Mathf.Clamp01(value);
        AdjustAlphaTransparency();
    }
}
