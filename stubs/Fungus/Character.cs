// Stand-in for Fungus's Character, CustomTag and ILocalizable: the data Say commands read.
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
    /// <summary>
    /// Only the name and say-dialog settings are kept here; Fungus's Character also holds a name
    /// colour, sound effect and portraits, which this stub lacks.
    /// </summary>
    public class Character : MonoBehaviour
    {
        [SerializeField] protected string nameText = "";
        [SerializeField] protected SayDialog setSayDialog;

        // The name shown; the GameObject's name when none is set.
        public virtual string NameText { get { return string.IsNullOrEmpty(nameText) ? gameObject.name : nameText; } }
        public virtual SayDialog SetSayDialog { get { return setSayDialog; } }
    }

    // A text tag pair that Say commands replace; enabled tags are listed in activeCustomTags.
    public class CustomTag : MonoBehaviour
    {
        [SerializeField] protected string tagStartSymbol = "";
        [SerializeField] protected string tagEndSymbol = "";
        [SerializeField] protected string replaceTagStartWith = "";
        [SerializeField] protected string replaceTagEndWith = "";

        public static List<CustomTag> activeCustomTags = new List<CustomTag>();

        public virtual string TagStartSymbol { get { return tagStartSymbol; } }
        public virtual string TagEndSymbol { get { return tagEndSymbol; } }
        public virtual string ReplaceTagStartWith { get { return replaceTagStartWith; } }
        public virtual string ReplaceTagEndWith { get { return replaceTagEndWith; } }

        protected virtual void OnEnable()
        {
            if (!activeCustomTags.Contains(this)) activeCustomTags.Add(this);
        }

        protected virtual void OnDisable()
        {
            activeCustomTags.Remove(this);
        }

        [StandIn.HostHook(StandIn.HostPhase.Reset)]
        private static void HostReset()
        {
            activeCustomTags.Clear();
        }
    }

    public interface ILocalizable
    {
        string GetStandardText();
        void SetStandardText(string standardText);
        string GetDescription();
        string GetStringId();
    }
}
