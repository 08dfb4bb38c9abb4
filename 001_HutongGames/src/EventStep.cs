using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// One step of SequentialEventExecutor: the event it raises, then the wait in seconds before the next step.
/// </summary>
[System.Serializable]
public class EventStep
{
    public UnityEvent OnExecute = new UnityEvent();
    [Min(0f)] public float DelayAfter;
}
