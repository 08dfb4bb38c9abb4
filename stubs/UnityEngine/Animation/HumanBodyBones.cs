// Stand-in for the Unity engine's HumanBodyBones: the humanoid bones the project asks an Animator for.
namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips = 0,
        Spine = 7,
        Chest = 8,
    }
}
