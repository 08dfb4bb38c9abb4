/*
 * Pins FinalIK full-body effectors to target transforms by numbered actions and fades their
 * weights in and out over fixed-update steps. Awake builds a PinState only for each definition
 * whose effector resolves, so action indices refer to pinStates, not pinDefinitions. Position and
 * rotation weights are written straight to the effector. Limb-mapping and bend weights are kept in
 * PinState and pushed into the solver by HandleIKPreUpdate before each solve. The same handler
 * also moves effectors that follow their target at a fixed offset. Each state runs at most one
 * coroutine, and every method that changes a state stops the previous coroutine first.
 */
using System.Collections;
using UnityEngine;
using RootMotion.FinalIK;
using System.Collections.Generic;

/// <summary>
/// 複数のIKエフェクタを個別に制御・切り替えるためのピン止めマネージャー。
/// FinalIKの IKEffector の positionWeight, rotationWeight, IKMappingLimb の weight, FBIKChain の bendConstraint.weight を
/// 時間をかけて0から目標値にアニメーションさせる機能を持ちます。
/// </summary>
[DefaultExecutionOrder(100)]
[RequireComponent(typeof(FullBodyBipedIK))]
public class FBMultiEffectorPinManager : MonoBehaviour
{
    // --------------------------------------------------------
    // Inspectorで設定する構造体
    // --------------------------------------------------------
    [System.Serializable]
    public struct PinSettings
    {
        [Tooltip("識別用の名前")]
        public string actionName;
        /// <summary>
        /// Selects the effector, chain and limb mapping that Awake looks up on the solver.
        /// </summary>
        public FullBodyBipedEffector effectorType;
        public Transform targetTransform;

        /// <summary>
        /// Each target weight is reached at the end of a pin fade. A weight is only touched when
        /// its use flag is set.
        /// </summary>
        [Header("Weight Settings")]
        public bool usePositionWeight;
        [Range(0, 1)] public float targetPositionWeight;

        public bool useRotationWeight;
        [Range(0, 1)] public float targetRotationWeight;

        public bool useMappingWeight;
        [Range(0, 1)] public float targetMappingWeight;

        [Header("Bend Goal Settings")]
        public bool useBendGoalWeight;
        /// <summary>
        /// Assigned to the chain's bend constraint only while the state is pinned and not
        /// releasing.
        /// </summary>
        public Transform bendGoal;
        [Range(0, 1)] public float targetBendGoalWeight;

        [Header("IK Options")]
        public bool maintainRelativePosition;
        /// <summary>
        /// This is the length in seconds of one fade. SwitchTargetSequence runs two fades, so a
        /// full pin takes about twice this plus two fixed steps.
        /// </summary>
        [Range(0.01f, 2f)] public float duration;
    }

    private class PinState
    {
        public PinSettings settings;
        public IKEffector effector;
        public FBIKChain chain;
        public IKMappingLimb limbMapping;
        public Coroutine activeCoroutine;

        /// <summary>
        /// isPinned covers both attaching and attached. isTransitioning is true while a fade
        /// coroutine runs. isReleasing blocks the bend-goal assignment during a release fade.
        /// </summary>
        public bool isPinned;
        public bool isTransitioning;
        public bool isReleasing;

        /// <summary>
        /// These weights are held here and applied in HandleIKPreUpdate, not written to the solver
        /// directly.
        /// </summary>
        public float currentMappingW;
        public float currentBendW;
        /// <summary>
        /// Offsets are in targetTransform's local space. They are captured only when pinning with
        /// maintainRelativePosition.
        /// </summary>
        public Vector3 localPosOffset;
        public Quaternion localRotOffset;
    }

    [Header("Pin Action List")]
    [SerializeField]
    private List<PinSettings> pinDefinitions = new List<PinSettings>();

    private List<PinState> pinStates = new List<PinState>();
    private FullBodyBipedIK ik;
    private bool isInitialized = false;

    /// <summary>
    /// A single cached yield instruction is shared by all coroutines, so no new object is allocated
    /// on each fixed-step wait.
    /// </summary>
    private readonly WaitForFixedUpdate _waitFixed = new WaitForFixedUpdate();

    // --------------------------------------------------------
    // 初期化
    // --------------------------------------------------------

