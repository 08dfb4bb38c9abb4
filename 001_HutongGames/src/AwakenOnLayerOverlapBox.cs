/*
 * Detects colliders inside an oriented box on each physics step and pushes awaken points into a
 * BrushLevelCoordinator3Way through AddAwakenDirect. The box comes either from a referenced
 * BoxCollider plus padding or from a manual offset and half extents on a center transform.
 * FixedUpdate rebuilds the current contact set and compares it with the previous one. Until the
 * component is armed it only records contacts. Once armed, it adds a one-shot Enter amount for a
 * newly touching collider, gated by a lock and a cooldown, and a Stay amount scaled by elapsed
 * time, with throttled tick events. OnEnable resets the sets and timers that carry state between
 * queries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class AwakenOnLayerOverlapBox : MonoBehaviour
{
    [Header("参照")]
    [SerializeField] private BrushLevelCoordinator3Way coordinator;

    [Header("参照 BoxCollider から検出ボックスを取得（任意）")]
    [Tooltip("ここに指定があれば、この BoxCollider の center/size/回転/スケールをそのまま使って検出。未指定なら下の手動設定を使用")]
    public BoxCollider sourceBoxCollider;

    [Tooltip("sourceBoxCollider のボックスを中心から各軸方向へ拡張する余白（m）")]
    public Vector3 extraPadding = Vector3.zero;

    [Header("手動ボックス（sourceBoxCollider 未指定のときに使用）")]
    [Tooltip("ボックス中心のローカルオフセット（m）")]
    public Vector3 centerOffset = Vector3.zero;

    [Tooltip("ボックスの Half Extents（片半径, m）")]
    public Vector3 boxHalfExtents = new Vector3(0.02f, 0.02f, 0.02f);

    [Tooltip("ワールドスケールを HalfExtents に掛ける")]
    public bool multiplyByLossyScale = true;

    [Tooltip("検出対象のレイヤー")]
    public LayerMask targetLayer = ~0;

    [Header("加算設定（0..100スケール）")]
    [Tooltip("接触開始時に一度だけ加算する量")]
    public float addOnEnter = 0f;

    [Tooltip("接触している間、毎秒加算する量")]
    public float addPerSecond = 0f;

    [Tooltip("滞在加算は接触数に関係なく1回だけ（OFFでヒット数に比例）")]
    public bool stayAffectsOnlyOnce = true;

    [Tooltip("武装する瞬間に“非接触”であることを要求（true推奨）")]
    public bool requireClearWhenArming = true;

    [Header("スタート遅延（誤検出防止）")]
    [Tooltip("起動直後、検出を有効化するまで待つ秒数")]
    [Min(0f)] public float startDetectDelay = 0f;

    [Header("Enterトリガー制御")]
    [Tooltip("同フレームに複数へ触れてもEnterは1つだけ（最も近い相手を採用）")]
    public bool singleEnterPerFrame = true;

    [Tooltip("Enter後、次のEnterを許可するまでのクールダウン(秒)。Enter発生と同時に開始")]
    [Min(0f)] public float addEnterCooldown = 0.2f;

    [Header("UnityEvents")]
    [Tooltip("addOnEnter の値が実際に加算された直後に発火")]
    public UnityEvent onAddOnEnter;

    /// <summary>
    /// A concrete non-generic subclass lets the float-carrying events be serialized and wired up in
    /// the inspector.
    /// </summary>
    [System.Serializable] public class FloatEvent : UnityEvent<float> { }
    public FloatEvent onAddOnEnterValue;

    [Tooltip("滞在イベント：最小間隔 & 覚醒Δしきい値を満たしたときに発火")]
    [Min(0.01f)] public float perSecondEventInterval = 0.1f;

    [Min(0f)] public float perSecondEventMinAwakenDelta = 0f;

    public UnityEvent onPerSecondTick;
    public FloatEvent onPerSecondTickValue;

    [Header("パフォーマンス")]
    [Tooltip("NonAllocバッファ。想定最大ヒット数に合わせて")]
    [Min(1)] public int maxColliders = 16;

    [Tooltip("検出の固定間隔(秒)。0=毎FixedUpdateで実行")]
    [Min(0f)] public float queryInterval = 0f;

    [Tooltip("バッファ満杯時にログ警告")]
    public bool warnWhenTruncated = true;

    [Header("デバッグ")]
    public bool enableDebugLog = false;
    public bool logEnter = true, logStay = false, logExit = true, logCooldown = true, logQuery = false;

    [Tooltip("保持するログ件数（最新から）")]
    [Min(1)] public int logHistoryLimit = 64;
    [SerializeField, TextArea(3, 12)] private string recentLogs;

    // ---------- 内部 ----------
    private readonly HashSet<Collider> _prev = new HashSet<Collider>();
    /// <summary>
    /// _prev holds the contacts from the last fully evaluated query, and _now is rebuilt on every
    /// query. A collider counts as a new Enter only when it is in _now but not in _prev.
    /// </summary>
    private readonly HashSet<Collider> _now  = new HashSet<Collider>();
    private readonly List<string> _logBuffer = new List<string>(64);

    /// <summary>
    /// The NonAlloc result buffer. Hits beyond its length are silently dropped, so maxColliders
    /// caps how many contacts can be seen.
    /// </summary>
    private Collider[] _hits;
    private float _queryTimer = 0f;
    /// <summary>
    /// Accumulates fixedDeltaTime across skipped steps and is reset after each evaluated query. It
    /// feeds cooldownStep when queryInterval is used.
    /// </summary>
    private float _dtSinceLastQuery = 0f;

    private bool  _armed = false;
    private float _armingTimer = 0f;
    /// <summary>
    /// Seconds left before another Enter may fire. It is counted down by cooldownStep, not by real
    /// time.
    /// </summary>
    private float _cooldownRemaining = 0f;

    /// <summary>
    /// Set by every Enter. It is cleared only once nothing is touching and the cooldown has reached
    /// zero, so a second Enter needs a full exit from the box.
    /// </summary>
    private bool  _enterLocked = false;

    private float _perSecondEventElapsed = 0f;
    /// <summary>
    /// A negative value is a sentinel meaning "take the current awaken value as the baseline" the
    /// next time Stay runs.
    /// </summary>
    private float _awakenAtLastPerSecondEvent = -1f;

    public Transform centerOverride;
    /// <summary>
    /// The center transform defaults to this object when no override is assigned.
    /// </summary>
    private Transform CenterT => centerOverride ? centerOverride : transform;

    void Awake()
    {
        // At least one slot is allocated, so OverlapBoxNonAlloc always has a buffer.
        _hits = new Collider[Mathf.Max(1, maxColliders)];
    }

    void OnValidate()
    {
        int want = Mathf.Max(1, maxColliders);
        // Rebuilds the buffer when maxColliders changes in the editor. Awake only sizes it once.
        if (_hits == null || _hits.Length != want) _hits = new Collider[want];
        if (logHistoryLimit < 1) logHistoryLimit = 1;

        extraPadding = new Vector3(
            Mathf.Max(0f, extraPadding.x),
            Mathf.Max(0f, extraPadding.y),
            Mathf.Max(0f, extraPadding.z)
        );

        if (perSecondEventInterval < 0.01f) perSecondEventInterval = 0.01f;
    }

    void OnEnable()
    {
        // The component is armed immediately only when there is no start delay and no clear
        // requirement. Otherwise FixedUpdate arms it later.
        _armed = (startDetectDelay <= 0f) && !requireClearWhenArming;
        _armingTimer = 0f;
        _queryTimer = 0f;
        _dtSinceLastQuery = 0f;

        _cooldownRemaining = 0f;
        _enterLocked = false;

        _perSecondEventElapsed = 0f;
        // The per-second event baseline starts at the coordinator's current value, or 0 when there
        // is no coordinator.
        _awakenAtLastPerSecondEvent = coordinator ? coordinator.GetCurrentAwaken100() : 0f;

        _prev.Clear();
        _now.Clear();
    }

    void Reset()
    {
        // When the component is added or reset in the editor, it picks up the first coordinator
        // found in the scene.
        if (!coordinator) coordinator = FindObjectOfType<BrushLevelCoordinator3Way>();
    }

    /// <summary>OverlapBox の中心・半径・回転／検出に使うトランスフォーム（方向基準）</summary>
    private void ComputeDetectionBox(out Vector3 center, out Vector3 half, out Quaternion rot, out Transform basis)
    {
        // With a source collider, its local center is transformed to world space and half its size
        // is scaled by lossyScale. For example, size (0.1,0.2,0.1) at scale 2 gives half extents
        // (0.1,0.2,0.1) before extraPadding is added.
        if (sourceBoxCollider)
        {
            var t = sourceBoxCollider.transform;
            basis = t;
            rot = t.rotation;
            center = t.TransformPoint(sourceBoxCollider.center);
            half = Vector3.Scale(sourceBoxCollider.size * 0.5f, t.lossyScale);
            // 指定余白を加算（各軸は非負に補正）
            half += extraPadding;
        }
        else
        {
            var t = CenterT;
            basis = t;
            rot = t.rotation;
            center = t.TransformPoint(centerOffset);
            // The manual half extents are multiplied by the world scale only when
            // multiplyByLossyScale is on.
            half = multiplyByLossyScale ? Vector3.Scale(boxHalfExtents, t.lossyScale) : boxHalfExtents;
        }

        // Abs keeps the half extents positive when a lossy scale is negative, because a mirrored
        // transform would otherwise produce negative extents.
        half = new Vector3(
            Mathf.Max(0f, Mathf.Abs(half.x)),
            Mathf.Max(0f, Mathf.Abs(half.y)),
            Mathf.Max(0f, Mathf.Abs(half.z))
        );
    }

    void FixedUpdate()
    {
        // Without a coordinator nothing runs, not even the arming countdown.
        if (!coordinator) return;

        _dtSinceLastQuery += Time.fixedDeltaTime;

        // クエリ間隔
        if (queryInterval > 0f)
        {
            // The timer counts down by fixedDeltaTime and the query runs when it reaches zero or
            // below. With an interval of 0.1 and a step of 0.02, the query runs roughly every
            // fifth physics step.
            _queryTimer -= Time.fixedDeltaTime;
            if (_queryTimer > 0f) return;
            _queryTimer = queryInterval;
        }

        // Box
        ComputeDetectionBox(out var center, out var half, out var rot, out var basis);

        // OverlapBox
        int count = Physics.OverlapBoxNonAlloc(center, half, _hits, rot, targetLayer);

        if (enableDebugLog && logQuery)
        {
            Log($"Query hits={count}, center={center}, half={half}, rotEuler={rot.eulerAngles}");
            // The truncation warning is emitted only when query logging is also enabled. A full
            // buffer means some overlaps may be missing.
            if (warnWhenTruncated && count >= _hits.Length)
                Log("WARNING: hits are truncated by buffer size.");
        }

        // 現在セット（自分自身を除外）
        _now.Clear();
        for (int i = 0; i < count; i++)
        {
            var c = _hits[i];
            if (!c) continue;
            // Only the collider on the basis transform is skipped, meaning the source
            // BoxCollider's transform or the center transform. Colliders on other children still
            // count.
            if (c.transform == basis) continue; // 自身除外
            _now.Add(c);
        }

        bool touching = (_now.Count > 0);

        // ---------- 武装前 ----------
        if (!_armed)
        {
            // The arming timer advances only on evaluated queries, by one fixedDeltaTime each.
            // With a queryInterval set, the real wait is therefore longer than startDetectDelay.
            _armingTimer += Time.fixedDeltaTime;
            bool timeReady  = (_armingTimer >= Mathf.Max(0f, startDetectDelay));
            bool clearReady = (!requireClearWhenArming) || !touching;

            if (timeReady && clearReady)
            {
                _armed = true;
                if (enableDebugLog) Log("ARMED: detection enabled.");
            }

            // While unarmed, contacts are copied into _prev so anything already overlapping at
            // arming time is not treated as an Enter.
            _prev.Clear();
            foreach (var c in _now) _prev.Add(c);
            _dtSinceLastQuery = 0f;

            _perSecondEventElapsed = 0f;
            // The Stay event baseline keeps tracking the coordinator until arming, so the first
            // tick measures only gains made after arming.
            _awakenAtLastPerSecondEvent = coordinator ? coordinator.GetCurrentAwaken100() : 0f;
            return;
        }


        // ---------- Exit ログ ----------
        if (enableDebugLog && logExit)
        {
            // Exits are detected only for logging; no points are removed on exit.
            foreach (var c in _prev)
                if (!_now.Contains(c))
                    Log($"Exit: {c.name}");
        }

        // ---------- クールダウン進行 ----------
        float cooldownStep = (queryInterval > 0f)
            ? Mathf.Max(queryInterval, _dtSinceLastQuery)
            : Time.fixedDeltaTime;

        // cooldownStep is the time this query stands for: fixedDeltaTime without an interval,
        // otherwise the larger of queryInterval and the accumulated time. For example, an interval
        // of 0.1 with 0.1 accumulated gives 0.1.
        if (_cooldownRemaining > 0f)
        {
            _cooldownRemaining -= cooldownStep;
            if (_cooldownRemaining <= 0f)
            {
                _cooldownRemaining = 0f;
                if (enableDebugLog && logCooldown) Log("Cooldown elapsed (timer=0). Waiting for full exit to unlock...");
            }
        }

        // ---------- Enterロック解除 ----------
        if (_enterLocked && !touching && _cooldownRemaining <= 0f)
        {
            // Unlocking needs both an empty box and an expired cooldown, in the same query.
            _enterLocked = false;
            if (enableDebugLog && logCooldown) Log("Enter UNLOCKED (full exit + cooldown OK).");
        }

        // ---------- Enter（1回）: 前回に無かった新規接触のみ対象
        //   ロック中・クールダウン中はスキップ
        // ----------
        if (addOnEnter > 0f && !_enterLocked && _cooldownRemaining <= 0f)
        {
            // At most one Enter is applied per query, and only while addOnEnter is positive, the
            // lock is open and the cooldown is zero.
            Collider oneCollider = null;
            if (singleEnterPerFrame)
            {
                // Picks the new collider whose closest point is nearest the box center, comparing
                // squared distances to avoid square roots.
                float best = float.PositiveInfinity;
                foreach (var c in _now)
                {
                    if (_prev.Contains(c)) continue;
                    float d2 = (c.ClosestPoint(center) - center).sqrMagnitude;
    
                    if (d2 < best) { best = d2; oneCollider = c; }
                }
            }
            else
            {
                // Otherwise the first new collider in HashSet enumeration order is taken, which
                // has no defined spatial meaning.
                foreach (var c in _now) 
                { 
                    if (_prev.Contains(c)) continue;
                    oneCollider = c; 
                    break; 
                } 
            }
    
            if (oneCollider)
            {
                ApplyDelta(addOnEnter);
                onAddOnEnter?.Invoke();
                onAddOnEnterValue?.Invoke(addOnEnter);
    
                // The cooldown starts in the same query as the Enter. With a zero cooldown, only
                // the lock prevents repeats.
                if (addEnterCooldown > 0f)
                {
                    _cooldownRemaining = addEnterCooldown;
                    if (enableDebugLog && logCooldown) Log($"Cooldown START: {_cooldownRemaining:0.###}s");
                }
    
                _enterLocked = true;
                if (enableDebugLog && logEnter) Log($"Enter +{addOnEnter:0.###} by {oneCollider.name} (touching={_now.Count})");
            }
        }

        // ---------- Stay（1回 or 接触数×）, 毎インターバルの“実Δ100スケール”を調整 ----------
        if (addPerSecond > 0f)
        {
            // With stayAffectsOnlyOnce off, the amount scales with the contact count. For example,
            // addPerSecond 10, step 0.02 and 3 contacts gives 10×0.02×3 = 0.6.
            int stayScale = stayAffectsOnlyOnce ? (touching ? 1 : 0) : _now.Count;
            if (stayScale > 0)
            {
                float deltaStay = addPerSecond * cooldownStep * stayScale;
                ApplyDelta(deltaStay);
    
                if (enableDebugLog && logStay)
                    Log($"Stay +{deltaStay:0.###} (scale={stayScale}, count={_now.Count})");
    
                _perSecondEventElapsed += cooldownStep;

                // The value is read after ApplyDelta, so the tick reports the change the
                // coordinator reports rather than the sum that was sent.
                float current100 = coordinator.GetCurrentAwaken100();
                if (_awakenAtLastPerSecondEvent < 0f) _awakenAtLastPerSecondEvent = current100;

                // Decreases made elsewhere are clipped to zero so they do not count as negative
                // progress.
                float actualDeltaSinceLast = Mathf.Max(0f, current100 - _awakenAtLastPerSecondEvent);

                // Both conditions must hold. With an interval of 0.1 and a minimum delta of 0.5, a
                // tick waits until at least 0.1 s of contact and a rise of 0.5 since the last
                // tick.
                if (_perSecondEventElapsed >= perSecondEventInterval &&
                    actualDeltaSinceLast >= perSecondEventMinAwakenDelta)
                {
                    onPerSecondTick?.Invoke();
                    onPerSecondTickValue?.Invoke(actualDeltaSinceLast);

                    _perSecondEventElapsed = 0f;
                    _awakenAtLastPerSecondEvent = current100;

                    if (enableDebugLog && logStay)
                        Log($"PerSecondTick fired (dt>={perSecondEventInterval:0.###}, ΔA>={perSecondEventMinAwakenDelta:0.###}, actualΔ={actualDeltaSinceLast:0.###})");
                }
            }
            else
            {
                // When no contact is present, the tick timer and baseline restart, so a later stay
                // begins a fresh interval.
                _perSecondEventElapsed = 0f;
                _awakenAtLastPerSecondEvent = coordinator.GetCurrentAwaken100();
            }
        }

        // ---------- 前回集合を更新 ----------
        _prev.Clear();
        // The previous set is updated only on armed queries; the unarmed branch copies it
        // separately before returning.
        foreach (var c in _now) _prev.Add(c);
        _dtSinceLastQuery = 0f;
    }

    // ---------- Apply ----------
    private void ApplyDelta(float delta)
    {
        coordinator.AddAwakenDirect(delta);
    }

    // ---------- ログ ----------
    private void Log(string message)
    {
        // Keeps only the newest logHistoryLimit lines and mirrors them into recentLogs so they are
        // visible in the inspector.
        string line = $"[{Time.time:0.000}] {message}";
        _logBuffer.Add(line);
        if (_logBuffer.Count > logHistoryLimit)
            _logBuffer.RemoveRange(0, _logBuffer.Count - logHistoryLimit);

        recentLogs = string.Join("\n", _logBuffer);
        Debug.Log($"[AwakenOverlapBox] {line}", this);
    }
}
