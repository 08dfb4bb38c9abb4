using UnityEngine;

/// <summary>
/// Has no members, so adding it only tags the GameObject with this type.
/// </summary>
public class ItohikiTarget : MonoBehaviour
{
}
