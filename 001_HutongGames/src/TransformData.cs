using UnityEngine;

/// <summary>
/// A pose that ObjectMover applies: world position, world rotation as Euler degrees, and local scale.
/// </summary>
[System.Serializable]
public class TransformData
{
    public Vector3 position;
    public Vector3 rotation;
    public Vector3 scale = Vector3.one;
}
