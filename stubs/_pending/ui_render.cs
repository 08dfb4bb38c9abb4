// Placeholder until the rendering stand-ins land: the types the UI stand-ins name. Drop on merge.
namespace UnityEngine
{
    public class Camera : Behaviour { }
    public class Material : Object { }
    public class Texture : Object { }
}
