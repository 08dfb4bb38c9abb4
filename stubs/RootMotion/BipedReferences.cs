// Stand-in for RootMotion's BipedReferences: the bones of a biped, set by the host.
using System;
using UnityEngine;

namespace RootMotion
{
    [Serializable]
    public class BipedReferences
    {
        public Transform head;
    }
}