    void Awake()
    {
        if (!TryGetComponent(out ik))
        {
            Debug.LogError($"[{name}] FullBodyBipedIK is missing.");
            enabled = false;
            return;
        }

        for (int i = 0; i < pinDefinitions.Count; i++)
        {
            var settings = pinDefinitions[i];
            var effector = ik.solver.GetEffector(settings.effectorType);
            // Skipping a definition shifts later indices down. For example, if definition 1 has no
            // effector, definition 2 is driven with action index 1.
            if (effector == null) continue;

            var limbMapping = ik.solver.GetLimbMapping(settings.effectorType);

            PinState state = new PinState
            {
                settings = settings,
                effector = effector,
                chain = ik.solver.GetChain(settings.effectorType),
                limbMapping = limbMapping,
                currentMappingW = limbMapping != null ? limbMapping.weight : 1f
            };

            pinStates.Add(state);
        }
        isInitialized = true;
    }

    void OnEnable()
    {
        if (isInitialized && ik != null)
        {
            ApplyInitialWeights();
            // Subscribing here and unsubscribing in OnDisable keeps a single handler attached
            // across disable and enable cycles.
            ik.solver.OnPreUpdate += HandleIKPreUpdate;
        }
    }

    void OnDisable()
    {
        if (ik != null) ik.solver.OnPreUpdate -= HandleIKPreUpdate;

        for (int i = 0; i < pinStates.Count; i++)
        {
            StopTransition(pinStates[i]);
        }
    }

    private void ApplyInitialWeights()
    {
        for (int i = 0; i < pinStates.Count; i++)
        {
            var state = pinStates[i];
            // On re-enable, each pinned state with a mapping weight snaps that weight to its
            // target. For example, a target of 0.3 sets limbMapping.weight to 0.3 at once.
            if (state.settings.useMappingWeight && state.limbMapping != null && state.isPinned)
            {
                state.currentMappingW = state.settings.targetMappingWeight;
                state.limbMapping.weight = state.currentMappingW;
            }
        }
    }

    private void HandleIKPreUpdate()
    {
        for (int i = 0; i < pinStates.Count; i++)
        {
            var state = pinStates[i];
            // Idle states leave the solver's mapping and bend values as they are.
            if (!state.isPinned && !state.isTransitioning) continue;

            if (state.settings.useMappingWeight && state.limbMapping != null)
            {
                state.limbMapping.weight = state.currentMappingW;
            }

            if (state.settings.useBendGoalWeight && state.chain != null)
            {
                // The bend weight is written even while releasing, so the fade toward 0 reaches
                // the solver. During release the existing bend goal is kept but not reassigned.
                state.chain.bendConstraint.weight = state.currentBendW;

                if (state.isPinned && state.settings.bendGoal != null && !state.isReleasing)
                {
                    state.chain.bendConstraint.bendGoal = state.settings.bendGoal;
                }
            }

            if (state.isPinned && state.settings.maintainRelativePosition && state.settings.targetTransform != null)
            {
                // The stored local offset is turned back into world space before each solve, so
                // the effector follows a moving target and keeps its pin-time pose relative to it.
                state.effector.position = state.settings.targetTransform.TransformPoint(state.localPosOffset);
                state.effector.rotation = state.settings.targetTransform.rotation * state.localRotOffset;
            }
        }
    }

    // --------------------------------------------------------
    // 制御メソッド
    // --------------------------------------------------------

    public void ExecutePin(int actionIndex)
    {
        // An index below 0 or at or beyond pinStates.Count, or any call before Awake has finished,
        // is ignored silently.
        if (!isInitialized || actionIndex < 0 || actionIndex >= pinStates.Count) return;

        PinState state = pinStates[actionIndex];
        // Any fade in progress is stopped. The new sequence starts from whatever weights the fade
        // left.
        StopTransition(state);

        state.isPinned = true;
        state.isTransitioning = true;
        state.isReleasing = false;

        state.activeCoroutine = StartCoroutine(SwitchTargetSequence(state));
    }

