// Stand-in for MagicaCloth2's MagicaCloth component: holds its settings, "builds" in Start (raising
// OnBuildComplete) and counts resets and parameter changes; no cloth is simulated.
using System;
using UnityEngine;

namespace MagicaCloth2
{
    public class MagicaCloth : MonoBehaviour
    {
        [SerializeField] ClothSerializeData serializeData = new ClothSerializeData();

        public ClothSerializeData SerializeData => serializeData;

        public Action<MagicaCloth, bool> OnBuildComplete;

        bool built;

        // Host's view: how often the cloth was reset and told of a parameter change.
        public int HostResetCount { get; private set; }
        public int HostParameterChangeCount { get; private set; }

        void Start()
        {
            built = true;
            if (OnBuildComplete != null) OnBuildComplete(this, true);
        }

        public bool IsValid() => built && this != null;

        public void ResetCloth(bool keepPose = false)
        {
            HostResetCount++;
        }

        public void SetParameterChange()
        {
            HostParameterChangeCount++;
        }
    }
}
