// Stand-in for the Input System's action maps, action assets, InputActionReference and
// InputActionProperty: containers that the host fills and that find their actions by name.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap
    {
        readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name ?? ""; }

        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public bool enabled => m_Actions.Count > 0 && m_Actions.TrueForAll(a => a.enabled);

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var found = m_Actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'");
            return found;
        }

        public void Enable() { foreach (var a in m_Actions) a.Enable(); }

        // Adds a new action to the map (the host builds maps this way).
        public InputAction AddAction(string name, InputActionType type = InputActionType.Value)
        {
            var action = new InputAction(name, type) { actionMap = this };
            m_Actions.Add(action);
            return action;
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> m_Maps = new List<InputActionMap>();

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var found = m_Maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"No action map '{nameOrId}' in '{name}'");
            return found;
        }

        // "map/action" looks in that map; a bare action name looks through every map in order.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            int slash = actionNameOrId?.IndexOf('/') ?? -1;
            if (slash >= 0)
                found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else if (actionNameOrId != null)
                foreach (var m in m_Maps)
                    if ((found = m.FindAction(actionNameOrId)) != null) break;
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'");
            return found;
        }

        // Adds a new, empty map to the asset (the host builds assets this way).
        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name) { asset = this };
            m_Maps.Add(map);
            return map;
        }
    }

    public class InputActionReference : ScriptableObject
    {
        InputAction m_Action;
        string m_ActionPath;

        public InputActionAsset asset { get; private set; }

        // The action set directly, or the one found by name in the asset.
        public InputAction action => m_Action ?? asset?.FindAction(m_ActionPath);

        public void Set(InputAction action)
        {
            m_Action = action;
            asset = action?.actionMap?.asset;
            m_ActionPath = null;
        }

        public void Set(InputActionAsset asset, string mapName, string actionName)
        {
            m_Action = null;
            this.asset = asset;
            m_ActionPath = mapName + "/" + actionName;
        }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.Set(action);
            reference.name = action?.ToString() ?? "";
            return reference;
        }
    }

    [Serializable]
    public struct InputActionProperty
    {
        readonly InputAction m_Action;
        readonly InputActionReference m_Reference;

        public InputActionProperty(InputAction action) { m_Action = action; m_Reference = null; }

        public InputAction action => m_Reference != null ? m_Reference.action : m_Action;
    }
}
