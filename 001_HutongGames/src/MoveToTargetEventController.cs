/*
 * Moves this object to a target Transform's world position while turning its local rotation to a
 * set Euler angle, over moveDuration with an eased curve. StartMoveToTarget runs one coroutine at
 * a time, replacing any move already in progress, and StopMove cancels it. The coroutine raises
 * onMoveStart, updates position and rotation each frame, snaps to the end values, then raises
 * onMoveComplete. isMoving mirrors whether a move is running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 外部イベントやInspectorボタンから、指定Transformへ一定時間で移動・回転を開始・中断できるスクリプト。
/// 移動・回転イージングはAnimationCurveでカスタム可。
/// Inspectorから開始/停止トリガー可能。移動開始/完了時にはUnityEventも発火。
/// Unity 2020.3以降
/// </summary>
public class MoveToTargetEventController : MonoBehaviour
{
    [Header("ターゲットと移動設定")]
    [Tooltip("移動先となるTransform（必須）")]
    public Transform targetTransform;

    [Tooltip("移動・回転にかける秒数（0なら瞬間移動/回転）")]
    public float moveDuration = 1f;

    [Tooltip("移動・回転イージングカーブ")]
    public AnimationCurve moveEase = AnimationCurve.Linear(0, 0, 1, 1);

    [Header("回転先（ローカル角度）")]
    [Tooltip("補間するローカル回転角度（Inspectorで指定・XYZ度、親基準）")]
    public Vector3 targetLocalEulerAngles = Vector3.zero;

    [Header("制御イベント（外部からも呼べます）")]
    public UnityEvent onMoveStart;    // 移動・回転開始時にInspectorで登録可
    public UnityEvent onMoveComplete; // 移動・回転完了時にInspectorで登録可

    // 移動・回転停止用
    private Coroutine moveRoutine = null;

    [Header("デバッグ/状態表示")]
    [Tooltip("デバッグログを有効化（初期値：OFF）")]
    public bool enableDebugLog = false;
    [SerializeField][ReadOnlyInspector] public bool isMoving = false;

    // Inspectorから呼び出し可能・任意のタイミングで移動開始
    public void StartMoveToTarget()
    {
        if (targetTransform == null)
        {
            if (enableDebugLog)
                Debug.LogWarning("[MoveToTargetEventController] ターゲットTransformが未設定です。");
            return;
        }

        // A replaced move ends without its onMoveComplete, and the new move starts from wherever
        // the object is now.
        if (moveRoutine != null)
            StopCoroutine(moveRoutine);

        moveRoutine = StartCoroutine(MoveAndRotateToTargetRoutine());
    }

    // 移動・回転停止用
    public void StopMove()
    {
        if (moveRoutine != null)
        {
            // Stopping leaves the object part way along and raises no event.
            StopCoroutine(moveRoutine);
            moveRoutine = null;
            isMoving = false;
            if (enableDebugLog)
                Debug.Log("[MoveToTargetEventController] 移動・回転停止");
        }
    }

    IEnumerator MoveAndRotateToTargetRoutine()
    {
        isMoving = true;
        onMoveStart?.Invoke();

        Vector3 startPos = transform.position;
        // The target position is read once here, so a target that moves later is not followed. The
        // rotation goal comes from targetLocalEulerAngles, not from the target.
        Vector3 endPos = targetTransform.position;
        Quaternion startLocalRot = transform.localRotation;
        Quaternion endLocalRot = Quaternion.Euler(targetLocalEulerAngles);

        float t = 0f;
        float duration = Mathf.Max(moveDuration, 0f);
        AnimationCurve curve = moveEase ?? AnimationCurve.Linear(0, 0, 1, 1);

        // A zero or negative duration places the object at once without yielding.
        if (duration == 0f)
        {
            transform.position = endPos;
            transform.localRotation = endLocalRot;
        }
        else
        {
            while (t < duration)
            {
                t += Time.deltaTime;
                float normalized = Mathf.Clamp01(t / duration);
                float easedT = curve.Evaluate(normalized);

                // LerpUnclamped lets curve values outside 0..1 overshoot the path. Slerp clamps
                // its parameter, so the rotation stays between the two ends.
                transform.position = Vector3.LerpUnclamped(startPos, endPos, easedT);
                transform.localRotation = Quaternion.Slerp(startLocalRot, endLocalRot, easedT);

                yield return null;
            }

            // 完了時にきっちりリセット
            transform.position = endPos;
            transform.localRotation = endLocalRot;
        }

        if (enableDebugLog)
            Debug.Log("[MoveToTargetEventController] 移動・回転完了");

        // Cleared before the event, so a move that a listener starts keeps its state and handle.
        isMoving = false;
        moveRoutine = null;
        onMoveComplete?.Invoke();
    }
}
