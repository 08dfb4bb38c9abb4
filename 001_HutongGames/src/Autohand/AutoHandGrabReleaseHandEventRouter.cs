/*
 * Forwards a Grabbable's grab and release events to inspector-configured UnityEvent lists, split
 * by which hand acted. Awake and OnEnable subscribe HandleGrab and HandleRelease to the
 * Grabbable's onGrab and onRelease. OnDisable and OnDestroy remove those listeners. Each handler
 * first fires the shared Any list, then either the left or the right list. The hand side comes
 * from a HandIdentity on the hand or its parents, otherwise from Hand.left.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Autohand
{
    [DisallowMultipleComponent]
    public class AutoHandGrabReleaseHandEventRouter : MonoBehaviour
    {
        [Header("■ 参照（未指定なら同一GameObjectから取得）")]
        [SerializeField] private Grabbable targetGrabbable; // 対象のグラブ可能物（Inspectorで指定可）

        [Header("■ Grab 時（左/右）")]
        [SerializeField] private UnityEventArray onGrabLeft = new UnityEventArray(); // 左手でグラブした時
        [SerializeField] private UnityEventArray onGrabRight = new UnityEventArray(); // 右手でグラブした時

        [Header("■ Release 時（左/右）")]
        [SerializeField] private UnityEventArray onReleaseLeft = new UnityEventArray(); // 左手で離した時
        [SerializeField] private UnityEventArray onReleaseRight = new UnityEventArray(); // 右手で離した時

        [Header("■ 任意：左右共通（必要なら）")]
        [SerializeField] private UnityEventArray onGrabAny = new UnityEventArray(); // 左右どちらでもグラブ時（左右発火前に呼ぶ）
        [SerializeField] private UnityEventArray onReleaseAny = new UnityEventArray(); // 左右どちらでも離し時（左右発火前に呼ぶ）
        [Header("■ デバッグ")]
        [SerializeField] private bool enableDebugLog = false; // デバッグログの有無

        /// <summary>
        /// Set only after both listeners are added. Awake and OnEnable both call HookEvents on the
        /// first enable, so without this flag each listener would be added twice and every list
        /// would fire twice per event.
        /// </summary>
        private bool isHooked = false; // 多重購読防止

        /// <summary>
        /// Unity calls this in the editor when the component is added or reset. Awake repeats the
        /// same lookup at runtime if the field is still empty.
        /// </summary>
        private void Reset()
        {
            targetGrabbable = GetComponent<Grabbable>();
        }

        private void Awake()
        {
            if (targetGrabbable == null)
                targetGrabbable = GetComponent<Grabbable>();

            HookEvents();
        }

        private void OnEnable()
        {
            HookEvents();
        }

        private void OnDisable()
        {
            UnhookEvents();
        }

        private void OnDestroy()
        {
            UnhookEvents();
        }

        private void HookEvents()
        {
            if (isHooked) return;

            // With no target, isHooked stays false, so a later OnEnable tries again. The warning
            // appears only when debug logging is on.
            if (targetGrabbable == null)
            {
                if (enableDebugLog)
                    Debug.LogWarning("[AutoHandGrabReleaseHandEventRouter] Grabbable が見つかりません。対象に Grabbable を付けるか、targetGrabbable を指定してください。", this);
                return;
            }

            targetGrabbable.onGrab.AddListener(HandleGrab);
            targetGrabbable.onRelease.AddListener(HandleRelease);
            isHooked = true;

            if (enableDebugLog)
                Debug.Log("[AutoHandGrabReleaseHandEventRouter] Hooked Grabbable events.", this);
        }

        private void UnhookEvents()
        {
            if (!isHooked) return;
            // A null reference means there is nothing to remove from. Clearing the flag anyway
            // lets a later HookEvents subscribe to a newly assigned target.
            if (targetGrabbable == null)
            {
                isHooked = false;
                return;
            }

            targetGrabbable.onGrab.RemoveListener(HandleGrab);
            targetGrabbable.onRelease.RemoveListener(HandleRelease);
            isHooked = false;

            if (enableDebugLog)
                Debug.Log("[AutoHandGrabReleaseHandEventRouter] Unhooked Grabbable events.", this);
        }

        /// <summary>
        /// Called by onGrab. For example, a hand whose HandIdentity is Left fires onGrabAny and
        /// then onGrabLeft, and never onGrabRight.
        /// </summary>
        private void HandleGrab(Hand hand, Grabbable grabbable)
        {
            bool isLeft = ResolveIsLeft(hand);

            if (enableDebugLog)
                Debug.Log(isLeft ? "[AutoHandGrabReleaseHandEventRouter] Grab: LEFT" : "[AutoHandGrabReleaseHandEventRouter] Grab: RIGHT", this);

            // 任意（左右共通）
            onGrabAny.InvokeAll();

            // 左右それぞれ
            if (isLeft)
                onGrabLeft.InvokeAll();
            else
                onGrabRight.InvokeAll();
        }

        /// <summary>
        /// Same order as HandleGrab, but for onRelease: the Any list first, then exactly one of the
        /// left or right lists.
        /// </summary>
        private void HandleRelease(Hand hand, Grabbable grabbable)
        {
            bool isLeft = ResolveIsLeft(hand);

            if (enableDebugLog)
                Debug.Log(isLeft ? "[AutoHandGrabReleaseHandEventRouter] Release: LEFT" : "[AutoHandGrabReleaseHandEventRouter] Release: RIGHT", this);

            // 任意（左右共通）
            onReleaseAny.InvokeAll();

            // 左右それぞれ
            if (isLeft)
                onReleaseLeft.InvokeAll();
            else
                onReleaseRight.InvokeAll();
        }

        private bool ResolveIsLeft(Hand hand)
        {
            // A null hand counts as right, so its events go to the Right lists.
            if (hand == null) return false;

            // 1) Hand に HandIdentity が付いていれば最優先
            var identity = hand.GetComponent<HandIdentity>();
            // A parent's HandIdentity is used only when the hand object itself has none. When an
            // identity is found, it overrides Hand.left.
            if (identity == null) identity = hand.GetComponentInParent<HandIdentity>();
            if (identity != null) return identity.handType == HandIdentity.HandType.Left;

            // 2) フォールバック：Hand の left を使う
            return hand.left;
        }

        /// <summary>
        /// Serializable wrapper so each slot in the inspector can hold any number of UnityEvents.
        /// </summary>
        [System.Serializable]
        public class UnityEventArray
        {
            [Tooltip("ここに任意数のUnityEventを登録できます")]
            public UnityEvent[] events;

            /// <summary>登録済みのイベントを全て実行する</summary>
            public void InvokeAll()
            {
                // An unassigned array does nothing. Null entries are skipped, and the rest run in
                // array order.
                if (events == null) return;

                for (int i = 0; i < events.Length; i++)
                {
                    var unityEvent = events[i];
                    if (unityEvent != null)
                    {
                        unityEvent.Invoke();
                    }
                }
            }
        }
    }
}
