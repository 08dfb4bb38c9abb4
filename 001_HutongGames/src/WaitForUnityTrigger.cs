/*
 * Fungus command that pauses its block until Trigger or InvokeTrigger is called on it, or until
 * the static GlobalTrigger continues every command currently waiting. OnEnter sets isWaiting and
 * adds the instance to a static list. Trigger and OnStopExecuting clear the flag and remove the
 * instance, so a Trigger outside an active wait does nothing. The list is emptied at startup
 * before the first scene loads, so entries from an earlier play session do not linger.
 */
using System.Collections.Generic;
using UnityEngine;
using Fungus;

[CommandInfo("Custom",
             "Wait For Unity Trigger",
             "Waits until an external UnityEvent or method call is triggered, then continues the block.",
             0)]
public class WaitForUnityTrigger : Command
{
    // 実行中のコマンドを保持するリスト
    private static readonly List<WaitForUnityTrigger> activeWaiters = new List<WaitForUnityTrigger>();

    [System.Serializable]
    public class TriggerEvent : UnityEngine.Events.UnityEvent { }

    // Inspector 用（外部から紐づけたい場合のためにこのコマンド自体も持っておく）
    [Tooltip("Inspector から直接発火させたい場合に使用")]
    public TriggerEvent onExternalTrigger;

    [Header("Debug")]
    [SerializeField] bool enableDebugLog = false;

    bool isWaiting = false;

    // シーン読み込み前に静的リストを初期化
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void ResetStaticState()
    {
        activeWaiters.Clear();
    }

    public override void OnEnter()
    {
        isWaiting = true;
        // Re-entering the same command does not add a second entry.
        if (!activeWaiters.Contains(this))
        {
            activeWaiters.Add(this);
        }
        Log("OnEnter: Now waiting for trigger...");
    }

    public override void OnStopExecuting()
    {
        // リストから自分を消去
        Cleanup();
        base.OnStopExecuting();
    }

    /// <summary>
    /// UnityEvent の Inspector から指定可能
    /// </summary>
    public void Trigger()
    {
        if (!isWaiting) return;
        
        // Clearing before Continue means a repeated Trigger on the same command is ignored.
        Cleanup(); // 処理開始後はリストから削除
        Log("Trigger() -> Continue");
        Continue(); // Fungus 正式API
    }

    public void InvokeTrigger()
    {
        Trigger();
    }

    /// <summary>
    /// 【推奨】現在アクティブな全てのコマンドを一度にクリアする
    /// </summary>
    public static void GlobalTrigger()
    {
        if (activeWaiters.Count == 0)
        {
            Debug.Log("[WaitForUnityTrigger] GlobalTrigger ignored: No commands are currently waiting.");
            return;
        }

        // 逆走査で回す（実行の副作用でリストが変わるため）
        for (int i = activeWaiters.Count - 1; i >= 0; i--)
        {
            // Unity's == also reports destroyed commands as null, so they are skipped.
            if (activeWaiters[i] != null)
            {
                activeWaiters[i].Trigger();
            }
        }
    }

    // 実行終了時にリストから除く処理を共通化
    private void Cleanup()
    {
        isWaiting = false;
        activeWaiters.Remove(this);
    }

    public override string GetSummary()
    {
        return "Waits for external trigger (Only while command is active)";
    }

    public override Color GetButtonColor()
    {
        return new Color32(240, 220, 200, 255);
    }

    void Log(string msg)
    {
        if (enableDebugLog)
            Debug.Log($"[WaitForUnityTrigger] {msg}", this.gameObject);
    }
}
