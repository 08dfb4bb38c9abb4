/*
 * Describes one delayed event for an invoker: the lookup name, the wait in seconds, which of four
 * UnityEvents fires with which stored argument, and the pending coroutine handle used to restart
 * or cancel it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class DelayedEventData
{
    public string eventName = "Event1";

    public float delaySeconds = 1.0f;

    public DelayEventType eventType = DelayEventType.NoArgument;

    public float floatArg = 0;

    public int intArg = 0;

    public string stringArg;

    public UnityEvent onDelayEvent;
    public UnityEvent<float> onDelayFloatEvent;
    public UnityEvent<int> onDelayIntEvent;
    public UnityEvent<string> onDelayStringEvent;
    
    // ★ 実行中のコルーチン参照（デバウンス処理用）
    [HideInInspector]
    public Coroutine runningCoroutine;
}
