// Stand-in for PlayMaker's action attributes (ActionCategory, Tooltip, RequiredField, UIHint...): they store their arguments.
using System;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// Only a few of PlayMaker's action categories are defined in this stub, where PlayMaker's enum
    /// has many more.
    /// </summary>
    public enum ActionCategory { Animator, Collider, Device, GameObject, Math }

    /// <summary>
    /// Only a few of PlayMaker's UI hints are defined in this stub, where PlayMaker's enum has many
    /// more.
    /// </summary>
    public enum UIHint { None, Variable, TagMenu }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public string Category { get; }
        public ActionCategoryAttribute(string category) { Category = category; }
        public ActionCategoryAttribute(ActionCategory category) { Category = category.ToString(); }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute
    {
        public string Text { get; }
        public TooltipAttribute(string text) { Text = text; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UIHintAttribute : Attribute
    {
        public UIHint Hint { get; }
        public UIHintAttribute(UIHint hint) { Hint = hint; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CheckForComponentAttribute : Attribute
    {
        public Type Type0 { get; }
        public CheckForComponentAttribute(Type type0) { Type0 = type0; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HasFloatSliderAttribute : Attribute
    {
        public float MinValue { get; }
        public float MaxValue { get; }
        public HasFloatSliderAttribute(float minValue, float maxValue) { MinValue = minValue; MaxValue = maxValue; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HelpUrlAttribute : Attribute
    {
        public string Url { get; }
        public HelpUrlAttribute(string url) { Url = url; }
    }
}
