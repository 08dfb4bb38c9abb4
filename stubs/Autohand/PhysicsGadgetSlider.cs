// Stand-in for Autohand's PhysicsGadgetSlider: no joint; the host moves the slider and GetValue reads it back (-1..1).
using UnityEngine;

namespace Autohand
{
    public class PhysicsGadgetSlider : MonoBehaviour
    {
        float value;

        public float GetValue() => value;

        // Host: the slider is dragged to this value, clamped to -1..1.
        public void HostSetValue(float v) => value = Mathf.Clamp(v, -1f, 1f);
    }
}
