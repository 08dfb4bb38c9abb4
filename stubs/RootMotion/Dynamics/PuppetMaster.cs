// Stand-in for PuppetMaster (RootMotion.Dynamics): PuppetMaster, Muscle and BehaviourPuppet hold
// their state, muscles and weights; no ragdoll is simulated.
using System;
using UnityEngine;

namespace RootMotion.Dynamics
{
    public class PuppetMaster : MonoBehaviour
    {
        public enum State { Alive, Dead, Frozen }

        public State state;
        // The muscles, set up by the host.
        public Muscle[] muscles = new Muscle[0];

        public bool initiated { get; private set; }

        void Start()
        {
            initiated = true;
        }

        // The index of the muscle whose target is the given bone, or -1.
        public int GetMuscleIndex(Transform target)
        {
            for (int i = 0; i < muscles.Length; i++)
                if (muscles[i] != null && target != null && muscles[i].target == target) return i;
            return -1;
        }
    }

    [Serializable]
    public class Muscle
    {
        public enum Group { Hips, Spine, Head, Arm, Hand, Leg, Foot, Tail, Prop }

        [Serializable]
        public class Props
        {
            public Group group;
            [Range(0f, 1f)] public float pinWeight = 1f;
            [Range(0f, 1f)] public float muscleWeight = 1f;
        }

        public Props props = new Props();
        public Transform target;
    }

    public class BehaviourPuppet : MonoBehaviour
    {
        public enum State { Puppet, Unpinned, GetUp }

        public State state;

        public void SetState(State newState)
        {
            state = newState;
        }
    }
}
