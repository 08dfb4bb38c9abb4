// Stand-in for the XR Interaction Toolkit's XRController and XRInteractionManager: components the
// project only names (CheckForComponent, type aliases); they hold nothing and do nothing.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public class XRInteractionManager : MonoBehaviour { }

    public class XRController : MonoBehaviour { }
}
