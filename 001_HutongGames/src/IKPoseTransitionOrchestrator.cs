/*
 * Runs an Inspector-configured list of steps as one coroutine. Each step can set an Animator
 * parameter or crossfade, move something through a position list mover, start an IK weight
 * transition, swap VR IK targets or blend their global weight, pin or release effectors, and
 * change look-at behaviour. Execute starts ExecuteSequence, which can first zero the FBBIK
 * position weight and wait a frame. It then handles each non-null step in array order:
 * before-event, actions, after-event, then the step's waits. Execute, Cancel, OnDisable and the
 * sequence share _isRunning and _activeCoroutine, which decide whether a new request restarts the
 * run or is ignored.
 */
using System;
using System.Collections;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// FBBIKポーズ切り替えにおける各コンポーネントの実行順序を管理するコーディネーター。
/// 「状態を切り離す → 移動する → 状態を戻す」の手順を1つのシーケンスとして定義し、
/// 順番の入れ替わりによるバグを原理的に防ぐ。
/// </summary>
public class IKPoseTransitionOrchestrator : MonoBehaviour
{
    // ============================================================
    //  ステップ型定義
    // ============================================================
    [Serializable]
    public class TransitionStep
    {
        /// <summary>
        /// Picks the Animator call. Only CrossFade reads the crossFade fields; the other four read
        /// animatorParamName plus the matching typed value field.
        /// </summary>
        public enum AnimatorAction
        {
            SetTrigger,
            SetBool,
            SetInteger,
            SetFloat,
            CrossFade
        }

        public enum LookAtAction
        {
            FadeIn,
            FadeOut,
            SwitchByIndex,
            SwitchByName,
            SetSpeedByName
        }

        public enum PinAction
        {
            ExecutePin,
            ExecuteRelease,
            ResetAll
        }

        public enum VRIKAction
        {
            TargetSwap,
            SetGlobalWeight
        }

        /// <summary>
        /// On and Off call the transitioner's own on/off transitions; only CustomWeight reads
        /// customWeight.
        /// </summary>
        public enum WeightAction
        {
            On,
            Off,
            CustomWeight
        }

        [Tooltip("ステップの識別名（デバッグ用）")]
        public string label = "Step";

        /// <summary>
        /// An action runs only when its use flag is set and its component reference is non-null; a
        /// flag with a missing reference is skipped silently.
        /// </summary>
        [Header("WorldPositionListMover")]
        [Tooltip("Transform移動を実行するか")]
        public bool useWorldMover;
        public WorldPositionListMover worldMover;

        /// <summary>
        /// moveIndex takes priority over moveName, so a name is used only while the index is
        /// negative.
        /// </summary>
        [Tooltip("移動先のインデックス（-1で無視）")]
        public int moveIndex = -1;
        [Tooltip("移動先の名前（空で無視）")]
        public string moveName = "";

        [Header("IKWeightTransitioner")]
        [Tooltip("IKウェイト遷移を実行するか")]
        public bool useIKWeight;
        public IKWeightTransitioner ikWeightTransitioner;
        /// <summary>
        /// customWeight below is read only when this is CustomWeight.
        /// </summary>
        public WeightAction weightAction = WeightAction.Off;
        [Range(0f, 1f)]
        public float customWeight = 0f;

        [Header("FBMultiEffectorPinManager")]
        [Tooltip("エフェクターPin操作を実行するか")]
        public bool usePinManager;
        public FBMultiEffectorPinManager pinManager;
        /// <summary>
        /// pinActionIndices is read by ExecutePin and ExecuteRelease; ResetAll ignores it.
        /// </summary>
        public PinAction pinAction = PinAction.ExecutePin;
        [Tooltip("Pin/Releaseする対象のアクションインデックス（複数指定可能）")]
        public int[] pinActionIndices = new int[0];

