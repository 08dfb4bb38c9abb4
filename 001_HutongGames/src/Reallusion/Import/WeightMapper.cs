/*
 * Declares a serializable MonoBehaviour component type with no fields or behaviour.
 */
using UnityEngine;

namespace Reallusion.Import
{
    [System.Serializable]
    public class WeightMapper : MonoBehaviour
    {
    }
}
