// Stand-in for Autohand's HandCanvasPointer: no ray; the host says what it points at, and the hit marker shows when autoShowTarget is on.
using UnityEngine;

namespace Autohand
{
    public class HandCanvasPointer : MonoBehaviour
    {
        public bool autoShowTarget = true;
        public GameObject hitPointMarker;

        public GameObject currTarget { get; private set; }

        // Host: the pointer now hits this object (null: nothing).
        public void HostPointAt(GameObject target)
        {
            currTarget = target;
            if (autoShowTarget && hitPointMarker != null)
                hitPointMarker.SetActive(target != null);
        }
    }
}
