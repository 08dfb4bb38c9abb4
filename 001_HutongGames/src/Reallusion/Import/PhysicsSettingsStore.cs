/*
 * Declares a serializable ScriptableObject type that holds no fields or behaviour.
 */
using UnityEngine;

namespace Reallusion.Import
{
    [System.Serializable]
    public class PhysicsSettingsStore : ScriptableObject
    { }
}
