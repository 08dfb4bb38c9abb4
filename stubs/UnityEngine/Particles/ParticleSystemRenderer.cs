// Stand-in for the Unity engine's ParticleSystemRenderer: a Renderer of a ParticleSystem; stores what is set, draws nothing.
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
