/*
 * An asset holding one tuning value: a duration in seconds, limited to 0.1–5 in the Inspector.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "VRMassage/Gauge Lerp Settings", fileName = "GaugeLerpSettings")]
public class GaugeLerpSettings : ScriptableObject
{
    [Tooltip("ゲージが目標値に達するまでの秒数")]
    [Range(0.1f, 5f)]
    public float leapDuration = 1.5f;
}
