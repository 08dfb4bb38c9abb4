// Stand-in for Fungus's Command and CommandInfo: one step of a Block; OnEnter starts it, Continue() lets the block move on.
using System;
using UnityEngine;

namespace Fungus
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandInfoAttribute : Attribute
    {
        public CommandInfoAttribute(string category, string commandName, string helpText, int priority = 0)
        {
            Category = category;
            CommandName = commandName;
            HelpText = helpText;
            Priority = priority;
        }

        public string Category { get; set; }
        public string CommandName { get; set; }
        public string HelpText { get; set; }
        public int Priority { get; set; }
    }

    public class Command : MonoBehaviour
    {
        [SerializeField] protected int itemId = -1;

        public virtual int ItemId { get { return itemId; } set { itemId = value; } }
        public virtual Block ParentBlock { get; set; }
        public virtual int CommandIndex { get; set; }
        // True from OnEnter until Continue, StopParentBlock or a stop of the block.
        public virtual bool IsExecuting { get; set; }

        public virtual Flowchart GetFlowchart()
        {
            Flowchart flowchart = ParentBlock != null ? ParentBlock.GetFlowchart() : null;
            return flowchart != null ? flowchart : GetComponent<Flowchart>();
        }

        public virtual string GetFlowchartLocalizationId()
        {
            Flowchart flowchart = GetFlowchart();
            return flowchart != null ? flowchart.LocalizationId : "";
        }

        // Ends this command; the block enters the next one (at once when called from OnEnter).
        public virtual void Continue()
        {
            if (!IsExecuting) return;
            IsExecuting = false;
            OnExit();
        }

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void OnReset() { }
        // Called when the block is stopped while this command runs.
        public virtual void OnStopExecuting() { }

        public virtual string GetSummary() { return ""; }
        public virtual Color GetButtonColor() { return Color.white; }
    }
}
