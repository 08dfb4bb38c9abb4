/*
 * Plays a list of delayed UnityEvents on a coroutine while the GameObject's Animator is switched
 * off, then switches it back on. RunSequence starts the coroutine only when none is running, and
 * refreshes each step's cached WaitForSeconds first. SequenceRoutine records the Animator's
 * enabled state and disables it. It then waits for and fires each step in order, re-enables the
 * Animator and raises the finished hook. CancelSequence stops the coroutine and restores the
 * recorded state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// あらかじめ定義したイベントシーケンスを指定の間隔で順に実行し、
/// 実行中は自身の Animator を完全停止するコンポーネント。
/// シーケンス完了後に Animator を再開します。
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Animator))]
[AddComponentMenu("VR Helpers/Animation/Animator Event Sequence")]
public class AnimatorEventSequence : MonoBehaviour
{
    [Header("イベントシーケンス設定")]
    [Tooltip("上から順に実行されます。各要素の delay 後に unityEvent を発火します。")]
    [SerializeField] private List<TimedUnityEvent> eventSequence = new List<TimedUnityEvent>();

    [Header("フック（任意）")]
    [Tooltip("シーケンス開始時に呼ばれます")]
    [SerializeField] private UnityEvent onSequenceStarted;

    [Tooltip("全イベント完了（Animator再開）時に呼ばれます")]
    [SerializeField] private UnityEvent onSequenceFinished;

    [Header("デバッグ設定")]
    [Tooltip("有効時のみ最小限のログを出力します")]
    [SerializeField] private bool enableDebugLog = false;

    private Animator _animator;
    /// <summary>
    /// Handle of the active coroutine; it is non-null from start until the routine ends or is
    /// cancelled, which is what blocks a second start.
    /// </summary>
    private Coroutine _running;
    /// <summary>元のAnimator有効状態を保持</summary>
    private bool _wasEnabledBefore = true;

    /// <summary>シーケンス実行中かどうか</summary>
    public bool IsRunning => _running != null;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        if (_animator == null)
        {
            Debug.LogError("[AnimatorEventSequence] Animator が見つかりませんでした。");
            return;
        }
        // 安全のため：シーケンス完了まで Animator 状態を保持
        _animator.keepAnimatorStateOnDisable = true;

        // サイクルアロケーション防止：WaitForSeconds をキャッシュ
        CacheDelays();
    }

    /// <summary>
    /// WaitForSeconds をキャッシュして GC を減らす
    /// </summary>
    private void CacheDelays()
    {
        if (eventSequence == null) return;

        for (int i = 0; i < eventSequence.Count; i++)
        {
            var t = eventSequence[i];
            if (t == null) continue;
            t.RefreshCache();
        }
    }

    /// <summary>
    /// イベントシーケンス実行を開始します。
    /// </summary>
    public void RunSequence()
    {
        if (_animator == null)
        {
            if (enableDebugLog) Debug.LogWarning("[AnimatorEventSequence] Animator 未設定のため実行中止。");
            return;
        }

        if (_running != null)
        {
            if (enableDebugLog) Debug.Log("[AnimatorEventSequence] 既に実行中のため新規開始をスキップ。");
            return;
        }

        // Re-cached on every run so that delay values edited since Awake take effect.
        CacheDelays();
        _running = StartCoroutine(SequenceRoutine());
    }

    /// <summary>
    /// Deactivating the GameObject stops the coroutine, so the run is cleared and the Animator restored.
    /// </summary>
    private void OnDisable()
    {
        // Only deactivation of the object triggers the cancel; disabling just this component
        // leaves the object active, and Unity keeps the coroutine running.
        if (!gameObject.activeInHierarchy) CancelSequence();
    }

    /// <summary>
    /// 実行中のシーケンスを中止し、Animator を再開します（発火済みイベントは取消不可）。
    /// </summary>
    public void CancelSequence()
    {
        if (_running == null) return;

        StopCoroutine(_running);
        _running = null;

        if (_animator != null)
        {
            // Restores the state recorded at the start of the run, and Update(0f) then reapplies
            // the pose without advancing time.
            _animator.enabled = _wasEnabledBefore;
            // 元の状態へ戻す
            _animator.Update(0f);
        }

        if (enableDebugLog)
            Debug.Log("[AnimatorEventSequence] シーケンスをキャンセルし、Animator を再開しました。");
    }

    /// <summary>
    /// デバッグログ出力のオン／オフを切り替えます。
    /// </summary>
    public void SetDebugLog(bool on)
    {
        enableDebugLog = on;
    }

    /// <summary>
    /// シーケンス実行メインコルーチン
    /// </summary>
    private IEnumerator SequenceRoutine()
    {
        // 現在の有効状態を記録
        _wasEnabledBefore = _animator.enabled;

        // Animator を完全停止
        _animator.enabled = false;
        // 強制で正位置を再適用（直ちに）
        _animator.Update(0f);

        if (enableDebugLog)
            Debug.Log("[AnimatorEventSequence] Animator を完全停止しました。");

        // 開始フック
        onSequenceStarted?.Invoke();

        // 各イベントを順に発火
        if (eventSequence != null)
        {
            // Each delay counts from the previous step, so delays 1, 0 and 2 fire at 1 s, 1 s and
            // 3 s after the start; a step with no positive delay fires without yielding.
            for (int i = 0; i < eventSequence.Count; i++)
            {
                var timed = eventSequence[i];
                // Null entries are skipped along with their delay.
                if (timed == null) continue;

                // 待機
                if (timed.cachedWait != null) yield return timed.cachedWait;
                else if (timed.delay > 0f) yield return new WaitForSeconds(timed.delay);

                // 発火
                if (timed.unityEvent != null)
                {
                    timed.unityEvent.Invoke();
                    if (enableDebugLog)
                        Debug.Log($"[AnimatorEventSequence] ({i + 1}/{eventSequence.Count}) UnityEvent を実行しました。");
                }
            }
        }

        // Animator を再開
        _animator.enabled = true;
        // Completion enables the Animator regardless of its state before the run, unlike
        // CancelSequence; Update(0f) then applies the pose at once.
        _animator.Update(0f); // 正位置で再度リセット

        if (enableDebugLog)
            Debug.Log("[AnimatorEventSequence] Animator を再開しました。");

        // 終了フック
        onSequenceFinished?.Invoke();

        // Cleared only after the finished hook, so IsRunning is still true inside it and a
        // RunSequence call from the hook is skipped.
        _running = null;
    }

    /// <summary>
    /// 待機秒数と UnityEvent の組
    /// </summary>
    [System.Serializable]
    public class TimedUnityEvent
    {
        [Tooltip("このイベントを実行するまでの待機秒数（0以下で即時）")]
        public float delay;

        [Tooltip("実行する UnityEvent（Inspectorで設定してください）")]
        public UnityEvent unityEvent;

        /// <summary>
        /// Not serialized, so it stays empty until RefreshCache runs; the routine then falls back
        /// to a fresh WaitForSeconds.
        /// </summary>
        [System.NonSerialized]
        public WaitForSeconds cachedWait;

        /// <summary>
        /// delay から WaitForSeconds を作り直す
        /// </summary>
        public void RefreshCache()
        {
            // A delay of 0 or less gives null, which the routine treats as no wait.
            cachedWait = delay > 0f ? new WaitForSeconds(delay) : null;
        }
    }
}
