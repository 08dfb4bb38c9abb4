// Stand-in for the Unity engine's AnimatorStateInfo and AnimatorTransitionInfo: snapshots of an Animator layer.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        /// <summary>
        /// The tag hash is kept but not readable: no tagHash or IsTag, unlike Unity.
        /// </summary>
        internal int _fullPathHash, _shortNameHash, _tagHash;
        internal float _normalizedTime;
        internal bool _loop;

        public int fullPathHash => _fullPathHash;
        public int shortNameHash => _shortNameHash;
        public float normalizedTime => _normalizedTime;
        public bool loop => _loop;

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == _fullPathHash || h == _shortNameHash;
        }
    }

    public struct AnimatorTransitionInfo
    {
        internal float _normalizedTime;

        public float normalizedTime => _normalizedTime;
    }
}
