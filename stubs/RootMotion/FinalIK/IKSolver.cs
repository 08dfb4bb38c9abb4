// Stand-in for FinalIK's solvers, effectors, chains and limb mappings: plain data; an update raises
// OnPreUpdate/OnPostUpdate and reads the targets into the IK positions, but moves no bones.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    [Serializable]
    public abstract class IKSolver
    {
        public delegate void UpdateDelegate();

        public Vector3 IKPosition;
        [Range(0f, 1f)] public float IKPositionWeight = 1f;

        public UpdateDelegate OnPreUpdate;
        public UpdateDelegate OnPostUpdate;

        Transform root;

        // The stand-in has no pose to read: it only keeps the root.
        public void Initiate(Transform root)
        {
            this.root = root;
        }

        // Called by the IK component in each LateUpdate.
        public void Update()
        {
            if (OnPreUpdate != null) OnPreUpdate();
            ReadTargets();
            if (OnPostUpdate != null) OnPostUpdate();
        }

        protected virtual void ReadTargets() { }

        [Serializable]
        public class Node
        {
            public Transform transform;
        }
    }

    public enum FullBodyBipedEffector
    {
        Body, LeftShoulder, RightShoulder, LeftThigh, RightThigh, LeftHand, RightHand, LeftFoot, RightFoot
    }

    [Serializable]
    public class IKEffector
    {
        public Transform bone;
        public Transform target;
        [Range(0f, 1f)] public float positionWeight;
        [Range(0f, 1f)] public float rotationWeight;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    [Serializable]
    public class IKConstraintBend
    {
        public Transform bendGoal;
        [Range(0f, 1f)] public float weight;
    }

    [Serializable]
    public class FBIKChain
    {
        [Range(0f, 1f)] public float pull = 1f;
        [Range(0f, 1f)] public float reach;
        public IKConstraintBend bendConstraint = new IKConstraintBend();
        // Bones from the chain's root to its end (upper arm, forearm, hand for an arm); set by the host.
        public IKSolver.Node[] nodes;

        public FBIKChain(int nodeCount)
        {
            nodes = new IKSolver.Node[nodeCount];
            for (int i = 0; i < nodeCount; i++) nodes[i] = new IKSolver.Node();
        }
    }

    [Serializable]
    public class IKMappingLimb
    {
        [Range(0f, 1f)] public float weight = 1f;
    }

    [Serializable]
    public class IKSolverFullBodyBiped : IKSolver
    {
        // One effector for each FullBodyBipedEffector, in the enum's order.
        public IKEffector[] effectors;

        // Body, left arm, right arm, left leg, right leg.
        readonly FBIKChain[] chains;
        // Left arm, right arm, left leg, right leg.
        readonly IKMappingLimb[] limbMappings;

        public IKSolverFullBodyBiped()
        {
            int count = Enum.GetValues(typeof(FullBodyBipedEffector)).Length;
            effectors = new IKEffector[count];
            for (int i = 0; i < count; i++) effectors[i] = new IKEffector();
            chains = new[] { new FBIKChain(1), new FBIKChain(3), new FBIKChain(3), new FBIKChain(3), new FBIKChain(3) };
            limbMappings = new[] { new IKMappingLimb(), new IKMappingLimb(), new IKMappingLimb(), new IKMappingLimb() };
        }

        public IKEffector leftHandEffector => GetEffector(FullBodyBipedEffector.LeftHand);
        public IKEffector rightHandEffector => GetEffector(FullBodyBipedEffector.RightHand);
        public FBIKChain leftArmChain => chains[1];
        public FBIKChain rightArmChain => chains[2];

        public IKEffector GetEffector(FullBodyBipedEffector effector) => effectors[(int)effector];

        public FBIKChain GetChain(FullBodyBipedEffector effector)
        {
            int limb = LimbIndex(effector);
            return limb < 0 ? chains[0] : chains[limb + 1];
        }

        public IKMappingLimb GetLimbMapping(FullBodyBipedEffector effector)
        {
            int limb = LimbIndex(effector);
            return limb < 0 ? null : limbMappings[limb];
        }

        static int LimbIndex(FullBodyBipedEffector effector)
        {
            switch (effector)
            {
                case FullBodyBipedEffector.LeftShoulder: case FullBodyBipedEffector.LeftHand: return 0;
                case FullBodyBipedEffector.RightShoulder: case FullBodyBipedEffector.RightHand: return 1;
                case FullBodyBipedEffector.LeftThigh: case FullBodyBipedEffector.LeftFoot: return 2;
                case FullBodyBipedEffector.RightThigh: case FullBodyBipedEffector.RightFoot: return 3;
                default: return -1;
            }
        }

        // An effector with a target takes the target's position and rotation.
        protected override void ReadTargets()
        {
            foreach (var effector in effectors)
            {
                if (effector.target == null) continue;
                effector.position = effector.target.position;
                effector.rotation = effector.target.rotation;
            }
        }
    }

    [Serializable]
    public class IKSolverLookAt : IKSolver
    {
        public Transform target;

        // A target sets the position looked at.
        protected override void ReadTargets()
        {
            if (target != null) IKPosition = target.position;
        }
    }
}
