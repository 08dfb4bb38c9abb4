// Stand-in for FinalIK's IK components (FullBodyBipedIK, LookAtIK) and LookAtController: each IK
// component updates its solver in LateUpdate, which raises the solver's update delegates.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public abstract class IK : MonoBehaviour
    {
        protected abstract IKSolver GetSolver();

        void Start()
        {
            GetSolver().Initiate(transform);
        }

        void LateUpdate()
        {
            GetSolver().Update();
        }
    }

    public class FullBodyBipedIK : IK
    {
        public BipedReferences references = new BipedReferences();
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();

        protected override IKSolver GetSolver() => solver;
    }

    public class LookAtIK : IK
    {
        public IKSolverLookAt solver = new IKSolverLookAt();

        protected override IKSolver GetSolver() => solver;
    }

    // Passes its weight and target to its LookAtIK each frame (without the real one's smoothing).
    public class LookAtController : MonoBehaviour
    {
        public LookAtIK ik;
        public Transform target;
        [Range(0f, 1f)] public float weight = 1f;

        void LateUpdate()
        {
            if (ik == null) return;
            ik.solver.IKPositionWeight = target != null ? weight : 0f;
            if (target != null) ik.solver.IKPosition = target.position;
        }
    }
}
