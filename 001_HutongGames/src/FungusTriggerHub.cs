/*
 * Gives inspector UnityEvents a component method, TriggerNext, that optionally logs and then calls
 * WaitForUnityTrigger.GlobalTrigger.
 */
using UnityEngine;

[AddComponentMenu("Fungus/Custom/Fungus Trigger Hub")]
public class FungusTriggerHub : MonoBehaviour
{
    [Header("Debug")]
    [SerializeField] private bool enableDebugLog = false;

    public void TriggerNext()
    {
        if (enableDebugLog)
        {
            Debug.Log("[FungusTriggerHub] TriggerNext() called", this);
        }

        WaitForUnityTrigger.GlobalTrigger();
    }
}
