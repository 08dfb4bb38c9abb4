// Stand-in for the Unity engine's AsyncOperation: a scene load that completes on a later frame; a coroutine can yield it.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal override bool HostKeepWaiting() => !isDone;

        internal void Complete()
        {
            isDone = true;
            progress = 1f;
        }
    }
}