    public void ExecutePinImmediate(int actionIndex)
    {
        if (!isInitialized || actionIndex < 0 || actionIndex >= pinStates.Count) return;

        PinState state = pinStates[actionIndex];
        StopTransition(state);

        state.isPinned = true;
        state.isTransitioning = false;
        state.isReleasing = false;

        Transform targetTransform = state.settings.targetTransform;
        if (targetTransform == null)
        {
            state.isPinned = false;
            return;
        }

        if (state.settings.maintainRelativePosition)
        {
            // With no target, the solver uses the effector position that HandleIKPreUpdate sets
            // from the stored offset.
            state.effector.target = null;
            // Offsets are taken from the bone's current pose, so the pinned limb stays where it is
            // relative to the target.
            state.localPosOffset = targetTransform.InverseTransformPoint(state.effector.bone.position);
            state.localRotOffset = Quaternion.Inverse(targetTransform.rotation) * state.effector.bone.rotation;
        }
        else
        {
            state.effector.target = targetTransform;
        }

        if (state.settings.usePositionWeight)
            state.effector.positionWeight = state.settings.targetPositionWeight;

        if (state.settings.useRotationWeight)
            state.effector.rotationWeight = state.settings.targetRotationWeight;

        // Mapping and bend weights only go into PinState. They reach the solver on its next
        // pre-update, because isPinned is now true.
        if (state.settings.useMappingWeight)
            state.currentMappingW = state.settings.targetMappingWeight;

        if (state.settings.useBendGoalWeight)
            state.currentBendW = state.settings.targetBendGoalWeight;
    }

    public void ExecuteRelease(int actionIndex)
    {
        if (!isInitialized || actionIndex < 0 || actionIndex >= pinStates.Count) return;

        PinState state = pinStates[actionIndex];
        StopTransition(state);

        // isPinned stays true during the release fade, so HandleIKPreUpdate keeps applying the
        // falling weights. It turns false only in onComplete.
        state.isTransitioning = true;
        state.isReleasing = true;

        state.activeCoroutine = StartCoroutine(
            TransitionWeight(state, pinning: false, onComplete: () =>
            {
                state.isPinned = false;
                state.isReleasing = false;
                // The target is cleared only after the fade ends, so the effector keeps following
                // it until the weights reach their release values.
                state.effector.target = null;
            })
        );
    }

    public void ResetAllEffectors()
    {
        if (!isInitialized) return;

        for (int i = 0; i < pinStates.Count; i++)
        {
            var state = pinStates[i];
            StopTransition(state);

            state.isPinned = false;
            state.isTransitioning = false;
            state.isReleasing = false;

            // Weights are written straight to the solver here, because the now-idle states are
            // skipped by HandleIKPreUpdate.
            state.effector.target = null;
            state.effector.positionWeight = 0f;
            state.effector.rotationWeight = 0f;

            // These are the same values a release fade ends at: mapping 1 and bend 0.
            state.currentMappingW = 1f;
            if (state.limbMapping != null) state.limbMapping.weight = 1f;

            state.currentBendW = 0f;
            if (state.chain != null) state.chain.bendConstraint.weight = 0f;
        }
    }

    /// <summary>
    /// キャラクターの状態を初期化する。
    /// 順番：IKを無効化 → エフェクタウェイトをリセット → IKWeightTransitionerを0に → Animatorを再バインド
    /// </summary>
    public void HardResetAvatar()
    {
        // ① IK を無効化して FinalIK の内部状態を止める
        if (ik != null)
            ik.enabled = false;

        // ② 全エフェクタのウェイトをリセットする
        ResetAllEffectors();

        // ③ IKWeightTransitioner の重みを 0 にセットする
        if (TryGetComponent(out IKWeightTransitioner transitioner))
            transitioner.SetWeightImmediate(0f);

        // ④ Animator を再バインドして即時評価する
        var animator = GetComponent<Animator>();

        if(animator != null)
        {
            // Rebind resets the Animator's bindings and state. Update(0f) then evaluates it once
            // without advancing time, so the pose is applied immediately.
            animator.Rebind();
            animator.Update(0f);
        }
    }

    private void StopTransition(PinState state)
    {
        if (state.activeCoroutine != null)
        {
            // The reference is cleared so a later call does not try to stop the same coroutine
            // again.
            StopCoroutine(state.activeCoroutine);
            state.activeCoroutine = null;
        }
    }

    // --------------------------------------------------------
    // コルーチン
    // --------------------------------------------------------

