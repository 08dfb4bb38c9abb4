// Stand-in for Autohand's Grabbable (with HandType, HandGrabEvent, UnityHandGrabEvent): keeps the hands that hold it and raises its grab and release events with (hand, grabbable).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Autohand
{
    public enum HandType { both, right, left }

    public delegate void HandGrabEvent(Hand hand, Grabbable grabbable);

    [System.Serializable]
    public class UnityHandGrabEvent : UnityEvent<Hand, Grabbable> { }

    public class Grabbable : MonoBehaviour
    {
        public HandType handType = HandType.both;
        public float ignoreReleaseTime;

        public UnityHandGrabEvent onGrab = new UnityHandGrabEvent();
        public UnityHandGrabEvent onRelease = new UnityHandGrabEvent();

        public event HandGrabEvent OnGrabEvent;
        public event HandGrabEvent OnReleaseEvent;

        readonly List<Hand> heldBy = new List<Hand>();
        bool beingGrabbed;

        public List<Hand> GetHeldBy() => heldBy;

        public bool IsHeld() => heldBy.Count > 0;

        // True while a hand is in the middle of grabbing this object.
        public bool BeingGrabbed() => beingGrabbed;

        public int HeldCount(bool includeBeingGrabbed = true, bool includeSecondary = true, bool includeHeld = true)
        {
            int n = includeHeld ? heldBy.Count : 0;
            if (includeBeingGrabbed && beingGrabbed) n++;
            return n;
        }

        // Every hand lets go, GrabLock or not.
        public void ForceHandsRelease()
        {
            foreach (var h in heldBy.ToArray())
                ReleaseFrom(h);
        }

        internal bool AllowsHand(Hand hand)
        {
            if (heldBy.Contains(hand)) return false;
            if (handType == HandType.left) return hand.left;
            if (handType == HandType.right) return !hand.left;
            return true;
        }

        internal void GrabBy(Hand hand)
        {
            beingGrabbed = true;
            heldBy.Add(hand);
            beingGrabbed = false;
            OnGrabEvent?.Invoke(hand, this);
            onGrab?.Invoke(hand, this);
        }

        internal void ReleaseFrom(Hand hand)
        {
            if (!heldBy.Remove(hand)) return;
            hand.ClearHeld(this);
            OnReleaseEvent?.Invoke(hand, this);
            onRelease?.Invoke(hand, this);
        }
    }

    // Stand-in for Autohand's GrabLock: while enabled, a hand's grip release does not let go of this grabbable.
    public class GrabLock : MonoBehaviour { }
}
