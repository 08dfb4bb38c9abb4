// Stand-in for the Unity engine's contact reporting: in each fixed step, overlapping collider bounds give OnTrigger*/OnCollision* messages (Enter, then Stay, then Exit when they part, are disabled or destroyed).
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PhysicsContacts
    {
        sealed class Contact { public Collider a, b; public bool trigger; }

        static Dictionary<(int, int), Contact> current = new Dictionary<(int, int), Contact>();

        internal static IEnumerable<Collider> LiveColliders()
        {
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                if (c.Live) yield return c;
        }

        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        [StandIn.HostHook(StandIn.HostPhase.FixedStep)]
        static void FixedStep()
        {
            var cols = new List<Collider>(LiveColliders());
            var boxes = new Bounds[cols.Count];
            var bodies = new Rigidbody[cols.Count];
            for (int i = 0; i < cols.Count; i++) { boxes[i] = cols[i].bounds; bodies[i] = cols[i].attachedRigidbody; }

            var found = new List<Contact>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (ra == null && rb == null) continue;
                    if (ra != null && ra == rb) continue;
                    if (Physics.GetIgnoreCollision(a, b) || Physics.GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
                    // Overlapping bounds alone make a contact, and nothing pushes solid colliders
                    // apart, whereas Unity tests the real shapes and separates solid bodies.
                    if (!boxes[i].Intersects(boxes[j])) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    // Unity's rule: a solid contact needs a body the solver moves (not kinematic).
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    found.Add(new Contact { a = a, b = b, trigger = trigger });
                }

            var next = new Dictionary<(int, int), Contact>();
            var stay = new List<Contact>();
            var enter = new List<Contact>();
            foreach (var c in found)
            {
                var k = Key(c.a, c.b);
                next[k] = c;
                if (current.TryGetValue(k, out var old) && old.trigger == c.trigger) stay.Add(c); else enter.Add(c);
            }
            var exit = new List<Contact>();
            foreach (var kv in current)
                if (!next.TryGetValue(kv.Key, out var now) || now.trigger != kv.Value.trigger) exit.Add(kv.Value);
            current = next;

            foreach (var c in exit) Report(c, "Exit");
            foreach (var c in enter) Report(c, "Enter");
            foreach (var c in stay) Report(c, "Stay");
        }

        static void Report(Contact c, string phase)
        {
            if (c.trigger)
            {
                Send(c.a, "OnTrigger" + phase, c.b);
                Send(c.b, "OnTrigger" + phase, c.a);
            }
            else
            {
                // Each side gets a Collision that carries only the other collider and its
                // Rigidbody, while Unity's Collision also carries contact points, impulse and
                // relative velocity.
                Send(c.a, "OnCollision" + phase, new Collision(c.b));
                Send(c.b, "OnCollision" + phase, new Collision(c.a));
            }
        }

        // To the collider's object, and to its Rigidbody's object when that is a parent.
        static void Send(Collider self, string message, object arg)
        {
            if (self == null) return;
            var go = self.gameObject;
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != go) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        [StandIn.HostHook(StandIn.HostPhase.Reset)]
        static void HostReset() => current.Clear();
    }
}
