// Stand-in for PlayMaker's PlayMakerFSM component and its trigger proxies: runs its Fsm from the engine's messages.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    Fsm fsm;

    public Fsm Fsm => fsm ??= new Fsm(this);
    public string FsmName { get => Fsm.Name; set => Fsm.Name = value; }
    public string ActiveStateName => Fsm.ActiveStateName;

    public void SendEvent(string eventName) => Fsm.Event(eventName);

    // Sends the event to every FSM in the scene.
    public static void BroadcastEvent(string eventName)
    {
        foreach (var f in FindObjectsOfType<PlayMakerFSM>())
            if (f.enabled) f.Fsm.Event(eventName);
    }

    // The proxy component of type T on the object, added when missing.
    public static T GetEventHandlerComponent<T>(GameObject go) where T : PlayMakerProxyBase
    {
        if (go == null) return null;
        var proxy = go.GetComponent<T>();
        return proxy != null ? proxy : go.AddComponent<T>();
    }

    void Start() => Fsm.Start();
    void Update() => Fsm.ForEachActive(a => a.OnUpdate());
    void LateUpdate() => Fsm.ForEachActive(a => a.OnLateUpdate());
    void FixedUpdate() => Fsm.ForEachActive(a => a.OnFixedUpdate());
    void OnTriggerEnter(Collider other) => Fsm.ForEachActive(a => a.DoTriggerEnter(other));
    void OnTriggerStay(Collider other) => Fsm.ForEachActive(a => a.DoTriggerStay(other));
    void OnTriggerExit(Collider other) => Fsm.ForEachActive(a => a.DoTriggerExit(other));
    void OnCollisionEnter(Collision collisionInfo) => Fsm.ForEachActive(a => a.DoCollisionEnter(collisionInfo));
    void OnCollisionStay(Collision collisionInfo) => Fsm.ForEachActive(a => a.DoCollisionStay(collisionInfo));
    void OnCollisionExit(Collision collisionInfo) => Fsm.ForEachActive(a => a.DoCollisionExit(collisionInfo));
}

// A component that forwards one physics message of its object to the callbacks added to it.
public abstract class PlayMakerProxyBase : MonoBehaviour
{
    public delegate void TriggerEvent(Collider other);

    readonly List<TriggerEvent> triggerCallbacks = new List<TriggerEvent>();

    public void AddTriggerEventCallback(TriggerEvent callback) => triggerCallbacks.Add(callback);

    public void RemoveTriggerEventCallback(TriggerEvent callback) => triggerCallbacks.Remove(callback);

    protected void ForwardTrigger(Collider other)
    {
        foreach (var c in triggerCallbacks.ToArray()) c(other);
    }
}

public class PlayMakerTriggerEnter : PlayMakerProxyBase
{
    void OnTriggerEnter(Collider other) => ForwardTrigger(other);
}

public class PlayMakerTriggerStay : PlayMakerProxyBase
{
    void OnTriggerStay(Collider other) => ForwardTrigger(other);
}

public class PlayMakerTriggerExit : PlayMakerProxyBase
{
    void OnTriggerExit(Collider other) => ForwardTrigger(other);
}
