/*
 * Fires a DelayedEventData entry, picked by name or list position, after its delaySeconds: a
 * coroutine waits, then invokes the one UnityEvent matching eventType with the stored argument.
 * Each entry keeps its own coroutine handle, so triggering an entry again restarts only that
 * entry's wait. The cancel methods stop a pending wait without firing.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 複数のDelayedEventを持つinvoker。
/// InspectorでeventName, delaySeconds等を複数登録可能。
/// </summary>
public class MultiDelayedEventInvoker : MonoBehaviour
{
    public List<DelayedEventData> delayedEvents = new List<DelayedEventData>();

    public bool enableDebugLog = false;

    /// <summary> Inspectorでbuttonから呼ばれる想定(eventName指定) </summary>
    public void InvokeEventByName(string eventName)
    {
        // Find returns the first entry with that name, so with duplicate names the later entries
        // are reachable only by index.
        DelayedEventData ev = delayedEvents.Find(x => x.eventName == eventName);
        if (ev != null)
        {
            StartEventCoroutine(ev);
        }
        else if (enableDebugLog)
        {
            Debug.LogWarning($"[{nameof(MultiDelayedEventInvoker)}] イベント名 '{eventName}' が見つかりませんでした");
        }
    }

    /// <summary> Inspectorでbuttonから呼ばれる想定(index指定) </summary>
    public void InvokeEventByIndex(int index)
    {
        if (index >= 0 && index < delayedEvents.Count)
        {
            StartEventCoroutine(delayedEvents[index]);
        }
        else if (enableDebugLog)
        {
            Debug.LogWarning($"[{nameof(MultiDelayedEventInvoker)}] イベントインデックス {index} が不正です");
        }
    }

    private void StartEventCoroutine(DelayedEventData ev)
    {
        // デバウンス: 進行中のコルーチンがあればキャンセル
        if (ev.runningCoroutine != null)
        {
            // Triggers restart the wait rather than queue: with a 1 s delay, triggers at 0 s and
            // 0.6 s produce a single fire at 1.6 s.
            StopCoroutine(ev.runningCoroutine);
            if (enableDebugLog)
                Debug.Log($"[{nameof(MultiDelayedEventInvoker)}] イベント'{ev.eventName}'の既存コルーチンをキャンセル");
        }
        
        // 新しいコルーチンを開始し、参照を保存
        ev.runningCoroutine = StartCoroutine(DelayRoutine(ev));
    }

    private IEnumerator DelayRoutine(DelayedEventData ev)
    {
        if (enableDebugLog)
            Debug.Log($"[{nameof(MultiDelayedEventInvoker)}] '{ev.eventName}' {ev.delaySeconds}秒待機中…");

        // WaitForSeconds runs on scaled time, so a Time.timeScale of 0 holds the event until time
        // moves again.
        yield return new WaitForSeconds(ev.delaySeconds);

        if (enableDebugLog)
            Debug.Log($"[{nameof(MultiDelayedEventInvoker)}] '{ev.eventName}' UnityEvent発火");

        // 実行
        switch (ev.eventType)
        {
            // Only the UnityEvent and argument for the chosen eventType are used; an eventType
            // with no case below waits and then fires nothing.
            case DelayEventType.NoArgument:
                ev.onDelayEvent?.Invoke();
                break;
            case DelayEventType.Float:
                ev.onDelayFloatEvent?.Invoke(ev.floatArg);
                break;
            case DelayEventType.Int:
                ev.onDelayIntEvent?.Invoke(ev.intArg);
                break;
            case DelayEventType.String:
                ev.onDelayStringEvent?.Invoke(ev.stringArg);
                break;
        }
        
        // 완료 후 참조 클리어
        ev.runningCoroutine = null;
    }
    
    /// <summary>
    /// 指定したイベントの遅延処理をキャンセルする
    /// </summary>
    public void CancelEventByName(string eventName)
    {
        // Cancelling an entry that is missing or has no pending wait does nothing and logs
        // nothing.
        DelayedEventData ev = delayedEvents.Find(x => x.eventName == eventName);
        if (ev != null && ev.runningCoroutine != null)
        {
            StopCoroutine(ev.runningCoroutine);
            ev.runningCoroutine = null;
            if (enableDebugLog)
                Debug.Log($"[{nameof(MultiDelayedEventInvoker)}] イベント'{eventName}'の遅延をキャンセル");
        }
    }
    
    /// <summary>
    /// 指定したインデックスのイベントの遅延処理をキャンセルする
    /// </summary>
    public void CancelEventByIndex(int index)
    {
        if (index >= 0 && index < delayedEvents.Count)
        {
            DelayedEventData ev = delayedEvents[index];
            if (ev.runningCoroutine != null)
            {
                StopCoroutine(ev.runningCoroutine);
                ev.runningCoroutine = null;
                if (enableDebugLog)
                    Debug.Log($"[{nameof(MultiDelayedEventInvoker)}] イベントインデックス{index}の遅延をキャンセル");
            }
        }
    }
}
