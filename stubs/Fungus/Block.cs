// Stand-in for Fungus's Block: a named list of commands on the Flowchart's GameObject, run in order by a coroutine.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
    public class Block : MonoBehaviour
    {
        [SerializeField] protected string blockName = "New Block";
        [SerializeField] protected List<Command> commandList = new List<Command>();

        private bool executing;
        private int runId;

        public virtual string BlockName { get { return blockName; } set { blockName = value; } }
        public virtual List<Command> CommandList { get { return commandList; } }
        public virtual Command ActiveCommand { get; protected set; }

        public virtual bool IsExecuting() { return executing; }

        public virtual Flowchart GetFlowchart() { return GetComponent<Flowchart>(); }

        internal void StartExecution()
        {
            executing = true;
            runId++;
            StartCoroutine(Execute(runId));
        }

        private IEnumerator Execute(int id)
        {
            for (int i = 0; i < commandList.Count; i++)
            {
                Command command = commandList[i];
                if (command == null || !command.enabled) continue;

                ActiveCommand = command;
                command.ParentBlock = this;
                command.CommandIndex = i;
                command.IsExecuting = true;
                command.OnEnter();

                // A command that continued inside OnEnter lets the next one start in the same frame.
                while (id == runId && command.IsExecuting)
                    yield return null;
                if (id != runId) yield break;
            }

            ActiveCommand = null;
            executing = false;
        }

        public virtual void Stop()
        {
            if (!executing) return;
            executing = false;
            runId++;
            Command command = ActiveCommand;
            ActiveCommand = null;
            if (command != null && command.IsExecuting)
            {
                command.IsExecuting = false;
                command.OnStopExecuting();
            }
        }

        // Deactivating the flowchart ends the coroutine, so the run is stopped with it.
        protected virtual void OnDisable()
        {
            Stop();
        }
    }
}
