// Placeholder (pending the rendering stand-in on branch phys): the Unity engine's Renderer base class.
namespace UnityEngine
{
    public class Renderer : Component
    {
    }
}
