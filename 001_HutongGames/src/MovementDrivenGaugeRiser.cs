/*
 * Raises sensitivity and awakening gauges while watched objects move and, optionally, while an
 * input action is held. Each Update checks whether the input gate and the movement test both pass.
 * If they do, it turns the per-second rates into this frame's increment, adds that to a static
 * per-target bucket and fires the UnityEvents at once. In LateUpdate, the first component sharing
 * a JalvevelGaugeSystem to run flushes that bucket, scaling the summed amount before calling
 * AddSensitivity and AddAwakening. Positions are cached at the end of each Update so the next
 * frame can derive speed for objects that have no Rigidbody.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

[AddComponentMenu("Jalvevel/Input/Movement Driven Gauge Riser")]
public class MovementDrivenGaugeRiser : MonoBehaviour
{
    [Header("Jalvevel 直呼び（任意）")]
    [Tooltip("感度・覚醒ゲージを制御する JalvevelGaugeSystem を指定（MultiSource等へ送る場合は未指定でOK）")]
    public JalvevelGaugeSystem jalvevelTarget;

    [Header("アクション入力 (押している間だけ有効)")]
    [Tooltip("InputActionReference を割り当てると、そのアクションが押されている間だけ上昇処理が有効化されます")]
    public InputActionReference action;

    [Header("UnityEvent 発火")]
    [Tooltip("ゲージが上昇した瞬間に呼ばれる UnityEvent（本コンポーネントが加算要求を出した時点で発火）")]
    public UnityEvent onGaugeRise;

    [Tooltip("ゲージの上昇値（感度）を引数として渡す UnityEvent。MultiSourceGaugeSlider の AddValueFromSource1 に繋ぎます")]
    public FloatUnityEvent onGaugeRiseWithValue;

    [Header("デバッグ")]
    [Tooltip("チェックすると Debug.Log が出力されます（パフォーマンス注意）")]
    public bool enableDebugLogs = false;

    [Tooltip("詳細な内部状態を1フレーム1回だけ出力（enableDebugLogsがONのとき有効）")]
    public bool verboseOncePerFrame = false;

    [Tooltip("感度だけ上昇（覚醒は無視）")]
    public bool sensitivityOnly = false;

    #region 内部状態/キャッシュ

    /// <summary>
    /// Set by the performed callback when the value reaches actionThreshold and cleared by
    /// canceled; only consulted in holdToEnable mode.
    /// </summary>
    private bool _armed = false;
    private bool _hasAction = false;
    /// <summary>
    /// Parallel to watchedObjects by index; sized in EnsureCaches and refilled by
    /// CachePositionsImmediate.
    /// </summary>
    private Vector3[] _prevPositions = Array.Empty<Vector3>();
    /// <summary>
    /// Rigidbodies are looked up once per watched object in EnsureCaches; a null entry means speed
    /// is derived from position deltas instead.
    /// </summary>
    private Rigidbody[] _cachedRBs = Array.Empty<Rigidbody>();
    /// <summary>
    /// Stays false until a baseline of positions exists, so the first IsMoving call never compares
    /// against zero vectors.
    /// </summary>
    private bool _firstFramePositionsInitialized = false;
    private int _lastLoggedFrame = -1; // ログの重複防止

    // ---- 同時発火グループ（JalvevelTarget共有） ----
    private static class ConcurrentAccumulator
    {
        // 対象JalvevelTargetごとに1バケットを持ち、static で管理
        private struct Bucket
        {
            public int frame;         // 蓄積したフレーム
            /// <summary>
            /// Raw sums before any multiplier; scaling happens only in TryFlush.
            /// </summary>
            public float sumSens;
            public float sumAwak;
            public int contributors;  // 同フレームで加算したコンポーネント数
            public bool flushed;      // その値を当フレームで配布済みか
        }
        // JalvevelGaugeSystem のインスタンスIDをキーにして共有
        private static readonly System.Collections.Generic.Dictionary<int, Bucket> _buckets =
            new System.Collections.Generic.Dictionary<int, Bucket>(32);

        /// <summary>
        /// Called from each contributing component's Update. The bucket is reset the first time it
        /// is touched in a new frame, so sums never carry over; for example, two components each
        /// adding 0.2 sensitivity in one frame leave sumSens at 0.4 and contributors at 2.
        /// </summary>
        public static void Accumulate(JalvevelGaugeSystem target, float addSens, float addAwak)
        {
            if (target == null) return;
            var id = target.GetInstanceID();
            // When TryGetValue fails, b is the default struct, and the reset below fills it in for
            // the current frame.
            if (!_buckets.TryGetValue(id, out var b) || b.frame != Time.frameCount)
            {
                // 新しいフレーム or バケットが無い
                b.frame = Time.frameCount;
                b.sumSens = 0f;
                b.sumAwak = 0f;
                b.contributors = 0;
                b.flushed = false;
            }
            b.sumSens += addSens;
            b.sumAwak += addAwak;
            b.contributors += 1;
            _buckets[id] = b;
        }

        // このフレームの集計が確定したあと（LateUpdate）に呼ぶ
        public static bool TryFlush(
            JalvevelGaugeSystem target,
            float multiplier,
            bool onlyWhenTwoOrMore,
            bool debug,
            string debugId,
            out float appliedSens,
            out float appliedAwak,
            out int contributors)
        {
            appliedSens = 0f; appliedAwak = 0f; contributors = 0;
            if (target == null) return false;
            var id = target.GetInstanceID();
            if (!_buckets.TryGetValue(id, out var b)) return false;
            // Returns false for a stale bucket or one already flushed this frame, so among
            // components sharing a target only the first LateUpdate to run applies the total,
            // using its own multiplier settings.
            if (b.frame != Time.frameCount || b.flushed) return false;

            contributors = b.contributors;

            // 倍率の決定
            float k = 1f;
            // Worked example: a sum of 0.4 from two contributors with multiplier 0.5 applies 0.2;
            // a single contributor applies its sum unchanged when onlyWhenTwoOrMore is true, or
            // times the multiplier when it is false.
            if (contributors >= 2) k = multiplier;
            else if (!onlyWhenTwoOrMore) k = multiplier;

            // The scaled totals are returned through the out parameters even when they are not
            // positive and so are not sent to the target below.
            appliedSens = b.sumSens * k;
            appliedAwak = b.sumAwak * k;

            // 実反映（AddX経由で max クランプも適用される）
            if (appliedSens > 0f) target.AddSensitivity(appliedSens);
            if (appliedAwak > 0f) target.AddAwakening(appliedAwak);

            // Marking the bucket flushed stops later LateUpdate calls in the same frame from
            // applying the sum again.
            b.flushed = true;
            _buckets[id] = b;

            if (debug)
            {
                Debug.Log($"[MovementDrivenGaugeRiser:{debugId}] FLUSH frame={b.frame} contrib={contributors} mult={k:0.###} " +
                          $"applied Sens={appliedSens:0.###}, Awak={appliedAwak:0.###}");
            }
            return true;
        }
    }

    // ============================================

    #endregion
    #region ゲーム状態（Update/LateUpdate）

    void OnEnable()
    {
        // Cached once per enable, so an action assigned while the component is enabled is ignored
        // until the next OnEnable.
        _hasAction = action != null && action.action != null;

        // キャッシュ初期化
        EnsureCaches();

        // 入力ハンドラ登録
        if (_hasAction && holdToEnable)
        {
            // The callbacks only maintain _armed; Update still polls the action value itself.
            action.action.performed += OnActionPerformed;
            action.action.canceled += OnActionCanceled;
            if (!action.action.enabled) action.action.Enable();
        }
        else if (_hasAction && !holdToEnable && !action.action.enabled)
        {
            action.action.Enable();
        }

        // 初期位置をキャッシュ（初回差分=0で暴発しないように）
        CachePositionsImmediate(forceInitFlag: true);
    }

    void OnDisable()
    {
        // Unsubscribes under the same condition that OnEnable uses for subscribing.
        if (_hasAction && holdToEnable)
        {
            action.action.performed -= OnActionPerformed;
            action.action.canceled -= OnActionCanceled;
        }
    }

    void Update()
    {
        float dt = Time.deltaTime;
        // A zero delta time skips the whole frame, including the position cache refresh at the
        // end.
        if (dt <= 0f) return;

        // 1) 入力判定（アクションが無いとき、またはrequireAction=falseのときはisRiserEnabledで扱う）
        bool enabledByAction = isRiserEnabled;
        float actionValue = 1f;
        // Without a required action, or with no action bound, enabledByAction is just
        // isRiserEnabled and actionValue stays 1.
        if (isRiserEnabled && requireAction && _hasAction)
        {
            actionValue = action.action.ReadValue<float>();
            bool pressed = actionValue >= actionThreshold;
            // In hold mode the _armed flag also counts, so the gate stays open until canceled even
            // if the polled value dips; otherwise only the current value matters.
            enabledByAction = holdToEnable ? (_armed || pressed) : pressed;
        }

        // 2) 移動判定
        bool moving = IsMoving(dt);

        // 3) ゲージ上昇（リクエスト作成） ※直接の加算はしない
        if (enabledByAction && moving)
        {
            // Negative rates are clamped to zero. Example: 10 per second at a dt of 0.02 gives 0.2
            // this frame.
            float addSensRaw = Mathf.Max(0f, risePerSecondSensitivity) * dt;
            float addAwakRaw = sensitivityOnly ? 0f : (Mathf.Max(0f, risePerSecondAwakening) * dt);

            // ① 共有バッファに積む（JalvevelTargetを共有する全コンポーネントが対象）
            if (jalvevelTarget != null)
            {
                // Nothing reaches the gauge here; the shared bucket is applied later in
                // LateUpdate.
                ConcurrentAccumulator.Accumulate(jalvevelTarget, addSensRaw, addAwakRaw);
            }

            // ② リスナーへ通知は即時
            onGaugeRise?.Invoke();
            // Listeners receive the raw, unscaled sensitivity increment, regardless of the
            // concurrent multiplier or whether jalvevelTarget is set.
            onGaugeRiseWithValue?.Invoke(addSensRaw);

            if (enableDebugLogs)
            {
                Debug.Log($"[MovementDrivenGaugeRiser:{debugId}] REQ Sens+{addSensRaw:0.###}, Awak+{addAwakRaw:0.###}");
            }
        }
        else
        {
            // 条件不成立時のログ
            if (enableDebugLogs && verboseOncePerFrame && _lastLoggedFrame != Time.frameCount)
            {
                _lastLoggedFrame = Time.frameCount;
                string why =
                    $"NO-ADD enabledByAction={enabledByAction}, moving={moving}, " +
                    $"actionHas={_hasAction}, holdToEnable={holdToEnable}, " +
                    $"armed={_armed}, actionValue={actionValue:0.###}, th={actionThreshold:0.###}";
                Debug.Log($"[MovementDrivenGaugeRiser:{debugId}] {why}");
            }
        }

        // 本フレームの比較用に位置・速度をキャッシュ（Update後に必ず更新）
        CachePositionsImmediate(forceInitFlag: false);
    }

    void LateUpdate()
    {
        if (jalvevelTarget != null)
        {
            // ③ 本フレームの集約を配布（倍率を適用して反映）
            float multiplier = Mathf.Max(0f, enableConcurrentScaling ? concurrentMultiplier : 1f);
            ConcurrentAccumulator.TryFlush(
                jalvevelTarget,
                multiplier,
                multiplyOnlyWhenTwoOrMore,
                enableDebugLogs,
                debugId,
                out var appliedSens,
                out var appliedAwak,
                out var contribs
            );
        }

        _lastLoggedFrame = Time.frameCount;
    }

    #endregion


    #region 移動判定

    bool IsMoving(float dt)
    {
        // With no watched objects the result is always not moving, so nothing rises.
        int n = watchedObjects != null ? watchedObjects.Length : 0;
        if (n == 0) return false;

        if (!_firstFramePositionsInitialized)
        {
            // Establishes the baseline and reports not moving for this frame.
            CachePositionsImmediate(true);
            return false;
        }

        bool anyMovingNow = false;
        bool allMovingNow = true;

        for (int i = 0; i < n; i++)
        {
            var t = watchedObjects[i];
            // A missing transform fails the all-must-move mode but is simply ignored in any-mode.
            if (t == null) { allMovingNow = false; continue; }

            float speed = 0f;
            var rb = _cachedRBs[i];
            if (rb != null)
            {
                // Rigidbody velocity takes priority over the position delta.
                speed = rb.velocity.magnitude;
            }
            else
            {
                var prev = _prevPositions[i];
                var delta = (t.position - prev).magnitude;
                // Example: 0.001 m in 0.02 s gives 0.05 m/s, which is above the default threshold
                // of 0.02; the 1e-6 floor keeps the division away from zero.
                speed = delta / Mathf.Max(dt, 1e-6f);
            }

            bool movingThis = speed >= movementSpeedThreshold;
            anyMovingNow |= movingThis;
            allMovingNow &= movingThis;

            if (enableDebugLogs && verboseOncePerFrame)
            {
                Debug.Log($"[MovementDrivenGaugeRiser:{debugId}] watch[{i}] speed={speed:0.000}, moving={movingThis}");
            }

            // In any-mode the loop stops at the first moving object, so later objects are neither
            // checked nor logged.
            if (anyMovingSuffices && anyMovingNow) return true;
        }

        return anyMovingSuffices ? anyMovingNow : allMovingNow;
    }

    void EnsureCaches()
    {
        int n = watchedObjects != null ? watchedObjects.Length : 0;

        // Reallocating resets the initialized flag, because the new array holds no real positions
        // yet.
        if (_prevPositions == null || _prevPositions.Length != n)
        {
            _prevPositions = n > 0 ? new Vector3[n] : Array.Empty<Vector3>();
            _firstFramePositionsInitialized = false;
        }

        if (_cachedRBs == null || _cachedRBs.Length != n)
        {
            _cachedRBs = n > 0 ? new Rigidbody[n] : Array.Empty<Rigidbody>();
            for (int i = 0; i < n; i++)
            {
                var t = watchedObjects[i];
                // Uses Unity's overloaded bool test, so destroyed transforms count as missing.
                _cachedRBs[i] = t ? t.GetComponent<Rigidbody>() : null;
            }
        }
    }

    void CachePositionsImmediate(bool forceInitFlag)
    {
        int n = watchedObjects != null ? watchedObjects.Length : 0;
        for (int i = 0; i < n; i++)
        {
            var t = watchedObjects[i];
            // Missing transforms store Vector3.zero, and IsMoving's null check then skips them.
            _prevPositions[i] = t ? t.position : Vector3.zero;
        }
        if (forceInitFlag)
        {
            // Update passes false, so only OnEnable and IsMoving's baseline path mark the cache as
            // initialized.
            _firstFramePositionsInitialized = true;
        }
    }
    #endregion
    #region 入力ハンドラ

    /// <summary>
    /// Only arms; a performed value below actionThreshold leaves _armed unchanged.
    /// </summary>
    void OnActionPerformed(InputAction.CallbackContext ctx)
    {
        float v = ctx.ReadValue<float>();
        bool press = v >= actionThreshold;
        if (press) _armed = true;
        if (enableDebugLogs)
        {
            Debug.Log($"[MovementDrivenGaugeRiser:{debugId}] performed value={v:0.###} armed={_armed}");
        }
    }

    void OnActionCanceled(InputAction.CallbackContext ctx)
    {
        _armed = false;
        if (enableDebugLogs)
        {
            Debug.Log($"[MovementDrivenGaugeRiser:{debugId}] canceled armed={_armed}");
        }
    }

    #endregion
    public void SetSensitivityOnly(bool on)
    {
        sensitivityOnly = on;
    }


    #region 簡易公開メソッド
    public void SetRiseSpeedSensitivity(float perSec)
    {
        risePerSecondSensitivity = perSec;
    }
    public void SetRiseSpeedAwakening(float perSec)
    {
        risePerSecondAwakening = perSec;
    }
    public void SetMovementThreshold(float mps)
    {
        // Negative values are clamped to zero, and at zero every non-null watched object counts as
        // moving, because speed is never negative.
        movementSpeedThreshold = Mathf.Max(0f, mps);
    }
    public void SetDebugLogs(bool on)
    {
        enableDebugLogs = on;
    }
    public void SetVerboseOncePerFrame(bool on)
    {
        verboseOncePerFrame = on;
    }
    public void SetDebugId(string id)
    {
        debugId = id;
    }

    // ---- 同時発火スケーリング（JalvevelTarget共有） ----
    public void SetConcurrentScaling(bool on)
    {
        enableConcurrentScaling = on;
    }
    public void SetConcurrentMultiplier(float m)
    {
        // Clamped at zero here, and LateUpdate clamps again when it chooses the multiplier.
        concurrentMultiplier = Mathf.Max(0f, m);
    }
    public void SetMultiplyOnlyWhenTwoOrMore(bool on)
    {
        multiplyOnlyWhenTwoOrMore = on;
    }

    public void SetRiserEnabled(bool on)
    {
        isRiserEnabled = on;
    }
    public void SetRequireAction(bool on)
    {
        requireAction = on;
    }
    #endregion


    #region よく使う設定

    [Header("基本設定")]
    public bool isRiserEnabled = true;          // 有効/無効切替
    [Tooltip("アクション入力を必須とするか。falseの場合、動かすだけで上昇します")]
    public bool requireAction = true;          // アクション要否
    [Range(0f, 1f)]
    [Tooltip("アクション値がこの閾値以上で有効とみなします")]
    public float actionThreshold = 0.5f;       // アクション閾値
    [Tooltip("true: 押している間のみ有効化。false: 値を毎フレーム閾値で判定")]
    public bool holdToEnable = true;           // 押下ホールドモード

    [Header("監視対象オブジェクト（動作判定）")]
    [Tooltip("動作状態を監視する Transform を指定してください。Rigidbody があれば velocity を優先")]
    public Transform[] watchedObjects = Array.Empty<Transform>();
    [Tooltip("動いているとみなす速度のしきい値 (m/s)")]
    public float movementSpeedThreshold = 0.02f; // 動作判定の閾値
    [Tooltip("どれか1つが動いていれば上昇（falseなら全てが動いている必要あり）")]
    public bool anyMovingSuffices = true;        // どれか1つでOK

    [Header("ゲージ上昇量（秒あたり）")]
    public float risePerSecondSensitivity = 10f;   // 感度： /秒
    public float risePerSecondAwakening = 6f;   // 覚醒： /秒
    [Header("同時発火スケーリング")]
    [Tooltip("同じ JalvevelTarget に対して複数コンポーネントが同一フレームで加算する場合、合算値に倍率を掛けます")]
    public bool enableConcurrentScaling = true;
    /// <summary>
    /// For a shared target, only the flushing component's values of these scaling fields take
    /// effect in a given frame.
    /// </summary>
    [Tooltip("同時発火時に合算値へ掛ける倍率（例: 0.5 で50%）")]
    public float concurrentMultiplier = 0.5f;
    [Tooltip("2つ以上のコンポーネントが同時に発火した時のみ倍率適用（1つだけなら1.0扱い）")]
    public bool multiplyOnlyWhenTwoOrMore = true;

    [Tooltip("このコンポーネント識別用ID（同一GameObjectに複数付けた時の切り分け用）")]
    public string debugId = "Riser";
    #endregion

}