    private IEnumerator SwitchTargetSequence(PinState state)
    {
        // The Epsilon floor prevents division by zero when duration is 0.
        float duration = Mathf.Max(state.settings.duration, Mathf.Epsilon);
        float elapsed = 0f;

        // Fades start from the current weights, so interrupting a fade and pinning again continues
        // without a jump.
        float sPos = state.effector.positionWeight;
        float sRot = state.effector.rotationWeight;
        float sMap = state.currentMappingW;
        float sBend = state.currentBendW;

        while (elapsed < duration)
        {
            // Time advances by one fixedDeltaTime per fixed step. With a duration of 0.5 and a
            // step of 0.02, each phase takes 25 steps. Mathf.Lerp clamps t, so a t that overshoots
            // 1 on the last step still lands exactly on the end value.
            elapsed += Time.fixedDeltaTime;
            float t = elapsed / duration;

            if (state.settings.usePositionWeight) state.effector.positionWeight = Mathf.Lerp(sPos, 0f, t);
            if (state.settings.useRotationWeight) state.effector.rotationWeight = Mathf.Lerp(sRot, 0f, t);
            if (state.settings.useMappingWeight) state.currentMappingW = Mathf.Lerp(sMap, 0f, t);
            if (state.settings.useBendGoalWeight) state.currentBendW = Mathf.Lerp(sBend, 0f, t);

            yield return _waitFixed;
        }

        // Two more fixed steps pass with all weights at zero before the target is switched.
        yield return _waitFixed;
        yield return _waitFixed;

        Transform targetTransform = state.settings.targetTransform;
        // With no target, the sequence stops after the fade-out and leaves the weights at 0.
        if (targetTransform == null)
        {
            state.isPinned = false;
            state.isTransitioning = false;
            state.activeCoroutine = null;
            yield break;
        }

        if (state.settings.maintainRelativePosition)
        {
            state.effector.target = null;
            state.localPosOffset = targetTransform.InverseTransformPoint(state.effector.bone.position);
            state.localRotOffset = Quaternion.Inverse(targetTransform.rotation) * state.effector.bone.rotation;
        }
        else
        {
            state.effector.target = targetTransform;
        }

        // The second phase fades from 0 up to each configured target weight.
        elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.fixedDeltaTime;
            float t = elapsed / duration;

            if (state.settings.usePositionWeight) state.effector.positionWeight = Mathf.Lerp(0f, state.settings.targetPositionWeight, t);
            if (state.settings.useRotationWeight) state.effector.rotationWeight = Mathf.Lerp(0f, state.settings.targetRotationWeight, t);
            if (state.settings.useMappingWeight) state.currentMappingW = Mathf.Lerp(0f, state.settings.targetMappingWeight, t);
            if (state.settings.useBendGoalWeight) state.currentBendW = Mathf.Lerp(0f, state.settings.targetBendGoalWeight, t);

            yield return _waitFixed;
        }

        // isPinned stays true, so HandleIKPreUpdate keeps applying the held weights and the
        // relative offset.
        state.isTransitioning = false;
        state.activeCoroutine = null;
    }

    private IEnumerator TransitionWeight(PinState state, bool pinning, System.Action onComplete = null)
    {
        float duration = Mathf.Max(state.settings.duration, Mathf.Epsilon);
        float elapsed = 0f;

        float sPos = state.effector.positionWeight;
        float sRot = state.effector.rotationWeight;
        float sMap = state.currentMappingW;
        float sBend = state.currentBendW;

        float tPos = pinning ? state.settings.targetPositionWeight : 0f;
        float tRot = pinning ? state.settings.targetRotationWeight : 0f;
        // On release the mapping weight returns to 1, while the other weights fall to 0.
        float tMap = pinning ? state.settings.targetMappingWeight : 1f;
        float tBend = pinning ? state.settings.targetBendGoalWeight : 0f;

        while (elapsed < duration)
        {
            elapsed += Time.fixedDeltaTime;
            float t = elapsed / duration;

            if (state.settings.usePositionWeight) state.effector.positionWeight = Mathf.Lerp(sPos, tPos, t);
            if (state.settings.useRotationWeight) state.effector.rotationWeight = Mathf.Lerp(sRot, tRot, t);
            if (state.settings.useMappingWeight) state.currentMappingW = Mathf.Lerp(sMap, tMap, t);
            if (state.settings.useBendGoalWeight) state.currentBendW = Mathf.Lerp(sBend, tBend, t);

            yield return _waitFixed;
        }

        state.isTransitioning = false;
        // onComplete runs after isTransitioning is cleared but before activeCoroutine is nulled.
        onComplete?.Invoke();
        state.activeCoroutine = null;
    }
}