        [Header("VRFullBodyIKManager")]
        [Tooltip("VR IK操作を実行するか")]
        public bool useVRIKManager;
        public VRFullBodyIKManager vrIKManager;
        /// <summary>
        /// vrGlobalWeight is read only by SetGlobalWeight; TargetSwap takes no argument.
        /// </summary>
        public VRIKAction vrIKAction = VRIKAction.TargetSwap;
        [Range(0f, 1f)]
        public float vrGlobalWeight;

        [Header("NPCFBBIKLookAtController")]
        [Tooltip("LookAt操作を実行するか")]
        public bool useLookAt;
        public NPCFBBIKLookAtController lookAtController;
        public LookAtAction lookAtAction = LookAtAction.FadeOut;
        public int lookAtTargetIndex;   // SwitchByIndex 用
        /// <summary>
        /// One name field serves both SwitchByName and SetSpeedByName, so a step can use it for
        /// only one of them.
        /// </summary>
        public string lookAtTargetName = "";  // SwitchByName / SetSpeedByName 用

        [Header("Animator")]
        [Tooltip("Animatorパラメータを変更するか")]
        public bool useAnimator;
        public Animator animator;
        public AnimatorAction animatorAction = AnimatorAction.SetTrigger;
        public string animatorParamName = "";
        public bool animatorBoolValue;
        public int animatorIntValue;
        public float animatorFloatValue;
        [Tooltip("CrossFade用: ステート名")]
        public string crossFadeStateName = "";
        [Tooltip("CrossFade用: 遷移時間")]
        [Range(0f, 2f)]
        public float crossFadeDuration = 0.25f;
        [Tooltip("CrossFade用: レイヤー")]
        public int crossFadeLayer = 0;

        /// <summary>
        /// After a step, a frame wait (if enabled) happens first, then this timed wait. For
        /// example, waitOneFrame true with waitAfter 0.5 gives one frame and then about 0.5 seconds
        /// before the next step.
        /// </summary>
        [Header("タイミング")]
        [Tooltip("このステップ実行後の待機時間（秒）。0でフレーム待ちなし。")]
        [Range(0f, 5f)]
        public float waitAfter = 0f;
        [Tooltip("次フレームまで待つか（waitAfterとは別に1フレーム待つ）")]
        public bool waitOneFrame = false;

        [Header("追加イベント")]
        [Tooltip("このステップの実行前に発火するイベント")]
        public UnityEvent onBeforeStep;
        [Tooltip("このステップの実行後に発火するイベント")]
        public UnityEvent onAfterStep;
    }

    [Header("トランジション設定")]
    [SerializeField]
    private string transitionName = "PoseTransition";

    /// <summary>
    /// Steps run in array order, and null entries are skipped without any wait.
    /// </summary>
    [SerializeField]
    private TransitionStep[] steps = new TransitionStep[0];

    /// <summary>
    /// When true, a second Execute during a run stops the old coroutine and starts again from step
    /// 0. When false, the second request is dropped.
    /// </summary>
    [Header("安全設定")]
    [SerializeField]
    [Tooltip("実行中に新しいトランジションが要求された場合の挙動")]
    private bool cancelPreviousOnNew = true;

    /// <summary>
    /// The weight is set to 0 only when targetFBBIK is also assigned. The sequence never writes the
    /// old value back.
    /// </summary>
    [SerializeField]
    [Tooltip("開始前にFBBIKのIKPositionWeightを強制的に0にするか")]
    private bool forceZeroWeightBeforeStart = true;

    [SerializeField]
    [Tooltip("forceZeroWeightBeforeStart用のFBBIK参照")]
    private RootMotion.FinalIK.FullBodyBipedIK targetFBBIK;

    [Header("デバッグ")]
    [SerializeField]
    private bool enableDebugLog;

    [Header("イベント")]
    public UnityEvent OnSequenceStarted;
    public UnityEvent OnSequenceCompleted;

    /// <summary>
    /// Holds the handle of the running sequence so Execute and Cancel can stop it. It is null when
    /// idle.
    /// </summary>
    private Coroutine _activeCoroutine;
    private bool _isRunning;

    // ============================================================
    //  公開メソッド
    // ============================================================

