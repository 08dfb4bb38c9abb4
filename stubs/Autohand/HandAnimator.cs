// Stand-in for Autohand's HandAnimator: keeps the hand's pose state that the host sets; poses no fingers.
using UnityEngine;

namespace Autohand
{
    public class HandAnimator : MonoBehaviour
    {
        // The host's part: the pose area the hand is in and whether a pose is applied.
        public string HostPoseArea { get; set; }
        public bool HostPosing { get; set; }
        public int HostStartCount { get; private set; }

        void Start() => HostStartCount++;
        public void ClearPoseArea() => HostPoseArea = null;
        public void CancelPose(float blendTime) => HostPosing = false;
    }
}
