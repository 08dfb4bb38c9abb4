// Stand-in for Autohand's AutoHandPlayer: no body physics; SetPosition moves the rig's transform, settings are stored.
using UnityEngine;

namespace Autohand
{
    public class AutoHandPlayer : MonoBehaviour
    {
        public Camera headCamera;
        public bool useGrounding = true;
        public bool bodyFollowsHead = true;

        static AutoHandPlayer instance;

        public static AutoHandPlayer Instance
        {
            get
            {
                if (instance == null) instance = FindFirstObjectByType<AutoHandPlayer>();
                return instance;
            }
        }

        [StandIn.HostHook(StandIn.HostPhase.Reset)]
        static void HostResetStatics() => instance = null;

        public void SetPosition(Vector3 position)
        {
            transform.position = position;
        }

        public void SetPosition(Vector3 position, Quaternion rotation)
        {
            transform.SetPositionAndRotation(position, rotation);
        }
    }
}
