/*
 * Switches a LookAtIK on and off depending on whether a target is within a distance of an origin
 * or inside a collider's bounds. On enable it can force the IK fully off, then ArmAfterDelay waits
 * startOffDelay before setting armed. Every evaluation path returns early until armed is set, so
 * nothing turns the IK on during that window. Once armed, DistanceWatchLoop calls ReevaluateNow
 * every distanceCheckInterval, which dispatches to the distance or area evaluator, and trigger
 * callbacks can also switch state in Area mode. All switching goes through ApplyActiveState, which
 * either disables the component or, for HoldPose, points the solver at a hidden anchor frozen at
 * the target's last position.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace RootMotion.FinalIK
{
    /// <summary>
    /// LookAtIK（FinalIK）を「範囲ON/範囲OFF」で制御するオン/オフ制御スクリプト。
    /// - Distance：距離で判定
    /// - Area    ：Unity3Dエリア(Collider)で判定（Trigger推奨）
    /// </summary>
    [DisallowMultipleComponent]
    public class LookAtIKActivationGate : MonoBehaviour
    {
        /* =========  参照  ========= */

        [Header("References")]
        [Tooltip("制御対象の LookAtIK（コアIKコンポーネント）")]
        [SerializeField] private LookAtIK lookAtIK;

        /// <summary>
        /// The Target property checks this first, then targetSourceController.target, then the
        /// solver's own target.
        /// </summary>
        [Tooltip("距離/エリア判定に使うターゲット（最優先）")]
        [SerializeField] private Transform targetOverride;

        [Tooltip("LookAtController の target を判定にだけ流用（読み取り専用）")]
        [SerializeField] private LookAtController targetSourceController;

        /// <summary>
        /// Origin falls back to lookAtIK.transform, and then to this object's transform.
        /// </summary>
        [Tooltip("距離の基準点。未設定なら lookAtIK.transform を使用")]
        [SerializeField] private Transform rangeOrigin;

        /* =========  モード  ========= */

        public enum GateMode { Distance, Area }
        [Header("Modes")]
        [Tooltip("判定方式：距離 or エリア（Collider）")]
        [SerializeField] private GateMode gateMode = GateMode.Distance;

        /* =========  初期OFF保証  ========= */

        [Header("Initial OFF Guard")]
        [Tooltip("初期は必ずOFFから開始します（距離に関係なくONにしません）")]
        [SerializeField] private bool startAlwaysOff = true;

        /// <summary>
        /// Awake, OnValidate and SetStartOffDelay all raise a value of 0 to 0.001 s, so arming
        /// still waits at least one frame.
        /// </summary>
        [Tooltip("初期OFFで待つ秒数。この間は監視も評価もしません（0以上）。最短でも1フレームは待機します。")]
        [Min(0f)][SerializeField] private float startOffDelay = 0.05f;

        /* =========  範囲外の挙動  ========= */

        public enum InactiveBehavior { DisableIK, HoldPose }

        /// <summary>
        /// DisableIK turns the component off when inactive. HoldPose keeps the IK running but aimed
        /// at a frozen anchor.
        /// </summary>
        [Tooltip("範囲外の挙動：DisableIK or HoldPose（推奨）")]
        [SerializeField] private InactiveBehavior inactiveBehavior = InactiveBehavior.HoldPose;

        /* =========  距離モード設定  ========= */

        [Header("Distance Mode Settings")]
        [Tooltip("この距離以内なら有効（0は常に無効）")]
        [Min(0f)][SerializeField] private float maxActiveDistance = 5f;

        /// <summary>
        /// OnValidate and SetDistanceCheckInterval both clamp this value, and each rebuilds
        /// _checkWait because the cached WaitForSeconds does not track the field.
        /// </summary>
        [Tooltip("距離チェック間隔（秒）")]
        [Range(0.02f, 1f)][SerializeField] private float distanceCheckInterval = 0.1f;

        /* =========  エリアモード設定  ========= */

        [Header("Area Mode Settings")]
        [Tooltip("対象がこの Collider(Trigger推奨) 内にいる時だけ有効")]
        [SerializeField] private Collider allowedArea;

        [Tooltip("エリア判定に使う Transform。未設定時は targetOverride → targetSourceController.target の順で使用")]
        [SerializeField] private Transform areaCheckTarget;

        /* =========  イベント  ========= */

        [Header("Events")]
        public UnityEvent onEnterActive;
        /// <summary>
        /// Both events fire only from ApplyActiveState, once per applied change or per forced
        /// refresh.
        /// </summary>
        public UnityEvent onExitActive;

        [Header("Debug")]
        [Tooltip("最小限のデバッグログ（初期OFF）")]
        [SerializeField] private bool enableDebugLog = false;

        /* =========  内部状態  ========= */

        private bool isMonitoring = false;   // 距離監視コルーチン稼働中
        /// <summary>
        /// ApplyActiveState compares against this flag to skip repeated applies of the same state
        /// unless forceRefresh is set.
        /// </summary>
        private bool isActiveNow  = false;   // 現在 ON/OFF
        /// <summary>
        /// Every evaluator and trigger handler returns early while this is false.
        /// </summary>
        private bool armed        = false;   // 初期OFFウィンドウ通過後にtrue

        private Coroutine distanceRoutine;
        private Coroutine armRoutine;

        /// <summary>
        /// These are cached waits that are rebuilt whenever their interval changes.
        /// </summary>
        private WaitForSeconds _checkWait;
        private WaitForSeconds _startWait;

        // 退避
        private float cachedIKWeight   = 1f;
        /// <summary>
        /// This is the solver target that was replaced by holdAnchor on a HoldPose exit. It is
        /// restored on the next activation.
        /// </summary>
        private Transform originalTarget;
        private Transform holdAnchor;      // Targetが無い場合の保留先
        private Vector3 lastAimPosition;

        /* =========  初期化/ライフサイクル  ========= */

        private void Awake()
        {
            // A missing LookAtIK only logs here. Every later path checks for null and forces OFF
            // or returns.
            if (lookAtIK == null)
                Debug.LogError($"{nameof(LookAtIKActivationGate)}: LookAtIK が未設定です。", this);

            _checkWait = new WaitForSeconds(distanceCheckInterval);
            _startWait = new WaitForSeconds(Mathf.Max(startOffDelay, 0.001f)); // ★最短1フレームを保証
        }

        private void OnValidate()
        {
            if (distanceCheckInterval < 0.02f) distanceCheckInterval = 0.02f;
            _checkWait = new WaitForSeconds(distanceCheckInterval);
            _startWait = new WaitForSeconds(Mathf.Max(startOffDelay, 0.001f)); // ★更新時も最短1フレーム
        }

        private void OnEnable()
        {
            // Re-enabling always re-runs the arming delay, even if the component was armed before
            // it was disabled.
            armed = false;

            // ★初期OFFの徹底
            if (startAlwaysOff)
            {
                // ForceIKFullyOff zeroes the solver weight. ApplyActiveState later restores the
                // weight from cachedIKWeight, or uses 1 when that value is 0.
                ForceIKFullyOff();
                isActiveNow = false;
                if (enableDebugLog) Debug.Log($"{nameof(LookAtIKActivationGate)}: Start OFF enforced.", this);
            }

            // ★初期OFF待機 → armed=true → 監視/評価
            armRoutine = StartCoroutine(ArmAfterDelay());
        }

        private void OnDisable()
        {
            // This also stops a pending ArmAfterDelay, so disabling during the start window
            // cancels arming.
            StopMonitoringInternal();
            armed = false;
        }

        private IEnumerator ArmAfterDelay()
        {
            yield return _startWait;
            armed = true;

            // Both modes start DistanceWatchLoop, because the loop re-dispatches on gateMode at
            // each tick.
            if (gateMode == GateMode.Distance)
            {
                EvaluateDistanceAndApply();
                isMonitoring = true;
                distanceRoutine = StartCoroutine(DistanceWatchLoop());
            }
            else
            {
                EvaluateAreaAndApply();
                isMonitoring = true;
                distanceRoutine = StartCoroutine(DistanceWatchLoop());
            }

            // The reference is cleared so StopMonitoringInternal does not try to stop a coroutine
            // that has already finished.
            armRoutine = null;
        }

        /* =========  公開API（Inspectorの文字列一致もそのまま）  ========= */

        public void SetDebugLog(bool enabled) { enableDebugLog = enabled; }
        public void SetGateModeDistance()      { SetGateMode(GateMode.Distance); }
        public void SetGateModeArea()          { SetGateMode(GateMode.Area); }
        public void SetInactiveBehaviorDisableIK() { SetInactiveBehavior(InactiveBehavior.DisableIK); }
        public void SetInactiveBehaviorHoldPose()  { SetInactiveBehavior(InactiveBehavior.HoldPose);  }
        /// <summary>
        /// A value of 0 keeps the IK off in Distance mode, because EvaluateDistanceAndApply treats
        /// Max &lt;= 0 as inactive.
        /// </summary>
        public void SetMaxDistance(float v)     { maxActiveDistance = Mathf.Max(0f, v); }
        public void SetDistanceCheckInterval(float seconds)
        {
            distanceCheckInterval = Mathf.Clamp(seconds, 0.02f, 1f);
            _checkWait = new WaitForSeconds(distanceCheckInterval);
            if (isMonitoring && gateMode == GateMode.Distance)
            {
                StopMonitoringInternal();
                // StopMonitoringInternal clears isMonitoring, so it must be set again before
                // restarting, or the new loop would exit right away.
                isMonitoring = true;
                distanceRoutine = StartCoroutine(DistanceWatchLoop());
            }
        }
        public void SetStartOffDelay(float seconds)
        {
            startOffDelay = Mathf.Max(0f, seconds);
            // The new delay applies only to the next arming; a wait that is already running keeps
            // its old duration.
            _startWait = new WaitForSeconds(Mathf.Max(startOffDelay, 0.001f)); // ★更新時も最短1フレーム
        }
        public void SetTargetOverride(Transform t) => targetOverride = t;
        public void ClearTargetOverride() => targetOverride = null;

        /// <summary>初期OFF待機を中断して即座に armed にする（必要なら）。</summary>
        public void ArmNow()
        {
            // Returning early here prevents a second DistanceWatchLoop from being started
            // alongside the running one.
            if (armed) return;
            if (armRoutine != null) StopCoroutine(armRoutine);
            armRoutine = null;
            armed = true;

            if (gateMode == GateMode.Distance)
            {
                EvaluateDistanceAndApply();
                isMonitoring = true;
                distanceRoutine = StartCoroutine(DistanceWatchLoop());
            }
            else
            {
                EvaluateAreaAndApply();
                isMonitoring = true;
                distanceRoutine = StartCoroutine(DistanceWatchLoop());
            }
        }

        /// <summary>手動で現在の条件を即評価して適用（距離/エリア的確認用）。</summary>
        public void ReevaluateNow()
        {
            if (!armed) return; // OFF待機中は評価しない
            if (gateMode == GateMode.Distance) EvaluateDistanceAndApply();
            else EvaluateAreaAndApply();
        }

        /* =========  内部処理  ========= */

        public void SetGateMode(GateMode mode)
        {
            gateMode = mode;
            if (enableDebugLog) Debug.Log($"{nameof(LookAtIKActivationGate)}: GateMode = {gateMode}", this);

            // StopMonitoringInternal also stops a pending arm coroutine. If the mode changes
            // before arming, only ArmNow or a disable and re-enable sets armed afterwards.
            if (isActiveAndEnabled)
            {
                StopMonitoringInternal();
                if (armed)
                {
                    if (gateMode == GateMode.Distance)
                    {
                        EvaluateDistanceAndApply();
                        isMonitoring = true;
                        distanceRoutine = StartCoroutine(DistanceWatchLoop());
                    }
                    else
                    {
                        EvaluateAreaAndApply();
                        isMonitoring = true;
                        distanceRoutine = StartCoroutine(DistanceWatchLoop());
                    }
                }
            }
        }

        public void SetInactiveBehavior(InactiveBehavior behavior)
        {
            inactiveBehavior = behavior;
            if (enableDebugLog) Debug.Log($"{nameof(LookAtIKActivationGate)}: InactiveBehavior = {inactiveBehavior}", this);

            // The forced refresh re-applies the current state under the new behavior and fires the
            // matching event again.
            ApplyActiveState(isActiveNow, forceRefresh: true);
        }

        private IEnumerator DistanceWatchLoop()
        {
            // Checks the current mode each time, so in Area mode the target's position is
            // re-tested at the same interval.
            while (isMonitoring)
            {
                // ReevaluateNow returns early while the component is not armed, so a tick can pass
                // without any change.
                ReevaluateNow();
                yield return _checkWait;
            }
        }

        private void EvaluateDistanceAndApply()
        {
            if (!armed) return; // ★OFF待機中は評価しない＝絶対にONにしない

            if (lookAtIK == null)
            {
                ApplyActiveState(false, forceRefresh: true);
                return;
            }

            Transform t  = Target;
            Transform sp = Origin;

            // This check comes before the target check, so a missing origin or a zero range forces
            // OFF and logs the skip reason.
            if (sp == null || maxActiveDistance <= 0f)
            {
                ApplyActiveState(false, forceRefresh: true);
                if (enableDebugLog) Debug.Log($"{nameof(LookAtIKActivationGate)}: Distance eval skipped (Origin missing or Max=0).", this);
                return;
            }
            if (t == null)
            {
                // ★Target無しは常にOFF（Holdの起動判定を防ぐ）
                ApplyActiveState(false, forceRefresh: true);
                if (enableDebugLog) Debug.Log($"{nameof(LookAtIKActivationGate)}: No Target. Forced INACTIVE.", this);
                return;
            }

            float d = Vector3.Distance(sp.position, t.position);
            // The comparison is inclusive. Example: with the origin at (0,0,0), the target at
            // (3,4,0) and Max 5, the distance is 5, so the IK is ACTIVE.
            bool nowActive = d <= maxActiveDistance;

            if (enableDebugLog)
                Debug.Log($"{nameof(LookAtIKActivationGate)}: Distance={d:F3} / Max={maxActiveDistance:F3} -> {(nowActive ? "ACTIVE" : "INACTIVE")}", this);

            ApplyActiveState(nowActive);
        }

        private void EvaluateAreaAndApply()
        {
            if (!armed) return; // ★OFF待機中は評価しない

            if (lookAtIK == null)
            {
                ApplyActiveState(false, forceRefresh: true);
                return;
            }

            if (allowedArea == null)
            {
                // Without an area, the presence of any target alone decides the state.
                ApplyActiveState(Target != null); // 緩い代替：Target有りのみ
                return;
            }

            // areaCheckTarget takes precedence over the Target fallback chain for area checks.
            Transform t = (areaCheckTarget != null) ? areaCheckTarget : Target;
            if (t == null)
            {
                ApplyActiveState(false, forceRefresh: true);
                return;
            }

            // Bounds is the collider's axis-aligned box, so positions near rotated or non-box
            // shapes can count as inside.
            bool inside = allowedArea.bounds.Contains(t.position);

            if (enableDebugLog)
                Debug.Log($"{nameof(LookAtIKActivationGate)}: Area check -> {(inside ? "INSIDE" : "OUTSIDE")}", this);

            ApplyActiveState(inside);
        }

        private void OnTriggerEnter(Collider other)
        {
            // The trigger callbacks fire for colliders that touch this object's colliders. Only
            // contact with allowedArea itself changes the state here.
            if (!isActiveAndEnabled || gateMode != GateMode.Area || !armed) return;
            if (allowedArea == null) return;

            if (other == allowedArea)
            {
                ApplyActiveState(true);
                if (enableDebugLog) Debug.Log($"{nameof(LookAtIKActivationGate)}: OnTriggerEnter -> ACTIVE", this);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!isActiveAndEnabled || gateMode != GateMode.Area || !armed) return;
            if (allowedArea == null) return;

            if (other == allowedArea)
            {
                ApplyActiveState(false);
                if (enableDebugLog) Debug.Log($"{nameof(LookAtIKActivationGate)}: OnTriggerExit -> INACTIVE", this);
            }
        }

        /* =========  実ロジック（操作/退避/復帰/停止）  ========= */

        private void ForceIKFullyOff()
        {
            // Only this enforced-OFF path and DisableIK touch the component directly. This one
            // also zeroes the weight.
            if (lookAtIK == null || lookAtIK.solver == null) return;
            lookAtIK.enabled = false;
            lookAtIK.solver.IKPositionWeight = 0f;
        }

        private void ApplyActiveState(bool active, bool forceRefresh = false)
        {
            if (lookAtIK == null || lookAtIK.solver == null) return;
            // With forceRefresh, an unchanged state is re-applied and its event fires again.
            if (isActiveNow == active && !forceRefresh) return;

            if (active)
            {
                // ★ONへ
                if (inactiveBehavior == InactiveBehavior.HoldPose)
                {
                    // This restores the real target that was saved on the last HoldPose exit.
                    if (originalTarget != null) lookAtIK.solver.target = originalTarget;

                    Transform tgt = Target;
                    if (tgt != null) lookAtIK.solver.IKPosition = tgt.position;

                    // A cached weight of 0, for example after ForceIKFullyOff, would leave the
                    // look invisible, so 1 is used instead.
                    lookAtIK.solver.IKPositionWeight = (cachedIKWeight > 0f) ? cachedIKWeight : 1f;
                    lookAtIK.enabled = true;
                }
                else
                {
                    // DisableIK re-enables the component; a weight zeroed by the start-OFF guard
                    // is restored so the look becomes visible.
                    if (lookAtIK.solver.IKPositionWeight <= 0f)
                        lookAtIK.solver.IKPositionWeight = (cachedIKWeight > 0f) ? cachedIKWeight : 1f;
                    lookAtIK.enabled = true; // 通常回転に復帰
                }

                isActiveNow = true;
                onEnterActive?.Invoke();
            }
            else
            {
                // ★OFFへ
                if (inactiveBehavior == InactiveBehavior.DisableIK)
                {
                    // This branch does not cache the weight or swap the target. It disables the
                    // component and returns.
                    isActiveNow = false;
                    lookAtIK.enabled = false;
                    onExitActive?.Invoke();
                    return;
                }

                // HoldPose
                cachedIKWeight = lookAtIK.solver.IKPositionWeight;
                // On a repeated HoldPose exit the solver already points at holdAnchor, so
                // originalTarget is kept rather than being overwritten with the anchor.
                if (holdAnchor == null || lookAtIK.solver.target != holdAnchor)
                    originalTarget = lookAtIK.solver.target;

                if (originalTarget != null)
                {
                    if (holdAnchor == null)
                    {
                        var go = new GameObject("[LookAtIK HoldAnchor]");
                        // DontSave keeps the anchor out of saved scenes. It is created once and
                        // reused on later exits.
                        go.hideFlags = HideFlags.DontSave;
                        holdAnchor = go.transform;
                    }
                    // The anchor is placed at the target's current position, so the look freezes
                    // there while the real target keeps moving.
                    holdAnchor.position = originalTarget.position;
                    lookAtIK.solver.target = holdAnchor;

                    // 重要：HoldのためにIKは有効のまま（ON中はIKが走っている前提）
                    lookAtIK.enabled = true;
                }
                else
                {
                    // Target無し：現在値を固定（IKは有効のまま）
                    lastAimPosition = lookAtIK.solver.IKPosition;
                    lookAtIK.solver.IKPosition = lastAimPosition;
                    // The weight is forced to 1 rather than restored from cache, so the held aim
                    // is fully applied.
                    lookAtIK.solver.IKPositionWeight = 1f;
                    lookAtIK.enabled = true;
                }

                isActiveNow = false;
                onExitActive?.Invoke();
            }
        }

        private void StopMonitoringInternal()
        {
            isMonitoring = false;
            // The arm coroutine is stopped here as well, so any stop before arming also cancels
            // arming.
            if (distanceRoutine != null) { StopCoroutine(distanceRoutine); distanceRoutine = null; }
            if (armRoutine      != null) { StopCoroutine(armRoutine);      armRoutine      = null; }
        }

        private Transform Target
        {
            get
            {
                if (targetOverride != null) return targetOverride;
                if (targetSourceController != null) return targetSourceController.target;
                // When the solver points at holdAnchor, the saved originalTarget is returned
                // instead, so range checks keep measuring to the real target and not the frozen
                // anchor.
                if (lookAtIK != null && lookAtIK.solver != null)
                    return (holdAnchor != null && lookAtIK.solver.target == holdAnchor) ? originalTarget : lookAtIK.solver.target;
                return null;
            }
        }

        private Transform Origin
        {
            get
            {
                // The fallback order is rangeOrigin, then lookAtIK.transform, then this object.
                // Because this object is the final fallback, the result is never null.
                if (rangeOrigin != null) return rangeOrigin;
                if (lookAtIK != null) return lookAtIK.transform;
                return transform;
            }
        }
    }
}
