// Stand-in for PlayMaker's variables: Fsm* values, named variables of an FSM (FsmVariables) and the global variables (PlayMakerGlobals).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public enum VariableType { Unknown = -1, Float, Int, Bool, GameObject, String, Vector3, Material, Texture, Object }

    // A variable: a constant value, or (UseVariable) a reference to a named variable; "None" when it uses no name.
    [Serializable]
    public abstract class NamedVariable
    {
        public string Name { get; set; }
        public bool UseVariable { get; set; }
        public bool IsNone => UseVariable && string.IsNullOrEmpty(Name);
    }

    [Serializable]
    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }
        public FsmFloat() { }
        public FsmFloat(string name) { Name = name; UseVariable = true; }
        public static implicit operator FsmFloat(float value) => new FsmFloat { Value = value };
    }

    [Serializable]
    public class FsmInt : NamedVariable
    {
        public int Value { get; set; }
        public static implicit operator FsmInt(int value) => new FsmInt { Value = value };
    }

    [Serializable]
    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }
        public static implicit operator FsmBool(bool value) => new FsmBool { Value = value };
    }

    [Serializable]
    public class FsmString : NamedVariable
    {
        public string Value { get; set; } = "";
        public static implicit operator FsmString(string value) => new FsmString { Value = value };
    }

    [Serializable]
    public class FsmVector3 : NamedVariable
    {
        public Vector3 Value { get; set; }
        public static implicit operator FsmVector3(Vector3 value) => new FsmVector3 { Value = value };
    }

    [Serializable]
    public class FsmGameObject : NamedVariable
    {
        public GameObject Value { get; set; }
        public static implicit operator FsmGameObject(GameObject value) => new FsmGameObject { Value = value };
    }

    [Serializable]
    public class FsmObject : NamedVariable
    {
        public UnityEngine.Object Value { get; set; }
        public static implicit operator FsmObject(UnityEngine.Object value) => new FsmObject { Value = value };
    }

    [Serializable]
    public class FsmMaterial : NamedVariable
    {
        public Material Value { get; set; }
        public static implicit operator FsmMaterial(Material value) => new FsmMaterial { Value = value };
    }

    [Serializable]
    public class FsmTexture : NamedVariable
    {
        public Texture Value { get; set; }
        public static implicit operator FsmTexture(Texture value) => new FsmTexture { Value = value };
    }

    public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

    // Which GameObject an action works on: the FSM's owner, or the given object.
    [Serializable]
    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption { get; set; }
        public FsmGameObject GameObject { get; set; } = new FsmGameObject();
    }

    // An event an FSM can send and make transitions on, by name.
    [Serializable]
    public class FsmEvent
    {
        internal const string FinishedName = "FINISHED";
        public string Name { get; set; }
        public FsmEvent(string name) { Name = name; }
    }

    // Where a send-event goes; the project only creates it.
    [Serializable]
    public class FsmEventTarget { }

    // The named variables of an FSM, or (GlobalVariables) of the whole game.
    public class FsmVariables
    {
        readonly List<NamedVariable> variables = new List<NamedVariable>();

        public static FsmVariables GlobalVariables => PlayMakerGlobals.Instance.Variables;

        // Host: adds a named variable, as the Variables tab of the editor does.
        public T AddVariable<T>(T variable) where T : NamedVariable
        {
            variables.Add(variable);
            return variable;
        }

        public FsmFloat GetFsmFloat(string name) => (FsmFloat)Find(name, typeof(FsmFloat));

        public FsmFloat FindFsmFloat(string name) => (FsmFloat)Find(name, typeof(FsmFloat));

        internal NamedVariable Find(string name, Type type)
        {
            foreach (var v in variables)
                if (v.Name == name && type.IsInstanceOfType(v)) return v;
            return null;
        }
    }

    // The asset holding the global variables.
    public class PlayMakerGlobals
    {
        static PlayMakerGlobals instance;

        public static PlayMakerGlobals Instance => instance ??= new PlayMakerGlobals();

        public FsmVariables Variables { get; } = new FsmVariables();

        [StandIn.HostHook(StandIn.HostPhase.Reset)]
        static void HostReset() { instance = null; }
    }
}
