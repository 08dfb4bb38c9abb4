/*
 * Fungus command that marks itself waiting on entry. InvokeByEventId can be called on any
 * instance; it scans every Block on the same Flowchart object and continues each waiting command
 * whose eventId equals the given id, invoking its onTriggered first. Matching commands that are
 * not waiting are left alone.
 */
using UnityEngine;
using Fungus;

[CommandInfo("Custom",
             "Wait For Unity Trigger Multi",
             "同一Flowchart内の指定したIDを持つ待機ポイントを、外部イベントから進行させます。",
             0)]
[AddComponentMenu("")]
public class WaitForUnityTriggerMulti : Command
{
    [Header("Trigger Identity")]
    [Tooltip("この待機ポイントの識別子。外部から呼び出す際の名前になります。")]
    [SerializeField] private string eventId = "DefaultEvent";

    [Header("Callback")]
    [Tooltip("トリガー実行時、Blockが進行する直前に実行される追加イベントです。")]
    [SerializeField] private UnityEngine.Events.UnityEvent onTriggered;

    private bool _isWaiting = false;

    public string EventId => eventId;

    public override void OnEnter()
    {
        _isWaiting = true;
    }

    /// <summary>
    /// 同一Flowchart内で eventId が合致する待機中のコマンドをすべて進行させます。
    /// </summary>
    public void InvokeByEventId(string targetId)
    {
        // Null or empty ids are ignored without a message.
        if (string.IsNullOrEmpty(targetId)) return;

        var flowchart = GetFlowchart();
        if (flowchart == null) return;

        foreach (var block in flowchart.GetComponents<Block>())
        {
            var commands = block.CommandList;
            for (int i = 0; i < commands.Count; i++)
            {
                var waiter = commands[i] as WaitForUnityTriggerMulti;
                if (waiter != null && waiter.EventId == targetId)
                {
                    // Matches may sit in any block, so one call can advance several blocks that
                    // share this id.
                    waiter.InternalExecute();
                }
            }
        }
    }

    // --- Helper ---
    
    private void InternalExecute()
    {
        if (!_isWaiting) return;

        _isWaiting = false;
        onTriggered?.Invoke();
        Continue();
    }
}
