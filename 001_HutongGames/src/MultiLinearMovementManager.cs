/*
 * Moves a list of transforms in world space from their current positions to their A or B points
 * over duration seconds, advancing once per physics step in a coroutine. Only one sequence runs at
 * a time: starting another stops the current one, and the new sequence begins from wherever the
 * targets are. Each target's early event fires once when the remaining time falls to its offset.
 * At the end, every target is snapped to its end point, fires any early event still pending, then
 * its own completion event, and finally the global completion event fires. Toggling decides the
 * direction from the first target's flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class MultiLinearMovementManager : MonoBehaviour {
    /// <summary>
    /// Per-target settings and runtime flags; the hidden flags are rewritten at the start of every
    /// sequence.
    /// </summary>
    [System.Serializable]
    public class MovementTarget {
        [Tooltip("移動させる対象のTransform")]
        public Transform targetTransform;
        [Tooltip("移動の起点となるグローバル座標")]
        public Vector3 positionA;
        [Tooltip("移動の終点となるグローバル座標")]
        public Vector3 positionB;
        
        [Header("Individual Events")]
        [Tooltip("このオブジェクトの移動が完了した瞬間に実行")]
        public UnityEvent onCompleted;

        /// <summary>
        /// Seconds before the end at which onEarlyTrigger fires; with 0 it fires on the final step.
        /// </summary>
        [Tooltip("移動完了の何秒前に実行するか")]
        [Range(0f, 5f)]
        public float earlyTriggerOffset = 0f;
        
        [Tooltip("早期実行イベント（音の先行再生やエフェクト予備動作など）")]
        public UnityEvent onEarlyTrigger;

        /// <summary>
        /// Records the destination of the most recently started sequence and is set when the
        /// sequence begins, not when it arrives.
        /// </summary>
        [HideInInspector] public bool isAtPositionB = false;
        [HideInInspector] public bool earlyTriggerFired = false;
        [HideInInspector] public bool completedFired = false;
    }

    [Header("Movement Settings")]
    [SerializeField] private List<MovementTarget> movementTargets = new List<MovementTarget>();
    
    [SerializeField, Range(0.1f, 10f), Tooltip("移動にかかる時間（秒）")]
    private float duration = 1.0f;

    [Header("Global Events")]
    [SerializeField] private UnityEvent onAllMovementStarted;
    [SerializeField] private UnityEvent onAllMovementCompleted;

    private Coroutine sequenceCoroutine;
    private WaitForFixedUpdate waitForFixedUpdate;

    private void Awake() {
        waitForFixedUpdate = new WaitForFixedUpdate();
        
        // 0除算防止の最小値クランプ
        if (duration <= 0f) duration = Mathf.Epsilon;
        
        // ターゲットの妥当性チェック
        for (int i = movementTargets.Count - 1; i >= 0; i--) {
            if (movementTargets[i].targetTransform == null) {
                movementTargets.RemoveAt(i);
            }
        }
    }

    private void OnDisable() {
        if (sequenceCoroutine != null) {
            // A stopped sequence leaves targets partway along their paths and fires no completion
            // events.
            StopCoroutine(sequenceCoroutine);
            sequenceCoroutine = null;
        }
    }

    /// <summary>
    /// 座標Bへの移動シーケンスを開始する（外部呼び出し用）
    /// </summary>
    public void AllMoveToB() {
        StartSequence(true);
    }

    /// <summary>
    /// 座標Aへの移動シーケンスを開始する（外部呼び出し用）
    /// </summary>
    public void AllMoveToA() {
        StartSequence(false);
    }

    /// <summary>
    /// 現在の状態に応じてトグル動作する
    /// </summary>
    public void ToggleAllMovement() {
        if (movementTargets.Count == 0) return;
        
        // リスト内の0番目のターゲットの状態を基準にトグル
        bool nextStateIsB = !movementTargets[0].isAtPositionB;
        StartSequence(nextStateIsB);
    }

    private void StartSequence(bool toB) {
        if (sequenceCoroutine != null) {
            // The interrupted sequence's completion events never fire; the new one starts from the
            // current, partly moved positions.
            StopCoroutine(sequenceCoroutine);
        }
        sequenceCoroutine = StartCoroutine(MovementRoutine(toB));
    }

    private IEnumerator MovementRoutine(bool toB) {
        onAllMovementStarted?.Invoke();
        
        int count = movementTargets.Count;
        
        // Garbage Collection対策：配列をキャッシュしてループ内のアロケーションを避ける
        Vector3[] startPositions = new Vector3[count];
        Vector3[] endPositions = new Vector3[count];
        
        // 初期化
        for (int i = 0; i < count; i++) {
            var target = movementTargets[i];
            startPositions[i] = target.targetTransform.position;
            endPositions[i] = toB ? target.positionB : target.positionA;
            
            // Flags are updated before any movement, so ToggleAllMovement pressed mid-sequence
            // reverses the direction.
            target.isAtPositionB = toB;
            target.earlyTriggerFired = false;
            target.completedFired = false;
        }

        float elapsed = 0f;

        while (elapsed < duration) {
            // Example: duration 1 and fixedDeltaTime 0.02 give about 50 steps, with t reaching 1
            // on the last one.
            elapsed += Time.fixedDeltaTime;
            // Can be negative on the final step, which still satisfies the early-trigger check.
            float remainingTime = duration - elapsed;
            float t = Mathf.Clamp01(elapsed / duration);

            for (int i = 0; i < count; i++) {
                var target = movementTargets[i];
                
                // UnityEngine.Vector3.Lerp を使用して座標を線形補間
                // localPositionではなくpositionを使用することで、親オブジェクトの移動や回転の影響を受けずにグローバル座標へ直線移動
                target.targetTransform.position = Vector3.Lerp(startPositions[i], endPositions[i], t);

                // 個別の早期トリガーチェック
                if (!target.earlyTriggerFired && remainingTime <= target.earlyTriggerOffset) {
                    target.earlyTriggerFired = true;
                    target.onEarlyTrigger?.Invoke();
                }
            }

            // Paces each step to the physics update rather than the frame rate.
            yield return waitForFixedUpdate;
        }

        // The reference is cleared before the completion events, so a new sequence started from
        // inside them keeps its handle.
        sequenceCoroutine = null;

        // 端数誤差を修正し、目標座標に完全に吸着させる
        for (int i = 0; i < count; i++) {
            var target = movementTargets[i];
            target.targetTransform.position = endPositions[i];
            
            // 残り0秒でトリガーが発火していなかった場合は、完了時に発火させる
            if (!target.earlyTriggerFired) {
                target.onEarlyTrigger?.Invoke();
            }
            
            target.onCompleted?.Invoke();
        }

        // Fires after every target has been snapped and notified.
        onAllMovementCompleted?.Invoke();
    }
}
