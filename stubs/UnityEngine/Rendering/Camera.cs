// Stand-in for the Unity engine's Camera and Light: store what is set; Camera.main finds the enabled camera tagged MainCamera. Nothing draws.
namespace UnityEngine
{
    public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsByType<Camera>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public RenderTexture targetTexture { get; set; }
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;

        // Nothing draws: the target texture keeps what it holds.
        public void Render() { }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }
}