    /// <summary>
    /// トランジションシーケンスを実行する。
    /// Unity Event（Inspector）から呼ぶ。
    /// </summary>
    public void Execute()
    {
        // StartCoroutine cannot run on an inactive object, and a disabled component should not
        // start new runs, so both cases return early.
        if (!gameObject.activeInHierarchy || !enabled)
        {
            return;
        }

        if (_isRunning)
        {
            if (cancelPreviousOnNew)
            {
                Log("前のトランジションを中断して再開始します");
                // A stopped run never reaches its completion code, so OnSequenceCompleted is not
                // fired for the interrupted sequence. Actions already applied by its earlier steps
                // stay in effect.
                if (_activeCoroutine != null)
                {
                    StopCoroutine(_activeCoroutine);
                }
            }
            else
            {
                Log("トランジション実行中のため無視されました");
                return;
            }
        }

        // The handle is overwritten here on both a fresh start and a restart. In both cases
        // ExecuteSequence sets _isRunning itself.
        _activeCoroutine = StartCoroutine(ExecuteSequence());
    }

    /// <summary>
    /// 実行中のトランジションを強制中断する。
    /// </summary>
    public void Cancel()
    {
        // Stopping at a yield leaves earlier steps' effects and any zeroed FBBIK weight as they
        // are; nothing is rolled back.
        if (_activeCoroutine != null)
        {
            StopCoroutine(_activeCoroutine);
            _activeCoroutine = null;
        }

        // This is cleared even when nothing was running, so Cancel can be called at any time.
        _isRunning = false;
        Log("トランジションが中断されました");
    }

    private void OnDisable()
    {
        // Unity stops running coroutines when the object is deactivated (not when only this
        // component is disabled), so clear the state then.
        if (gameObject.activeInHierarchy) return;
        // OnSequenceCompleted is not fired for a run ended this way.
        _activeCoroutine = null;
        _isRunning = false;
    }

    // ============================================================
    //  シーケンス実行
    // ============================================================
    private IEnumerator ExecuteSequence()
    {
        // This is set before OnSequenceStarted fires, so an Execute call from a start listener is
        // treated as a request during a run.
        _isRunning = true;
        OnSequenceStarted?.Invoke();

        Log("=== シーケンス開始: " + transitionName
            + " (" + steps.Length + "ステップ) ===");

        // --- 開始前の安全処理: FBBIK IKPositionWeight を0にする ---
        if (forceZeroWeightBeforeStart && targetFBBIK != null)
        {
            // The previous value is read only for the log line below.
            float originalWeight = targetFBBIK.solver.IKPositionWeight;
            targetFBBIK.solver.IKPositionWeight = 0f;
            Log("IKPositionWeight を強制0に (元: " + originalWeight.ToString("F2") + ")");
            // This frame wait happens only when the weight was actually zeroed, so without an
            // FBBIK reference step 0 runs in the same frame as Execute.
            yield return null; // 1フレーム待機（FinalIK内部処理反映）
        }

        // --- 各ステップを順次実行 ---
        for (int i = 0; i < steps.Length; i++)
        {
            var step = steps[i];
            if (step == null)
            {
                continue;
            }

            Log("  Step " + i + ": " + step.label);
            step.onBeforeStep?.Invoke();

            // Every action of one step runs synchronously within the same frame. Waits occur only
            // between steps, so any ordering that needs a frame between two actions must be split
            // into separate steps.
            ExecuteStep(step);

            step.onAfterStep?.Invoke();

            // A step with no frame wait and waitAfter 0 lets the next step run in the same frame.
            if (step.waitOneFrame)
            {
                yield return null;
            }
            if (step.waitAfter > 0f)
            {
                yield return new WaitForSeconds(step.waitAfter);
            }
        }

        // State is cleared before the completion event. If a listener calls Execute, it then
        // starts a fresh run, and its new handle is not wiped afterwards.
        _isRunning = false;
        _activeCoroutine = null;
        OnSequenceCompleted?.Invoke();
        Log("=== シーケンス完了: " + transitionName + " ===");
    }

