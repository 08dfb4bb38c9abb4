using System;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Reallusion.Import
{
    [Serializable]
    public class ColliderManager : MonoBehaviour
    { }
}
