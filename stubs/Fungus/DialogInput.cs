// Stand-in for Fungus's DialogInput and ClickMode: a click (button flag, or a mouse click in ClickAnywhere mode) advances the waiting writer.
using UnityEngine;

namespace Fungus
{
    public enum ClickMode
    {
        Disabled,
        ClickAnywhere,
        ClickOnDialog,
        ClickOnButton
    }

    public class DialogInput : MonoBehaviour
    {
        [SerializeField] protected ClickMode clickMode = ClickMode.ClickAnywhere;

        private bool clicked;

        // Ignored while clickMode is Disabled.
        public virtual void SetButtonClickedFlag()
        {
            if (clickMode != ClickMode.Disabled) clicked = true;
        }

        protected virtual void Update()
        {
            if (clickMode == ClickMode.ClickAnywhere && Input.GetMouseButtonDown(0)) clicked = true;
        }

        // A click no writer took this frame is dropped.
        protected virtual void LateUpdate()
        {
            clicked = false;
        }

        internal bool ConsumeClick()
        {
            if (!clicked) return false;
            clicked = false;
            return true;
        }
    }
}