    /// <summary>
    /// 1ステップ内のアクションを実行する。
    /// </summary>
    private void ExecuteStep(TransitionStep step)
    {
        // --- Animator ---
        if (step.useAnimator && step.animator != null)
        {
            // Actions run in a fixed order inside a step: Animator, mover, IK weight, VR IK, pins,
            // then look-at. This holds no matter how the fields are arranged in the Inspector.
            ExecuteAnimatorAction(step);
        }

        // --- WorldPositionListMover ---
        if (step.useWorldMover && step.worldMover != null)
        {
            ExecuteWorldMover(step);
        }

        // --- IKWeightTransitioner ---
        if (step.useIKWeight && step.ikWeightTransitioner != null)
        {
            ExecuteIKWeight(step);
        }

        // --- VR IK (VRFullBodyIKManager) ---
        if (step.useVRIKManager && step.vrIKManager != null)
        {
            ExecuteVRIKAction(step);
        }

        // --- FBMultiEffectorPinManager ---
        if (step.usePinManager && step.pinManager != null)
        {
            ExecutePinAction(step);
        }

        // --- NPCFBBIKLookAtController ---
        if (step.useLookAt && step.lookAtController != null)
        {
            ExecuteLookAtAction(step);
        }
    }

    // ============================================================
    //  各コンポーネントの実行メソッド
    // ============================================================
    private void ExecuteAnimatorAction(TransitionStep step)
    {
        // An enum value outside the listed cases matches no branch and does nothing.
        switch (step.animatorAction)
        {
            case TransitionStep.AnimatorAction.SetTrigger:
                step.animator.SetTrigger(step.animatorParamName);
                Log("    Animator.SetTrigger(" + step.animatorParamName + ")");
                break;
            case TransitionStep.AnimatorAction.SetBool:
                step.animator.SetBool(step.animatorParamName, step.animatorBoolValue);
                Log("    Animator.SetBool(" + step.animatorParamName + ", " + step.animatorBoolValue + ")");
                break;
            case TransitionStep.AnimatorAction.SetInteger:
                step.animator.SetInteger(step.animatorParamName, step.animatorIntValue);
                Log("    Animator.SetInteger(" + step.animatorParamName + ", " + step.animatorIntValue + ")");
                break;
            case TransitionStep.AnimatorAction.SetFloat:
                step.animator.SetFloat(step.animatorParamName, step.animatorFloatValue);
                Log("    Animator.SetFloat(" + step.animatorParamName + ", " + step.animatorFloatValue + ")");
                break;
            case TransitionStep.AnimatorAction.CrossFade:
                // Uses the fixed-time variant, so crossFadeDuration is in seconds rather than a
                // fraction of the state length; animatorParamName is ignored here.
                step.animator.CrossFadeInFixedTime(step.crossFadeStateName, step.crossFadeDuration, step.crossFadeLayer);
                Log("    Animator.CrossFade(" + step.crossFadeStateName + ", " + step.crossFadeDuration + "s)");
                break;
        }
    }

    private void ExecuteWorldMover(TransitionStep step)
    {
        // With the defaults (index -1, empty name) the mover is enabled but nothing moves. For
        // example, index 2 with name "A" moves by index 2 and ignores the name.
        if (step.moveIndex >= 0)
        {
            step.worldMover.MoveToPositionByIndex(step.moveIndex);
            Log("    WorldMover.MoveByIndex(" + step.moveIndex + ")");
        }
        else if (!string.IsNullOrEmpty(step.moveName))
        {
            step.worldMover.MoveToPositionByName(step.moveName);
            Log("    WorldMover.MoveByName(" + step.moveName + ")");
        }
    }

