// Timer (External) に対して CountDown閾値だけ外付けで追加するブリッジ
// - Fungus / PlayMaker 不要
// - 組み込みの Timer コンポーネントを変更しない
// 使い方: 同じGameObjectに Timer と本コンポーネントを付ける（または Inspector で Timer を指定）。

using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Watches a Timer's current value each frame and invokes events when it passes configured hh:mm:ss
/// thresholds, without changing the Timer.
/// </summary>
[AddComponentMenu("Jalvevel/Timer Threshold Bridge (External)")]
public class TimerThresholdBridge : MonoBehaviour
{
    /// <summary>
    /// One threshold with its own event and its own once-only state.
    /// </summary>
    [Serializable]
    public class ThresholdEntry
    {
        [Header("識別名（任意）")]
        public string name;
        [Range(0, 23)] public int hh;
        [Range(0, 59)] public int mm;
        [Range(0, 59)] public int ss;
        [Tooltip("一度だけ発火して、以後は抑止")]
        public bool fireOnce;
        [Tooltip("しきい値通過時（条件成立時）に呼ばれるイベント")]
        public UnityEvent onCross;

        /// <summary>
        /// This is runtime-only state that is not serialized, so it starts false on each load and
        /// is cleared by ResetFiredFlags.
        /// </summary>
        [NonSerialized] public bool _fired;

        /// <summary>
        /// Converts the entry to seconds, for example 1:02:03 gives 3600 + 120 + 3 = 3723.
        /// </summary>
        public double ToSeconds() => hh * 3600.0 + mm * 60.0 + ss;
    }

    /// <summary>
    /// If the timer is left empty, Awake looks it up on the same GameObject; if it is still null,
    /// Update does nothing.
    /// </summary>
    [Header("監視対象")]
    // Timer の指定は文脈を検索してから、GetComponentとかのがある。
    [Tooltip("既存の Timer。未指定なら同一GameObjectから自動取得")]
    public Timer timer;

    [Header("動作設定")]
    [Tooltip("CountDownのみ閾値チェック（既定ON）。CountUpでも使いたい場合は下のオプションをON")]
    public bool checkCountDown = true;

    /// <summary>
    /// This only takes effect when countMethod is CountUp.
    /// </summary>
    [Tooltip("CountUpでも、しきい値を「上回った瞬間」に発火したい場合ON（通常はOFF推奨）")]
    public bool checkCountUp = false;

    /// <summary>
    /// When this is on, all fired flags are cleared the first time the value leaves its start
    /// value.
    /// </summary>
    [Tooltip("Timerの開始状態を自動検出して、発火済みフラグを自動リセット")]
    public bool autoResetOnDetectStart = true;

    [Tooltip("ONで最小限のDebug.Logを出力（既定OFF）")]
    public bool enableDebugLogs = false;

    [Header("閾値（任意個）")]
    public ThresholdEntry[] thresholds = new ThresholdEntry[0];

    // 数値入力保存変数
    private double _prevSeconds;
    /// <summary>
    /// Update stays idle until Awake has taken the first reading into _prevSeconds.
    /// </summary>
    private bool _initialized;


    /// <summary>
    /// Fungus/PlayMaker無しで初期化
    /// </summary>
    void Awake()
    {
        if (timer == null)
        {
            timer = GetComponent<Timer>();
        }

        // 初期化時の時間をしておく
        if (timer != null) _prevSeconds = timer.timeRemaining;
        else _prevSeconds = 0;

        _initialized = true;
    }

    /// <summary>
    /// 部品ONで初期化
    /// </summary>
    void OnEnable()
    {
        // 有効化時は現在時刻を取り直しておく
        if (timer != null) _prevSeconds = timer.timeRemaining;
    }

