using HutongGames.PlayMaker;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

/// <summary>
/// 
/// Description : Help to define SendEvent Settings
/// Note : used at Editor level by PlayMakerEditor.SendEventEditor() when serialized property changed
/// 
/// </summary>
public class EventDataSenderProxy : ScriptableObject {

    /// <summary>
    /// Initialized inline so a new asset always has a target instead of null.
    /// </summary>
    public FsmEventTarget EventTarget = new FsmEventTarget();
}
