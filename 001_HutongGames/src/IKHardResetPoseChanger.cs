/*
 * Switches a character to a new pose by first shutting FullBodyBipedIK down and clearing every
 * pin. It then runs a caller-supplied pose change, waits for the Animator to show it, applies
 * chosen pins and restarts the solver. ExecuteAction picks one PoseAction and runs
 * ResetAndChangeRoutine as a coroutine. Only one routine runs at a time: a new call stops the
 * previous one, and DisableAndResetIK cancels it outright. With enableDebugLog on, each phase is
 * logged, and the hips rotation before and after the wait is compared to flag a pose that has not
 * updated.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using RootMotion.FinalIK;

/// <summary>
/// FBBIKとPinを強制初期化（完全リセット）してからポーズを切り替えるコンポーネント。
/// Unityタイムラインやボタン等から呼び出せます。
/// </summary>
public class IKHardResetPoseChanger : MonoBehaviour
{
    /// <summary>
    /// One pose switch. OnChangePose performs the switch, targetPinIndices are pinned after the
    /// wait in array order, and OnCompleted fires only if the routine runs to its end.
    /// </summary>
    [Serializable]
    public class PoseAction
    {
        [Tooltip("ポーズ切り替えアクション（AnimatorのController差し替え、WorldMoverの移動など）をここに登録")]
        public UnityEvent OnChangePose;

        public UnityEvent OnCompleted;

        [Tooltip("このアクションの名前（管理用）")]
        public string actionName = "Pose Action";
        [Tooltip("新しく適用したいPinのインデックス配列（空でも可）")]
        public int[] targetPinIndices = new int[0];
        [Tooltip("Animatorのポーズが完全に反映されるまでの待機時間（秒）\n※Controller差し替えなどの場合は長め(0.1～0.2秒)に設定")]
        public float waitDelay = 0.2f;
    }

    [Header("IK References")]
    [Tooltip("操作対象のFullBodyBipedIK")]
    public FullBodyBipedIK fbbik;

    [Tooltip("操作対象のPinManager")]
    public FBMultiEffectorPinManager pinManager;

    [Tooltip("ログ出力・状態確認用のAnimator（FBBIKと同じオブジェクトなら空でOK）")]
    public Animator targetAnimator;

    [Header("Action Settings")]
    [Tooltip("複数のポーズ切り替え設定を登録できます")]
    public PoseAction[] poseActions = new PoseAction[1];

    [Header("Debug")]
    [Tooltip("ログを出力して原因を特定するためのフラグ")]
    public bool enableDebugLog = true;

    private Coroutine _activeRoutine;

    // Phase計測用
    private int _phaseStartFrame;
    /// <summary>
    /// These are recorded just before the wait so the routine can report how many frames passed and
    /// how far the hips turned.
    /// </summary>
    private Vector3 _hipsRotBeforeWait;
    /// <summary>
    /// Example: hips that turn 90 degrees during the wait log OK, while 10 degrees logs the
    /// warning.
    /// </summary>
    private const float HipsRotAnomalyThreshold = 15f; // 15度未満ならHipsが十分に動いていない（警告）

    private void Awake()
    {
        // Without an assigned Animator, the one on the FBBIK object is used, then the first found
        // among its children. It feeds only logging and the hips check.
        if (targetAnimator == null && fbbik != null)
        {
            targetAnimator = fbbik.GetComponent<Animator>();
            if (targetAnimator == null)
            {
                targetAnimator = fbbik.GetComponentInChildren<Animator>();
            }
        }
    }

    /// <summary>
    /// UnityEventから呼び出し可能な実行メソッド（引数：ActionのIndex）
    /// </summary>
    public void ExecuteAction(int actionIndex)
    {
        // Out-of-range indices only log a warning, so a UnityEvent bound to a wrong index does
        // nothing.
        if (actionIndex < 0 || actionIndex >= poseActions.Length)
        {
            if (enableDebugLog) Debug.LogWarning($"[IKHardResetPoseChanger] 無効なActionIndex: {actionIndex}");
            return;
        }

        // A stopped routine never reaches OnCompleted; IK stays as it left it until the new
        // routine re-enables it.
        if (_activeRoutine != null)
        {
            if (enableDebugLog) Debug.LogWarning("[IKHardResetPoseChanger] 実行中のルーチンを中断します");
            StopCoroutine(_activeRoutine);
        }

        _activeRoutine = StartCoroutine(ResetAndChangeRoutine(poseActions[actionIndex]));
    }

    /// <summary>
    /// UnityEventから呼び出し可能なデフォルトの実行メソッド（インデックス0を実行）
    /// </summary>
    public void Execute()
    {
        ExecuteAction(0);
    }

    /// <summary>
    /// FBBIKを無効化し、全エフェクターの重みとPinを強制リセットする
    /// </summary>
    public void DisableAndResetIK()
    {
        // Cancelling the routine first stops it from re-enabling IK after this reset, so IK stays
        // off until EnableIK or another ExecuteAction.
        if (_activeRoutine != null)
        {
            StopCoroutine(_activeRoutine);
            _activeRoutine = null;
        }

        if (fbbik != null)
        {
            fbbik.enabled = false;
            // The global weight is set back to 1 while IK is off, so the solver is at full weight
            // whenever it is enabled again.
            fbbik.solver.IKPositionWeight = 1f;
        }

        if (pinManager != null)
        {
            pinManager.ResetAllEffectors();
        }

        LogState("Manual DisableAndResetIK");
    }

    /// <summary>
    /// FBBIKを有効化する
    /// </summary>
    public void EnableIK()
    {
        if (fbbik != null)
        {
            fbbik.enabled = true;
        }
        LogState("Manual EnableIK");
    }

    private System.Collections.IEnumerator ResetAndChangeRoutine(PoseAction action)
    {
        LogState($"Phase 1: Start (Action: {action.actionName})");

        // Step 1: 完全なリセット
        if (fbbik != null)
        {
            // IK is turned off before the pose change so the solver does not write over the bones
            // while the Animator takes on the new pose.
            fbbik.enabled = false;
            fbbik.solver.IKPositionWeight = 1f;
        }

        if (pinManager != null)
        {
            pinManager.ResetAllEffectors();
        }
        LogState("Phase 2: After Disable IK & Reset Pins");

        // Step 2: ポーズの切り替え
        action.OnChangePose?.Invoke();
        LogState("Phase 3: After Action Invoke (Before Wait)");

        // ★ Phase 4: 待機フェーズ ★
        // waitDelay 中は IK を無効化したまま Animator のポーズ反映を待ち、
        // その後 IK を再有効化する。
        _phaseStartFrame = Time.frameCount;
        _hipsRotBeforeWait = GetHipsRotation();
        // A waitDelay of 0 or less still yields one frame, so the Animator gets at least one
        // update.
        if (action.waitDelay > 0f)
        {
            yield return new WaitForSeconds(action.waitDelay);
        }
        else
        {
            yield return null;
        }
        int framesWaited = Time.frameCount - _phaseStartFrame;
        Vector3 hipsRotAfterWait = GetHipsRotation(); // Phase 5 直前の Hips 角度
        // The Euler angles become quaternions again, so the result is one shortest angle rather
        // than per-axis differences that wrap at 360.
        float hipsRotDelta = Quaternion.Angle(
            Quaternion.Euler(_hipsRotBeforeWait),
            Quaternion.Euler(hipsRotAfterWait));
        LogState($"Phase 4: After Wait (waited {framesWaited} frames, {action.waitDelay:F2}s) | HipsDelta={hipsRotDelta:F1}deg" +
                 (hipsRotDelta < HipsRotAnomalyThreshold ? " [WARNING: Hips barely moved, Animator may not have updated yet!]" : " [OK]"));

        LogAnimatorTransitionState("Phase 4");

        // Step 5: Pinの適用
        if (pinManager != null && action.targetPinIndices != null)
        {
            // Pins are applied after the wait, when the bones should already be in the new pose;
            // an empty array applies none.
            foreach (int pinIdx in action.targetPinIndices)
            {
                pinManager.ExecutePinImmediate(pinIdx);
            }
        }

        // Step 6: IKの再有効化
        if (fbbik != null)
        {
            fbbik.enabled = true;
            // Initiate runs right after re-enabling, so the solver starts again from the bones as
            // they stand after the pose change.
            fbbik.solver.Initiate(fbbik.transform);
        }

        LogState("Phase 5: Completed (IK Enabled & Pins Executed)");

        // The handle is cleared before OnCompleted, so a listener that calls ExecuteAction starts
        // a new routine without stopping this one.
        _activeRoutine = null;

        action.OnCompleted?.Invoke();
    }
    /// <summary>
    /// Animator / Bone / FBBIK / Effector の状態を詳細にログ出力する
    /// </summary>
    private void LogState(string phase)
    {
        // Does nothing unless logging is on and an FBBIK is assigned. The colour tags are Unity
        // rich text for the console.
        if (!enableDebugLog || fbbik == null) return;

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendLine($"<color=#00FFFF><b>[IKHardReset] --- {phase} ---</b></color>");
        sb.AppendLine($"Frame: {Time.frameCount}, Time: {Time.time:F3}");
        sb.AppendLine($"FBBIK enabled: {fbbik.enabled}, GlobalWeight: {fbbik.solver.IKPositionWeight:F2}");

        if (targetAnimator != null)
        {
            if (targetAnimator.runtimeAnimatorController != null)
            {
                AnimatorStateInfo stateInfo = targetAnimator.GetCurrentAnimatorStateInfo(0);
                bool inTransition = targetAnimator.IsInTransition(0);
                sb.AppendLine($"Animator: {targetAnimator.runtimeAnimatorController.name} | State: {stateInfo.shortNameHash} | NormalizedTime: {stateInfo.normalizedTime:F2} | InTransition: {inTransition}");
            }
            else
            {
                sb.AppendLine("Animator Controller: NULL");
            }

            Transform hips = targetAnimator.GetBoneTransform(HumanBodyBones.Hips);
            if (hips != null)
            {
                sb.AppendLine($"Hips WorldPos: {hips.position:F3}");
                sb.AppendLine($"Hips WorldRot: {hips.eulerAngles:F1}  <-- ここが正しいポーズと一致しているか確認");
            }
        }

        if (fbbik.solver.effectors != null)
        {
            foreach (IKEffector eff in fbbik.solver.effectors)
            {
                // Only effectors with a position weight above 0.01 or an assigned target are
                // listed, which keeps idle effectors out of the log.
                if (eff.positionWeight > 0.01f || eff.target != null)
                {
                    string targetName = eff.target != null ? eff.target.name : "null";
                    string boneName = eff.bone != null ? eff.bone.name : "UnknownBone";
                    sb.AppendLine($"  => Effector [{boneName}]: posW={eff.positionWeight:F2}, rotW={eff.rotationWeight:F2}, target={targetName}");
                }
            }
        }

        Debug.Log(sb.ToString(), this);
    }

    /// <summary>
    /// 現在の Hips のワールド回転を返す（ポーズ切り替えの反映確認用）
    /// </summary>
    private Vector3 GetHipsRotation()
    {
        // Returns zero when there is no Animator or hips bone. The hips delta is then 0, so the
        // warning is always logged in that case.
        if (targetAnimator == null) return Vector3.zero;
        Transform hips = targetAnimator.GetBoneTransform(HumanBodyBones.Hips);
        return hips != null ? hips.eulerAngles : Vector3.zero;
    }

    /// <summary>
    /// Animator が遷移中かどうかを詳細にログ出力する
    /// （IsInTransition(0) == true の場合は waitDelay が不足している）
    /// </summary>
    private void LogAnimatorTransitionState(string label)
    {
        if (!enableDebugLog || targetAnimator == null) return;

        // A transition still running after the wait means the next state has not fully taken over
        // when the pins and IK are applied.
        if (targetAnimator.IsInTransition(0))
        {
            var nextState = targetAnimator.GetNextAnimatorStateInfo(0);
            var transitionInfo = targetAnimator.GetAnimatorTransitionInfo(0);
            Debug.LogWarning($"<color=#FF8800>[IKHardReset] {label}: " +
                $"<b>Animatorがまだ遷移中！</b> " +
                $"NextState={nextState.shortNameHash}, TransNormTime={transitionInfo.normalizedTime:F2}\n" +
                $"=> waitDelayが短すぎる可能性が高い。現在の値より長くすることを検討してください。</color>", this);
        }
        else
        {
            if (enableDebugLog)
                Debug.Log($"<color=#00FF88>[IKHardReset] {label}: Animator遷移完了済み [OK]</color>", this);
        }
    }
}