    private void ExecuteIKWeight(TransitionStep step)
    {
        switch (step.weightAction)
        {
            case TransitionStep.WeightAction.On:
                step.ikWeightTransitioner.StartTransitionOn();
                Log("    IKWeight → On");
                break;
            case TransitionStep.WeightAction.Off:
                step.ikWeightTransitioner.StartTransitionOff();
                Log("    IKWeight → Off");
                break;
            case TransitionStep.WeightAction.CustomWeight:
                // customWeight is limited to 0–1 by its Range attribute in the Inspector only; a
                // value set from code is passed through unchanged.
                step.ikWeightTransitioner.StartTransitionWithWeight(step.customWeight);
                Log("    IKWeight → " + step.customWeight.ToString("F2"));
                break;
        }
    }

    private void ExecuteVRIKAction(TransitionStep step)
    {
        switch (step.vrIKAction)
        {
            case TransitionStep.VRIKAction.TargetSwap:
                step.vrIKManager.ExecuteTargetSwap();
                Log("    VRIK.TargetSwap()");
                break;
            case TransitionStep.VRIKAction.SetGlobalWeight:
                // Passes vrGlobalWeight to the manager's smooth setter; the orchestrator does not
                // wait for the blend to finish.
                step.vrIKManager.SetGlobalWeightSmooth(step.vrGlobalWeight);
                Log("    VRIK.SetGlobalWeight(" + step.vrGlobalWeight.ToString("F2") + ")");
                break;
        }
    }

    private void ExecutePinAction(TransitionStep step)
    {
        // Indices are sent one at a time in array order.
        switch (step.pinAction)
        {
            case TransitionStep.PinAction.ExecutePin:
                // A null array skips both the calls and the log. An empty array makes no calls but
                // still logs "[]".
                if (step.pinActionIndices != null)
                {
                    foreach (int idx in step.pinActionIndices)
                    {
                        step.pinManager.ExecutePin(idx);
                    }
                    Log("    Pin.ExecutePin([" + string.Join(", ", step.pinActionIndices) + "])");
                }
                break;
            case TransitionStep.PinAction.ExecuteRelease:
                if (step.pinActionIndices != null)
                {
                    foreach (int idx in step.pinActionIndices)
                    {
                        step.pinManager.ExecuteRelease(idx);
                    }
                    Log("    Pin.ExecuteRelease([" + string.Join(", ", step.pinActionIndices) + "])");
                }
                break;
            // Clears effectors through the manager without reading any index.
            case TransitionStep.PinAction.ResetAll:
                step.pinManager.ResetAllEffectors();
                Log("    Pin.ResetAll()");
                break;
        }
    }

    private void ExecuteLookAtAction(TransitionStep step)
    {
        // Each case forwards one field, or none, to the controller; index and name are not checked
        // here.
        switch (step.lookAtAction)
        {
            case TransitionStep.LookAtAction.FadeIn:
                step.lookAtController.FadeIn();
                Log("    LookAt.FadeIn()");
                break;
            case TransitionStep.LookAtAction.FadeOut:
                step.lookAtController.FadeOut();
                Log("    LookAt.FadeOut()");
                break;
            case TransitionStep.LookAtAction.SwitchByIndex:
                step.lookAtController.SwitchTargetByIndex(step.lookAtTargetIndex);
                Log("    LookAt.SwitchByIndex(" + step.lookAtTargetIndex + ")");
                break;
            case TransitionStep.LookAtAction.SwitchByName:
                step.lookAtController.SwitchTargetByName(step.lookAtTargetName);
                Log("    LookAt.SwitchByName(" + step.lookAtTargetName + ")");
                break;
            case TransitionStep.LookAtAction.SetSpeedByName:
                step.lookAtController.SetSpeedByName(step.lookAtTargetName);
                Log("    LookAt.SetSpeedByName(" + step.lookAtTargetName + ")");
                break;
        }
    }

    // ============================================================
    //  デバッグ
    // ============================================================
    private void Log(string message)
    {
        // With logging off, messages are dropped, though the caller has already built the string.
        if (!enableDebugLog)
        {
            return;
        }
        // Passes this component as context so the console entry highlights its object; the prefix
        // uses rich-text color and bold tags.
        Debug.Log("<color=#FFD700><b>[IKOrchestrator]</b></color> " + message, this);
    }
}
