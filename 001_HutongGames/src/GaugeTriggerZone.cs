/*
 * Tracks whether any of a listed set of colliders is inside this trigger and reports only the
 * first entry and the last exit. Enters and exits change insideCount. When the count reaches zero,
 * WaitAndExit waits exitDelay seconds and fires OnExitLast only if nothing came back, so brief
 * flicker at the edge is absorbed. A repeating SafetyCheck and OnDisable both call ForceExitAll to
 * clear the count, the former when no listed collider is still enabled and active.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class GaugeTriggerZone : MonoBehaviour
{
    [Header("■ 検出対象Collider（明示指定）")]
    [SerializeField]
    private System.Collections.Generic.List<Collider> targetColliders
        = new System.Collections.Generic.List<Collider>();

    [Header("■ Trigger状態イベント")]
    public UnityEvent OnEnterFirst;
    public UnityEvent OnExitLast;

    [Header("■ 挙動安定化設定")]
    [SerializeField, Tooltip("退出判定の遅延時間（秒）。境界でのチャタリングを防ぎます")]
    [Range(0f, 1.0f)]
    private float exitDelay = 0.15f;

    [Header("■ 事故対策設定")]
    [SerializeField, Range(0.1f, 2f)]
    private float safetyCheckInterval = 0.5f;

    [Header("■ デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    [Header("■ 内部状態確認")]
    [SerializeField] private int insideCount = 0;

    private Coroutine exitCoroutine;
    private void OnEnable()
    {
        // The first call comes after one interval, then one every safetyCheckInterval seconds
        // while enabled.
        InvokeRepeating(nameof(SafetyCheck), safetyCheckInterval, safetyCheckInterval);
    }

    private void OnDisable()
    {
        CancelInvoke(nameof(SafetyCheck));

        // Disabling the zone fires OnExitLast if anything was counted inside or an exit was
        // pending, so listeners never stay in the entered state.
        ForceExitAll();
    }
    private void OnTriggerEnter(Collider other)
    {
        if (!IsTarget(other)) return;

        // A pending exit counts as still occupied, so re-entering within exitDelay cancels it
        // without firing OnEnterFirst again.
        bool wasEmpty = (insideCount == 0 && exitCoroutine == null);
        // 退出待ちをキャンセル（復帰判定）
        if (exitCoroutine != null)
        {
            StopCoroutine(exitCoroutine);
            exitCoroutine = null;
        }

        insideCount++;

        if (wasEmpty)
        {
            OnEnterFirst?.Invoke();

            if (enableDebugLog)
                Debug.Log("[GaugeTriggerZone] Enter First", this);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // targetColliders に含まれるかどうかだけで判定（IsTarget の enabled 判定を除外）
        if (!IsTargetSimple(other)) return;

        // Clamped at zero so unmatched exits cannot drive the count negative.
        insideCount = Mathf.Max(0, insideCount - 1);

        // 誰もいなくなったらすぐにはExitイベントを飛ばさず、少し待つ
        if (insideCount == 0)
        {
            // 既に待機中なら一旦リセット（実質無意味だが一応）
            if (exitCoroutine != null) StopCoroutine(exitCoroutine);

            // With exitDelay 0.15, leaving at t=1.0 and re-entering at t=1.1 stops this coroutine
            // in OnTriggerEnter; OnExitLast fires only if nothing is back by t=1.15.
            exitCoroutine = StartCoroutine(WaitAndExit());
        }
    }

    private IEnumerator WaitAndExit()
    {
        yield return new WaitForSeconds(exitDelay);

        // 待機後もまだ誰もいなければ確定
        if (insideCount == 0)
        {
            OnExitLast?.Invoke();

            if (enableDebugLog)
                Debug.Log("[GaugeTriggerZone] Exit Last (Triggered)", this);
        }

        // Cleared either way, so the next enter sees the zone as empty when the count is still
        // zero.
        exitCoroutine = null;
    }

    private void SafetyCheck()
    {
        if (insideCount <= 0) return;

        bool valid = false;
        // The zone stays valid if any listed collider is enabled and active; whether that collider
        // is really inside the trigger is not checked.
        for (int i = 0; i < targetColliders.Count; i++)
        {
            var c = targetColliders[i];
            if (c != null && c.enabled && c.gameObject.activeInHierarchy)
            {
                valid = true;
                break;
            }
        }

        if (!valid)
        {
            if (enableDebugLog)
                Debug.Log("[GaugeTriggerZone] Safety Exit: No valid colliders found", this);

            ForceExitAll();
        }
    }

    private void ForceExitAll()
    {
        // A pending exit is fired now, since stopping its coroutine would drop it.
        bool exitPending = exitCoroutine != null;
        if (exitPending)
        {
            StopCoroutine(exitCoroutine);
            exitCoroutine = null;
        }

        if (insideCount > 0 || exitPending)
        {
            insideCount = 0;
            OnExitLast?.Invoke();
        }
    }

    private bool IsTarget(Collider other)
    {
        if (other == null || !other.enabled)
            return false;

        // 有効な対象かどうか（enabled を含む）
        // insideCount で現在の入室者数は管理するため、ここでは「Enter を処理するか」だけ返す
        return IsTargetSimple(other);
    }

    private bool IsTargetSimple(Collider other)
    {
        // targetColliders に含まれるかどうかだけで判定（enabled / activeInHierarchy を無視）
        for (int i = 0; i < targetColliders.Count; i++)
        {
            if (targetColliders[i] == other)
                return true;
        }

        return false;
    }
    #region Public API / Debug

    public bool IsAnyInside()
    {
        return insideCount > 0;
    }

    [ContextMenu("Debug/Force Enter")]
    private void DebugForceEnter()
    {
        if (exitCoroutine != null) StopCoroutine(exitCoroutine);
        // Overwrites the count with 1 and fires OnEnterFirst even if something was already counted
        // inside.
        insideCount = 1;
        OnEnterFirst?.Invoke();
    }

    [ContextMenu("Debug/Force Exit")]
    private void DebugForceExit()
    {
        ForceExitAll();
    }

    #endregion
}
