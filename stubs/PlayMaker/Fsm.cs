// Stand-in for PlayMaker's Fsm, FsmState and FsmStateAction: a state machine of named states the host builds, run by its PlayMakerFSM.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public enum TriggerType { OnTriggerEnter, OnTriggerStay, OnTriggerExit }

    public class FsmState
    {
        public string Name { get; }
        public Fsm Fsm { get; }
        public FsmStateAction[] Actions { get; }
        internal readonly Dictionary<string, string> transitions = new Dictionary<string, string>();

        internal FsmState(Fsm fsm, string name, FsmStateAction[] actions)
        {
            Fsm = fsm;
            Name = name;
            Actions = actions;
        }
    }

    public class Fsm
    {
        readonly List<FsmState> states = new List<FsmState>();
        readonly Dictionary<string, string> globalTransitions = new Dictionary<string, string>();
        bool started;

        public Fsm(PlayMakerFSM owner) { Owner = owner; }

        public string Name { get; set; } = "FSM";
        public PlayMakerFSM Owner { get; }
        public GameObject GameObject => Owner != null ? Owner.gameObject : null;
        public FsmVariables Variables { get; } = new FsmVariables();
        public string StartState { get; set; }
        public FsmState ActiveState { get; private set; }
        public string ActiveStateName => ActiveState?.Name;

        // Host: adds a state with its actions (Reset() already called on them, fields set). The first state is the start state.
        public FsmState AddState(string name, params FsmStateAction[] actions)
        {
            var state = new FsmState(this, name, actions);
            foreach (var a in actions) { a.Fsm = this; a.State = state; }
            states.Add(state);
            StartState ??= name;
            return state;
        }

        // Host: the transition of state 'from' on event 'eventName'.
        public void AddTransition(string from, string eventName, string to) => GetState(from).transitions[eventName] = to;

        public FsmState GetState(string name) => states.Find(s => s.Name == name);

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null) return null;
            if (ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner) return GameObject;
            return ownerDefault.GameObject?.Value;
        }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null) Event(fsmEvent.Name);
        }

        public void Event(string eventName)
        {
            if (ActiveState == null || string.IsNullOrEmpty(eventName)) return;
            if (!ActiveState.transitions.TryGetValue(eventName, out var to) && !globalTransitions.TryGetValue(eventName, out to))
                return;
            SwitchState(GetState(to));
        }

        internal void Start()
        {
            if (started) return;
            started = true;
            foreach (var s in states)
                foreach (var a in s.Actions) a.Init();
            var start = GetState(StartState);
            if (start != null) SwitchState(start);
        }

        void SwitchState(FsmState next)
        {
            var prev = ActiveState;
            if (prev != null)
            {
                ActiveState = null;
                foreach (var a in prev.Actions)
                    if (a.Active) { a.Active = false; a.OnExit(); }
            }
            ActiveState = next;
            if (next == null) return;
            foreach (var a in next.Actions) { a.Finished = false; a.Active = false; }
            foreach (var a in next.Actions)
            {
                if (ActiveState != next) return;
                a.Active = true;
                a.OnEnter();
            }
            CheckFinished(next);
        }

        // Each unfinished action of the active state gets the call; when all are finished the state sends FINISHED.
        internal void ForEachActive(Action<FsmStateAction> call)
        {
            var state = ActiveState;
            if (state == null) return;
            foreach (var a in state.Actions)
            {
                if (ActiveState != state) return;
                if (a.Active && !a.Finished) call(a);
            }
            CheckFinished(state);
        }

        void CheckFinished(FsmState state)
        {
            if (ActiveState != state) return;
            foreach (var a in state.Actions)
                if (!a.Finished) return;
            Event(FsmEvent.FinishedName);
        }

        internal NamedVariable FindVariable(string name, Type type) =>
            Variables.Find(name, type) ?? FsmVariables.GlobalVariables.Find(name, type);
    }

    // An action in a state: the host adds it to a state, the running FSM calls its virtuals.
    public abstract class FsmStateAction
    {
        protected FsmStateAction() { Name = GetType().Name; }

        public string Name { get; set; }
        public Fsm Fsm { get; internal set; }
        public FsmState State { get; internal set; }
        public bool Finished { get; internal set; }
        public bool Active { get; internal set; }

        public virtual void Reset() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnFixedUpdate() { }
        public virtual void OnExit() { }
        public virtual string ErrorCheck() => "";
        public virtual void DoTriggerEnter(Collider other) { }
        public virtual void DoTriggerStay(Collider other) { }
        public virtual void DoTriggerExit(Collider other) { }
        public virtual void DoCollisionEnter(Collision collisionInfo) { }
        public virtual void DoCollisionStay(Collision collisionInfo) { }
        public virtual void DoCollisionExit(Collision collisionInfo) { }

        public void Finish() { Finished = true; }

        public void LogError(string text) => Debug.LogError(text);

        public void LogWarning(string text) => Debug.LogWarning(text);

        // As the editor's serializer does: null variable fields become "None" variables, and a
        // variable that names one is bound to the FSM's (or the global) variable of that name.
        internal void Init()
        {
            for (var t = GetType(); t != null && t != typeof(FsmStateAction); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    var ft = f.FieldType;
                    if (typeof(NamedVariable).IsAssignableFrom(ft) && !ft.IsAbstract)
                        f.SetValue(this, Bind((NamedVariable)f.GetValue(this), ft));
                    else if (ft == typeof(FsmOwnerDefault) && f.GetValue(this) == null)
                        f.SetValue(this, new FsmOwnerDefault());
                    else if (ft.IsArray && typeof(NamedVariable).IsAssignableFrom(ft.GetElementType()))
                    {
                        var arr = (Array)f.GetValue(this) ?? Array.CreateInstance(ft.GetElementType(), 0);
                        for (int i = 0; i < arr.Length; i++)
                            arr.SetValue(Bind((NamedVariable)arr.GetValue(i), ft.GetElementType()), i);
                        f.SetValue(this, arr);
                    }
                }
        }

        NamedVariable Bind(NamedVariable v, Type type)
        {
            if (v == null)
            {
                v = (NamedVariable)Activator.CreateInstance(type);
                v.UseVariable = true;
                return v;
            }
            if (v.UseVariable && !string.IsNullOrEmpty(v.Name))
                return Fsm.FindVariable(v.Name, type) ?? v;
            return v;
        }
    }

    // An action working on one component of its target object, cached.
    public abstract class ComponentAction<T> : FsmStateAction where T : Component
    {
        protected GameObject cachedGameObject;
        protected T cachedComponent;

        protected bool UpdateCache(GameObject go)
        {
            if (go == null) return false;
            if (cachedComponent == null || cachedGameObject != go)
            {
                cachedGameObject = go;
                cachedComponent = go.GetComponent<T>();
                if (cachedComponent == null) LogWarning("Missing component: " + typeof(T).FullName + " on: " + go.name);
            }
            return cachedComponent != null;
        }
    }
}
