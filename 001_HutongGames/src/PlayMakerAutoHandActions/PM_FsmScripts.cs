/*
 * Four PlayMaker actions, each driving a haptic component on a GameObject through reflection and
 * finishing in the same frame it is entered. Each resolves its target from the owner-default field
 * and fetches the component by the type name string HandHapticController. It then looks up a
 * public method by name and invokes it with no arguments. The start and stop actions call
 * StartHapticLoop and StopHapticLoop. The two trigger actions both call PlaySingleHaptic and
 * differ only in that HandHapticTriggerAction logs nothing on success. A missing object, component
 * or method only produces a warning, and the action still finishes.
 */
#pragma warning disable 649
using HutongGames.PlayMaker;
using System.Reflection;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace PlayMakerAutoHandActions
{
    /// <summary>
    /// Looks up the component by its type name and calls the method by reflection. These actions
    /// therefore compile without a direct reference to HandHapticController.
    /// </summary>
    [ActionCategory("AutoHand")]
    [Tooltip("HandHapticLoop の StartHapticLoop メソッドを呼び出します")]
    public class HandHapticLoopStartAction : FsmStateAction
    {
        [RequiredField]
        [Tooltip("HandHapticLoop コンポーネントがアタッチされた GameObject")]
        public FsmOwnerDefault gameObject;

        /// <summary>
        /// Each OnEnter overwrites this with the result of that entry's lookup, which may be null.
        /// </summary>
        private Component hapticComponent;

        public override void Reset()
        {
            gameObject = null;
        }

        public override void OnEnter()
        {
            // GetOwnerDefaultTarget resolves the field to either the FSM's own GameObject or a
            // chosen one, depending on how the field is set.
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            // Catches both an unset field and a target that resolves to nothing.
            if (go != null)
            {
                // The string overload of GetComponent looks the type up by name at runtime. A
                // renamed or absent type yields null here rather than a compile error.
                hapticComponent = go.GetComponent("HandHapticController");
                if (hapticComponent != null)
                {
                    // GetMethod with only a name searches public methods. If several overloads
                    // share the name, it throws instead of returning null.
                    MethodInfo method = hapticComponent.GetType().GetMethod("StartHapticLoop");
                    if (method != null)
                    {
                        // The null argument array only fits a parameterless method. A method that
                        // takes parameters would make Invoke throw.
                        method.Invoke(hapticComponent, null);
                        Debug.Log("[HandHapticLoopStartAction] StartHapticLoop 呼び出し成功");
                    }
                    else
                    {
                        Debug.LogWarning("[HandHapticLoopStartAction] StartHapticLoop メソッドが見つかりませんでした。");
                    }
                }
                else
                {
                    Debug.LogWarning("[HandHapticLoopStartAction] HandHapticLoop コンポーネントが見つかりませんでした。");
                }
            }
            else
            {
                Debug.LogWarning("[HandHapticLoopStartAction] GameObject が設定されていません。");
            }

            // Finish is reached on every path that does not throw, so the action never stays
            // active past OnEnter.
            Finish();
        }
    }

    /// <summary>
    /// Mirrors the start action. It only calls StopHapticLoop on the first HandHapticController found on
    /// the object.
    /// </summary>
    [ActionCategory("AutoHand")]
    [Tooltip("HandHapticLoop の StopHapticLoop メソッドを呼び出します")]
    public class HandHapticLoopStopAction : FsmStateAction
    {
        /// <summary>
        /// Marked required, so the PlayMaker editor flags the action when no target is chosen.
        /// </summary>
        [RequiredField]
        [Tooltip("HandHapticLoop コンポーネントがアタッチされた GameObject")]
        public FsmOwnerDefault gameObject;

        private Component hapticComponent;

        public override void Reset()
        {
            gameObject = null;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go != null)
            {
                // If the object has several HandHapticController components, only the first one returned
                // is stopped.
                hapticComponent = go.GetComponent("HandHapticController");
                if (hapticComponent != null)
                {
                    // Same reflection path as the start action; only the method name differs.
                    MethodInfo method = hapticComponent.GetType().GetMethod("StopHapticLoop");
                    if (method != null)
                    {
                        method.Invoke(hapticComponent, null);
                        Debug.Log("[HandHapticLoopStopAction] StopHapticLoop 呼び出し成功");
                    }
                    else
                    {
                        Debug.LogWarning("[HandHapticLoopStopAction] StopHapticLoop メソッドが見つかりませんでした。");
                    }
                }
                else
                {
                    Debug.LogWarning("[HandHapticLoopStopAction] HandHapticLoop コンポーネントが見つかりませんでした。");
                }
            }
            else
            {
                Debug.LogWarning("[HandHapticLoopStopAction] GameObject が設定されていません。");
            }

            Finish();
        }
    }

    /// <summary>
    /// Calls PlaySingleHaptic on the HandHapticController component, using the same lookup as the
    /// loop actions, and logs both success and failure.
    /// </summary>
    [ActionCategory("AutoHand")]
    [Tooltip("HandHapticSingle または HandHapticLoop の TriggerSingleHaptic メソッドを呼び出します")]
    public class HandHapticSingleTriggerAction : FsmStateAction
    {
        [RequiredField]
        [Tooltip("HandHapticSingle または HandHapticLoop コンポーネントがアタッチされた GameObject")]
        public FsmOwnerDefault gameObject;

        /// <summary>
        /// Assigned in OnEnter. It holds null if the object has no component of that type name.
        /// </summary>
        private Component hapticComponent;

        public override void Reset()
        {
            gameObject = null;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go != null)
            {
                hapticComponent = go.GetComponent("HandHapticController");
                if (hapticComponent != null)
                {
                    MethodInfo method = hapticComponent.GetType().GetMethod("PlaySingleHaptic");
                    if (method != null)
                    {
                        method.Invoke(hapticComponent, null);
                        Debug.Log("[HandHapticSingleTriggerAction] TriggerSingleHaptic 呼び出し成功");
                    }
                    else
                    {
                        Debug.LogWarning("[HandHapticSingleTriggerAction] TriggerSingleHaptic メソッドが見つかりませんでした。");
                    }
                }
                else
                {
                    Debug.LogWarning("[HandHapticSingleTriggerAction] HandHapticSingle または HandHapticLoop コンポーネントが見つかりませんでした。");
                }
            }
            else
            {
                Debug.LogWarning("[HandHapticSingleTriggerAction] GameObject が設定されていません。");
            }

            Finish();
        }
    }

    /// <summary>
    /// Makes the same call as HandHapticSingleTriggerAction but stays silent when the call
    /// succeeds, so only failures are logged.
    /// </summary>
    [ActionCategory("AutoHand")]
    [Tooltip("HandHapticSingle または HandHapticLoop の TriggerSingleHaptic メソッドを呼び出します")]
    public class HandHapticTriggerAction : FsmStateAction
    {
        [RequiredField]
        [Tooltip("HandHapticSingle または HandHapticLoop コンポーネントがアタッチされた GameObject")]
        public FsmOwnerDefault gameObject;

        private Component hapticComponent;

        public override void Reset()
        {
            gameObject = null;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go != null)
            {
                hapticComponent = go.GetComponent("HandHapticController");
                if (hapticComponent != null)
                {
                    MethodInfo method = hapticComponent.GetType().GetMethod("PlaySingleHaptic");
                    if (method != null)
                    {
                        // An exception thrown inside the invoked method surfaces wrapped in a
                        // TargetInvocationException. Finish below is then not reached.
                        method.Invoke(hapticComponent, null);
                    }
                    else
                    {
                        Debug.LogWarning("[HandHapticTriggerAction] TriggerSingleHaptic メソッドが見つかりませんでした。");
                    }
                }
                else
                {
                    Debug.LogWarning("[HandHapticTriggerAction] HandHapticSingle または HandHapticLoop コンポーネントが見つかりませんでした。");
                }
            }
            else
            {
                Debug.LogWarning("[HandHapticTriggerAction] GameObject が設定されていません。");
            }

            // Because the action finishes in OnEnter, it needs no OnUpdate. Re-entering the state
            // repeats the lookup and the call.
            Finish();
        }
    }
}
