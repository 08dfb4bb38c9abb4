// Stand-in for Autohand's Hand: no physics hand; the host grabs and releases, and Grab() takes the nearest grabbable in reach.
using System.Collections.Generic;
using UnityEngine;

namespace Autohand
{
    public class Hand : MonoBehaviour
    {
        public bool left;
        public float reachDistance = 0.3f;

        Grabbable holding;

        // Haptic pulses played on this hand: (duration, strength), for the host to read.
        public readonly List<(float duration, float strength)> HostHaptics = new List<(float duration, float strength)>();

        public Grabbable GetHeld() => holding;

        public void PlayHapticVibration(float duration, float strength = 0.5f)
        {
            HostHaptics.Add((duration, strength));
        }

        // Grabs the nearest enabled grabbable on an active object within reachDistance.
        public void Grab()
        {
            if (holding != null || !isActiveAndEnabled) return;
            Grabbable best = null;
            float bestDist = reachDistance;
            foreach (var g in FindObjectsByType<Grabbable>(FindObjectsSortMode.None))
            {
                if (!g.isActiveAndEnabled || !g.AllowsHand(this)) continue;
                float d = Vector3.Distance(transform.position, g.transform.position);
                if (d <= bestDist) { best = g; bestDist = d; }
            }
            if (best != null) HostGrab(best);
        }

        // Releases whatever is held, GrabLock or not.
        public void ForceRelease()
        {
            if (holding != null) holding.ReleaseFrom(this);
        }

        // Host: the hand closes on the grabbable. False when already holding or the grabbable refuses this hand.
        public bool HostGrab(Grabbable grabbable)
        {
            if (grabbable == null || holding != null || !grabbable.AllowsHand(this)) return false;
            holding = grabbable;
            grabbable.GrabBy(this);
            return true;
        }

        // Host: the hand's grip opens. An enabled GrabLock on the held object keeps it held.
        public bool HostRelease()
        {
            if (holding == null) return false;
            var lk = holding.GetComponent<GrabLock>();
            if (lk != null && lk.enabled) return false;
            holding.ReleaseFrom(this);
            return true;
        }

        internal void ClearHeld(Grabbable g)
        {
            if (holding == g) holding = null;
        }
    }
}
