// Stand-in for Fungus's Flowchart: holds Blocks (components on its GameObject) by name and typed variables by key, and runs blocks.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Fungus
{
    public class Flowchart : MonoBehaviour
    {
        [SerializeField] protected string localizationId = "";

        private readonly Dictionary<string, object> variables = new Dictionary<string, object>();
        private int nextItemId;

        public virtual string LocalizationId
        {
            get { return string.IsNullOrEmpty(localizationId) ? GetName() : localizationId; }
        }

        public virtual string GetName() { return gameObject.name; }

        // Host: adds a Block named blockName with these commands (components the host created, normally on this object).
        public Block HostAddBlock(string blockName, params Command[] commands)
        {
            Block block = gameObject.AddComponent<Block>();
            block.BlockName = blockName;
            foreach (Command command in commands)
            {
                command.ParentBlock = block;
                command.ItemId = nextItemId++;
                block.CommandList.Add(command);
            }
            return block;
        }

        public virtual Block FindBlock(string blockName)
        {
            foreach (Block block in GetComponents<Block>())
            {
                if (block.BlockName == blockName) return block;
            }
            return null;
        }

        public virtual bool ExecuteBlock(string blockName)
        {
            Block block = FindBlock(blockName);
            if (block == null)
            {
                Debug.LogError("Block " + blockName + " does not exist");
                return false;
            }
            return ExecuteBlock(block);
        }

        /// <summary>
        /// This stub always starts at the block's first command, takes no completion callback and
        /// does not check that the block is on this flowchart's GameObject, a check Fungus's
        /// ExecuteBlock makes and reports as an error.
        /// </summary>
        public virtual bool ExecuteBlock(Block block)
        {
            if (block == null)
            {
                Debug.LogError("Block must not be null");
                return false;
            }
            if (!block.isActiveAndEnabled)
            {
                Debug.LogWarning("Block " + block.BlockName + " is not active");
                return false;
            }
            if (block.IsExecuting())
            {
                Debug.LogWarning("Block " + block.BlockName + " is already executing");
                return false;
            }
            block.StartExecution();
            return true;
        }

        public virtual bool HasExecutingBlocks()
        {
            foreach (Block block in GetComponents<Block>())
            {
                if (block.IsExecuting()) return true;
            }
            return false;
        }

        public virtual void StopAllBlocks()
        {
            foreach (Block block in GetComponents<Block>()) block.Stop();
        }

        // Variables by key; a key read as the wrong type gives the type's default.
        public virtual void SetFloatVariable(string key, float value) { variables[key] = value; }

        /// <summary>
        /// Here any key stored through SetFloatVariable reads back, and a missing key silently
        /// gives 0; Fungus sets and reads only variables defined on the flowchart and warns when a
        /// key is missing.
        /// </summary>
        public virtual float GetFloatVariable(string key)
        {
            return variables.TryGetValue(key, out object v) && v is float f ? f : 0f;
        }

        // Replaces each {$key} with the variable's value.
        public virtual string SubstituteVariables(string input)
        {
            if (string.IsNullOrEmpty(input)) return input;
            foreach (KeyValuePair<string, object> pair in variables)
            {
                string token = "{$" + pair.Key + "}";
                if (input.Contains(token))
                    input = input.Replace(token, Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
            }
            return input;
        }
    }
}