    /// <summary>
    /// Each frame compares the previous reading with the current one, then stores the current one,
    /// so each crossing is seen exactly once.
    /// </summary>
    void Update()
    {
        // スクリプトが有効でない場合（enableを切っている場合）はUpdateを行わない。（Updateを停止）
        if (!enabled) return;

        // スタートをしていない場合は、Updateを行わない。（ここにめっちゃ苦しめられた。）
        if (!_initialized) return;

        // タイマーがない場合はUpdateを行わない。
        if (timer == null) return;


        //===================================================================
        //! Timerの処理
        //===================================================================

        // 現在時間を取る
        double now = timer.timeRemaining;

        // Count方法を取る
        Timer.CountMethod method = timer.countMethod;

        // ----------------------------------------------------------
        // 開始直後（＝数値が増減開始した直後）にフラグを自動リセット
        //   例：CountDown → 6000（開始値）から減少し始める瞬間 / CountUp → 0 から増加し始める瞬間
        // ----------------------------------------------------------
        if (autoResetOnDetectStart)
        {
            // A countdown start is seen when the previous reading is within 50 ms of the total and
            // the value has begun to fall, for example prev 6000 and now 5999.98.
            if (method == Timer.CountMethod.CountDown)
            {
                float total = timer.ReturnTotalSeconds();        // 例 6000
                if (ApproximatelySeconds(_prevSeconds, total) && now < _prevSeconds)
                {
                    ResetFiredFlags();
                    if (enableDebugLogs) Debug.Log("[TimerThresholdBridge] Auto reset fired flags (CountDown start detected).", this);
                }
            }
            else // CountUp
            {
                // Any method other than CountDown is handled here, and the start is seen as the
                // value first rising above zero.
                if (ApproximatelySeconds(_prevSeconds, 0.0) && now > _prevSeconds)
                {
                    ResetFiredFlags();
                    if (enableDebugLogs) Debug.Log("[TimerThresholdBridge] Auto reset fired flags (CountUp start detected).", this);
                }
            }
        }

        // ---------------------------
        // CountDown 閾値チェック （上から下へよく使う想定）
        //   prevSeconds > th && now <= th なら通過（しきい値成立）
        // ---------------------------
        if (method == Timer.CountMethod.CountDown && checkCountDown)
        {
            // The flags are reset before this check, so a threshold crossed in the first frame
            // after a restart can fire again.
            CheckDown(_prevSeconds, now);
        }
        else if (method == Timer.CountMethod.CountUp && checkCountUp)
        {
            CheckUp(_prevSeconds, now);
        }

        // 現在の状態が取れたら、それを代入
        _prevSeconds = now;
    }



    /// <summary>
    /// しきい値チェック（下向き）
    /// > から < への変化を成立とする。
    /// </summary>
    private void CheckDown(double prev, double now)
    {
        // A null array is treated as having no thresholds.
        var count = thresholds != null ? thresholds.Length : 0;

        for (int i = 0; i < count; i++)
        {
            var th = thresholds[i];
            if (th == null) continue;
            if (th.fireOnce && th._fired) continue;

            double thSec = th.ToSeconds();
            // With th 60, prev 65 and now 59.9, the event fires. If now lands exactly on 60, it
            // fires once, and on the next frame prev 60 is not greater than 60, so it does not
            // repeat.
            if (prev > thSec && now <= thSec)
            {
                if (enableDebugLogs)
                    Debug.Log($"[TimerThresholdBridge] Crossed (Down): {th.name} @ {thSec}s", this);

                // Entries without an event still get marked as fired below.
                th.onCross?.Invoke();
                if (th.fireOnce) th._fired = true;
            }
        }
    }



    /// <summary>
    /// しきい値チェック（上向き）
    /// < から > への変化を成立とする。
    /// </summary>
    private void CheckUp(double prev, double now)
    {
        var count = thresholds != null ? thresholds.Length : 0;

        for (int i = 0; i < count; i++)
        {
            var th = thresholds[i];
            if (th == null) continue;
            if (th.fireOnce && th._fired) continue;

            double thSec = th.ToSeconds();
            // This mirrors CheckDown: with th 30, prev 29.9 and now 30.1, the event fires.
            if (prev < thSec && now >= thSec)
            {
                if (enableDebugLogs)
                    Debug.Log($"[TimerThresholdBridge] Crossed (Up): {th.name} @ {thSec}s", this);

                th.onCross?.Invoke();
                if (th.fireOnce) th._fired = true;
            }
        }
    }



    /// <summary>
    /// 発火済みフラグのリセット。
    /// </summary>
    public void ResetFiredFlags()
    {
        // Clears the once-only suppression so every threshold can fire again.
        var count = thresholds != null ? thresholds.Length : 0;

        for (int i = 0; i < count; i++)
            if (thresholds[i] != null) 
                thresholds[i]._fired = false;

    }




    /// <summary>
    /// デバッグ用：現在値で一度だけ閾値を評価し、記憶を進める
    /// </summary>
    public void ForceCheckOnce()
    {
        // Ignores checkCountDown, checkCountUp and the start auto-reset; any method other than
        // CountDown is checked as counting up.
        if (timer == null) return;
        double now = timer.timeRemaining;

        if (timer.countMethod == Timer.CountMethod.CountDown)
            CheckDown(_prevSeconds, now);
        else
            CheckUp(_prevSeconds, now);

        // Advancing the stored reading keeps the next Update from firing the same crossing again.
        _prevSeconds = now;
    }




    //===================================================================
    //! 小ヘルパー
    //===================================================================
    private static bool ApproximatelySeconds(double a, double b)
    {
        // The tolerance is 0.05 seconds.
        return System.Math.Abs(a - b) <= 0.05; // 50ms
    }
}
