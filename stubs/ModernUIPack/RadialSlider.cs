// Stand-in for Modern UI Pack's RadialSlider (Michsky.MUIP): stores its range and value; draws nothing.
using UnityEngine;

namespace Michsky.MUIP
{
    public class RadialSlider : MonoBehaviour
    {
        public float minValue;
        public float maxValue = 100f;
        [SerializeField] float currentValue;

        public float SliderValueRaw
        {
            get => currentValue;
            set => currentValue = value;
        }

        // Would redraw the fill and label from the value; there is nothing to draw here.
        public void UpdateUI() { }
    }
}
