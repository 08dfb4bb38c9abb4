/*
 * Raises values in a JalvevelGaugeSystem for as long as at least one qualifying object touches a
 * watched Rigidbody. A private CollisionProxy on the Rigidbody's GameObject forwards collision
 * enter and exit here. Each event is filtered by layer mask and tag, then recorded or removed by
 * instance ID in a fixed 64-slot table; the first recorded contact switches the state on and
 * removing the last switches it off. While on, Tick runs in the selected phase and adds each
 * enabled per-second rate times the frame time to the gauge. StartRise, StopRise and ToggleRise
 * set the state by hand.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 接触（Collision）だけで ON/OFF 判定する 自動ライザー
/// - 監視対象：指定 Rigidbody（なければ親から自動取得）
/// - 接触判定：指定タグ配列に一致し、かつ レイヤーマスクに適合する Collision Enter/Exit
/// - 実行フェーズ：Update/LateUpdate/FixedUpdate から選択可能（負荷と整合性のバランス）
/// - OFF原則に近いアプリ向け：常時 Update を避け、必要時のみ回す
/// </summary>
[AddComponentMenu("Jalvevel/Tag Contact Gauge Auto Riser (Collision Only)")]
public class TagContactGaugeAutoRiser : MonoBehaviour
{
    // =========================================================
    // インスペクタ設定
    // =========================================================
    [Header("🎛 接続先（必須）")]
    public JalvevelGaugeSystem gaugeSystem;

    [Header("🧲 監視するRigidbody（任意）")]
    [Tooltip("ここに指定しない場合は、親階層から最初に見つかったRigidbodyを自動取得します")]
    public Rigidbody watchBody;

    [Header("🎯 反応する相手（タグ/レイヤー）")]
    [Tooltip("空ならタグ制限なし（すべて許可）")]
    public string[] targetTags = new string[0];

    [Tooltip("0ならレイヤー制限なし（すべて許可）")]
    public LayerMask targetLayers; // 0 の場合は全許可

    [Header("📈 増加対象と速度（秒あたり）")]
    public bool affectSensitivity = true;
    public float sensitivityRisePerSecond = 1.0f;

    public bool affectAwakening = false;
    public float awakeningRisePerSecond = 1.0f;

    [Header("🕒 実行フェーズ（負荷/安定性重視で選択）")]
    public TickPhase tickPhase = TickPhase.Update;

    public enum TickPhase { Update, LateUpdate, FixedUpdate }

    [Header("🔧 状態イベント（任意配線）")]
    public UnityEvent onTurnOn;   // OFF→ON に“遷移した瞬間”だけ
    public UnityEvent onTurnOff;  // ON→OFF に“遷移した瞬間”だけ

    [Header("🐞 デバッグ")]
    [Tooltip("ON/OFFや警告など最小限のログ")]
    public bool enableDebugLogs = false;
    [Tooltip("無視理由など詳細バックログ")]
    public bool enableVerboseBacklog = false;

    [Tooltip("現在ONか（編集不可）")]
    [SerializeField] private bool _isOn = false;

    // ---- マルチ接触管理（ID配列） ----
    private const int MaxContacts = 64;
    [SerializeField] private int _contactCount = 0;         // インスペクタで見やすいカウント保持
    /// <summary>
    /// Instance IDs of current contacts. A value of -1 marks a free slot, which is why -1 is never
    /// stored as an ID.
    /// </summary>
    private int[] _contactIds = new int[MaxContacts];
    private CollisionProxy _proxy;                           // Collision転送用
    private bool _startedLogged = false;

    // =========================================================
    // ライフサイクル
    // =========================================================
    void Awake()
    {
        // Rigidbody の解決
        if (watchBody == null)
        {
            watchBody = GetComponentInParent<Rigidbody>();
            if (watchBody == null && enableDebugLogs)
                Debug.LogWarning("[TagContactGaugeAutoRiser] 監視用Rigidbodyが見つかりません。衝突を受け取りません。", this);
        }

        if (watchBody != null)
        {
            // Unity sends collision callbacks to scripts on the Rigidbody's GameObject, so a proxy
            // placed there relays them to this component even when it sits on a child.
            var go = watchBody.gameObject;
            // An existing proxy on the body is reused rather than duplicated, and Initialize
            // points it at this instance.
            _proxy = go.GetComponent<CollisionProxy>();
            if (_proxy == null) _proxy = go.AddComponent<CollisionProxy>();
            _proxy.Initialize(this);
        }

        // スロットを初期化
        for (int i = 0; i < MaxContacts; i++) _contactIds[i] = -1;
    }

    void OnEnable()
    {
        if (enableDebugLogs && !_startedLogged)
        {
            Debug.Log("[TagContactGaugeAutoRiser] ENABLED", this);
            _startedLogged = true;
        }
    }

    /// <summary>
    /// Resets to off and empties every slot without invoking onTurnOff. Because the Notify methods
    /// ignore events while disabled, an object still touching at re-enable is not counted until it
    /// exits and enters again.
    /// </summary>
    void OnDisable()
    {
        // 切替時は原則OFF原則へ
        _isOn = false;
        _contactCount = 0;
        for (int i = 0; i < MaxContacts; i++) _contactIds[i] = -1;
        if (enableDebugLogs && _startedLogged) Debug.Log("[TagContactGaugeAutoRiser] DISABLED", this);
        _startedLogged = false;
    }

    void Update()
    {
        if (tickPhase == TickPhase.Update) Tick(Time.deltaTime);
    }

    void LateUpdate()
    {
        if (tickPhase == TickPhase.LateUpdate) Tick(Time.deltaTime);
    }

    /// <summary>
    /// Only the method matching tickPhase calls Tick. FixedUpdate passes the fixed step, so the
    /// rise per second matches the other phases: at rate 1.0 and a 0.02 s step, each call adds
    /// 0.02, totalling 1.0 over fifty steps.
    /// </summary>
    void FixedUpdate()
    {
        if (tickPhase == TickPhase.FixedUpdate) Tick(Time.fixedDeltaTime);
    }

    // =========================================================
    // 本体：実行
    // =========================================================
    private void Tick(float dt)
    {
        if (!enabled) return;
        if (!_isOn) return; // OFF原則：常時実行しない

        if (gaugeSystem == null)
        {
            if (enableVerboseBacklog) Debug.LogWarning("[TagContactGaugeAutoRiser] gaugeSystem==null", this);
            return;
        }

        if (dt <= 0f) return;

        // A rate that is zero or negative counts as off, so this component only ever adds to the
        // gauge.
        float sPer = (affectSensitivity && sensitivityRisePerSecond > 0f) ? sensitivityRisePerSecond : 0f;
        float aPer = (affectAwakening  && awakeningRisePerSecond   > 0f) ? awakeningRisePerSecond   : 0f;

        if (sPer > 0f) gaugeSystem.AddSensitivity(sPer * dt);

        if (aPer > 0f) gaugeSystem.AddAwakening(aPer * dt);
    }

    // =========================================================
    // Collision 受け口（外部から）
    // =========================================================
    internal void NotifyCollisionEnter(GameObject otherGO)
    {
        if (!enabled) return;

        // Layer is tested before tag. An object rejected by either is never recorded, so its later
        // exit finds no slot and is ignored.
        if (!PassesLayerFilter(otherGO.layer))
        {
            if (enableVerboseBacklog) Debug.Log($"[TagContactGaugeAutoRiser] 無視: レイヤー不一致 layer={otherGO.layer}", this);
            return;
        }
        if (!PassesTagFilter(otherGO))
        {
            if (enableVerboseBacklog) Debug.Log($"[TagContactGaugeAutoRiser] 無視: タグ不一致 tag={otherGO.tag}", this);
            return;
        }

        int id = otherGO.GetInstanceID();
        // AddContactId returns false for an ID it already holds, so repeated enters from the same
        // GameObject count once.
        if (AddContactId(id))
        {
            _contactCount++;
            // If StartRise already switched the state on, a new contact only raises the count and
            // onTurnOn does not fire again.
            if (!_isOn)
            {
                _isOn = true;
                if (enableDebugLogs) Debug.Log($"[TagContactGaugeAutoRiser] ON (contacts={_contactCount})", this);
                onTurnOn?.Invoke();
            }
        }
        else
        {
            if (enableVerboseBacklog) Debug.Log($"[TagContactGaugeAutoRiser] 既に接触中 id={id}", this);
        }
    }

    internal void NotifyCollisionExit(GameObject otherGO)
    {
        if (!enabled) return;

        // A destroyed object still keeps its instance ID, so its slot is freed; only a missing
        // reference maps to -1, which is never stored.
        int id = !ReferenceEquals(otherGO, null) ? otherGO.GetInstanceID() : -1;
        if (RemoveContactId(id))
        {
            if (_contactCount > 0) _contactCount--;
            // The state goes off when the count reaches zero, even if StartRise switched it on
            // before the contact arrived.
            if (_contactCount <= 0)
            {
                _contactCount = 0;
                if (_isOn)
                {
                    _isOn = false;
                    if (enableDebugLogs) Debug.Log("[TagContactGaugeAutoRiser] OFF", this);
                    onTurnOff?.Invoke();
                }
            }
        }
        else
        {
            if (enableVerboseBacklog) Debug.Log($"[TagContactGaugeAutoRiser] EXIT無視: 未登録 id={id}", this);
        }
    }

    // =========================================================
    // 外部コントロール（任意）
    // =========================================================
    public void StartRise()
    {
        if (!enabled) enabled = true;
        if (!_isOn)
        {
            _isOn = true;
            if (enableDebugLogs) Debug.Log("[TagContactGaugeAutoRiser] MANUAL ON", this);
            onTurnOn?.Invoke();
        }
    }

    /// <summary>
    /// Recorded contacts are kept, so a later distinct contact turns the state back on, and exits
    /// of the kept contacts still lower the count.
    /// </summary>
    public void StopRise()
    {
        if (_isOn)
        {
            _isOn = false;
            if (enableDebugLogs) Debug.Log("[TagContactGaugeAutoRiser] MANUAL OFF", this);
            onTurnOff?.Invoke();
        }
    }

    public void ToggleRise()
    {
        if (_isOn) StopRise();
        else StartRise();
    }

    // =========================================================
    // フィルタ/ID管理
    // =========================================================
    private bool PassesLayerFilter(int layer)
    {
        // The mask converts to its int value, and 0 means no filter. Otherwise a layer passes only
        // if its bit is set: layer 8, for example, gives bit 256.
        if (targetLayers == 0) return true; // 制限なし
        int bit = 1 << layer;
        return (targetLayers.value & bit) != 0;
    }

    private bool PassesTagFilter(GameObject go)
    {
        if (targetTags == null || targetTags.Length == 0) return true; // 制限なし
        for (int i = 0; i < targetTags.Length; i++)
        {
            string t = targetTags[i];
            // Null or empty entries are skipped, so an array holding only empty strings rejects
            // every object, whereas an empty array accepts all.
            if (string.IsNullOrEmpty(t)) continue;
            if (go.CompareTag(t)) return true;
        }
        return false;
    }

    private bool AddContactId(int id)
    {
        // Returns true only when the ID is stored; duplicates and -1 return false. A new ID takes
        // the first empty slot. With all 64 slots taken, the last slot is overwritten and true is
        // still returned, so the caller counts it as new.
        if (id == -1) return false;
        // 既存重複回避
        for (int i = 0; i < MaxContacts; i++)
        {
            if (_contactIds[i] == id) return false;
        }
        // 空スロットに格納
        for (int i = 0; i < MaxContacts; i++)
        {
            if (_contactIds[i] == -1)
            {
                _contactIds[i] = id;
                return true;
            }
        }
        // 満杯フォールバック：末尾上書き
        _contactIds[MaxContacts - 1] = id;
        if (enableVerboseBacklog) Debug.LogWarning("[TagContactGaugeAutoRiser] 接触管理スロット満杯。末尾上書き。MaxContactsの拡張推奨。", this);
        return true;
    }

    /// <summary>
    /// Frees the first slot holding the ID. Returns false for -1 or an ID never recorded, which the
    /// caller logs and otherwise ignores.
    /// </summary>
    private bool RemoveContactId(int id)
    {
        if (id == -1) return false;
        for (int i = 0; i < MaxContacts; i++)
        {
            if (_contactIds[i] == id)
            {
                _contactIds[i] = -1;
                return true;
            }
        }
        return false;
    }

    // =========================================================
    // 内部：コールバック転送プロキシ
    // =========================================================
    private sealed class CollisionProxy : MonoBehaviour
    {
        private TagContactGaugeAutoRiser _parent;
        public void Initialize(TagContactGaugeAutoRiser parent) { _parent = parent; }

        private void OnCollisionEnter(Collision collision)
        {
            // The _parent == null check uses Unity's equality, so a proxy left on the body after
            // this riser is destroyed drops events instead of calling into it.
            if (_parent == null || collision == null) return;
            _parent.NotifyCollisionEnter(collision.gameObject);
        }

        private void OnCollisionExit(Collision collision)
        {
            if (_parent == null || collision == null) return;
            _parent.NotifyCollisionExit(collision.gameObject);
        }
    }
}
