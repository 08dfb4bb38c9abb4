/*
 * Adds sensitivity and awakening to every non-null gauge target each frame while at least one
 * allowed collider is inside a trigger volume. Awake takes the assigned trigger collider or this
 * object's own, forces it into trigger mode, and attaches a nested forwarder that relays the
 * physics enter and exit callbacks into HandleEnter and HandleExit. Those handlers match the other
 * collider by reference, keep one inside flag per allowed slot, and maintain insideCount. The
 * first entry switches isActive on and the last exit switches it off, firing events and resetting
 * the analog band targets. OnDisable clears all of this state.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

[AddComponentMenu("Jalvevel/Trigger/Jalvevel Trigger Gradual Adder Multi")]
public class JalvevelTriggerGradualAdderMulti : MonoBehaviour
{
    // =========================
    // 外部参照（Inspectorで設定）
    // =========================
    [Header("加算先（複数可 / 必須いずれか1つ以上推奨）")]
    [Tooltip("滞在中に毎秒加算する JalvevelGaugeSystem 群。nullは無視。")]
    public JalvevelGaugeSystem[] jalvevelTargets; // ★複数対応

    /// <summary>
    /// The collider may sit on a different GameObject; the forwarder is added to whichever object
    /// owns the collider that is finally used.
    /// </summary>
    [Header("トリガー用コライダー（任意のGameObject可）")]
    [Tooltip("ここに設定された Collider をトリガーとして使用。未設定なら同じGameObject上のColliderを使用。")]
    public Collider triggerCollider;

    /// <summary>
    /// A collider counts only if it is the same object as an entry here; another collider on the
    /// same character is ignored.
    /// </summary>
    [Header("反応する『ターゲットコライダー』群（これ以外は無視）")]
    [Tooltip("配列内の Collider と参照一致した相手にのみ反応します。")]
    public Collider[] allowedTargetColliders;

    // =========================
    // パラメータ（Inspectorで調整）
    // =========================
    [Header("加算レート（単位/秒）")]
    [Tooltip("トリガー内滞在中、1秒あたりの感度加算量")]
    public float sensitivityPerSecond = 10f;

    [Tooltip("トリガー内滞在中、1秒あたりの覚醒加算量")]
    public float awakeningPerSecond = 5f;

    [Header("AnalogBand 連携（複数可 / 任意）")]
    [Tooltip("最後のExitやDisable時に ResetAllStates() を呼ぶ対象群。未設定でも可。")]
    public AnalogBandInputSystem_Simple[] analogBandResets;

    [Header("デバッグ（Inspector表示のみ）")]
    [Tooltip("必要時のみON。ログは最小限。初期OFF推奨。")]
    public bool enableDebugLogs = false;

    // =========================
    // ランタイム管理（Inspector表示のみ）
    // =========================
    [SerializeField, Tooltip("現在『許可ターゲット』がトリガー内にいる数（ランタイム確認用）")]
    private int insideCount = 0; // 現在トリガー内にいる（許可された）ターゲット数

    [SerializeField, Tooltip("現在、加算がアクティブか（ランタイム確認用）")]
    private bool isActive = false; // ONのときTrue（外部からOFFされるとFalse）

    [SerializeField, Tooltip("最後にEnter/Exitしたターゲット名の簡易ログ（ランタイム確認用）")]
    private string lastEventTargetName = "(none)";

    // 各 allowedTargetColliders[i] の滞在状態（Enter/Exit再発火抑止）
    private bool[] _insideFlags;                      // allowedTargetColliders と同じ長さ

    // フォワーダ（トリガー検出用の小粒コンポーネント）
    private TriggerForwarder _forwarder;              // 実行時に追加

    // クラス定数（ログPrefixなど）
    private const string LOG_TAG = "[JalvevelTriggerGradualAdderMulti] ";

    // =========================
    // UnityEvent（イメージ参照）
    // =========================
    [Header("イベント（外部からも発火可）")]
    [Tooltip("最初のターゲットが入り、加算状態になったとき")]
    public UnityEvent onBeginActive;

    [Tooltip("最後のターゲットが出て、加算状態が終わったとき")]
    public UnityEvent onEndActive;

    [Tooltip("許可ターゲットが入った瞬間（Colliderを引数で渡します）")]
    public ColliderEvent onTargetEnter;

    [Tooltip("許可ターゲットが出た瞬間（Colliderを引数で渡します）")]
    public ColliderEvent onTargetExit;

    [Tooltip("滞在数が変化したとき（現在値を通知）")]
    public IntEvent onInsideCountChanged;

    [Tooltip("アクティブになった/終わった対象名（最終イベントの名前を通知）")]
    public StringEvent onLastEventNameChanged;

    // =========================
    // UnityEvent 型定義
    // =========================
    [Serializable] public class ColliderEvent : UnityEvent<Collider> { }
    [Serializable] public class IntEvent : UnityEvent<int> { }
    [Serializable] public class StringEvent : UnityEvent<string> { }

    // =========================
    // Unityライフサイクル
    // =========================
    private void Awake()
    {
        // allowedTargetColliders の監視状態配列を用意
        int len = (allowedTargetColliders != null) ? allowedTargetColliders.Length : 0;
        // The array is sized once here to match allowedTargetColliders. When it is null,
        // IndexOfAllowed returns -1 for every collider, so nothing ever activates.
        _insideFlags = (len > 0) ? new bool[len] : null;

        // 自身がColliderを持たなくても動くように、外部のtriggerColliderにバインド
        Collider col = triggerCollider;
        // If neither an assigned nor a local collider exists, no forwarder is created and the
        // component never receives enter or exit events.
        if (col == null)
        {
            col = GetComponent<Collider>(); // フォールバック
        }
        if (col != null)
        {
            // Trigger mode is needed because the forwarder listens only for trigger callbacks, not
            // collision callbacks.
            if (col.isTrigger == false) col.isTrigger = true;

            // An existing forwarder is reused rather than stacked. Setup then rebinds it, so when
            // several adders share one collider, only the last one set up receives events.
            _forwarder = col.gameObject.GetComponent<TriggerForwarder>();
            if (_forwarder == null)
            {
                _forwarder = col.gameObject.AddComponent<TriggerForwarder>();
            }
            _forwarder.Setup(this);
        }
    }

    private void OnEnable()
    {
        Logf("Enable");
    }

    private void OnDisable()
    {
        // This captures the state before clearing it, so onEndActive and the resets fire only if
        // adding was actually running.
        bool wasActive = isActive;

        isActive = false;
        // Counts restart from zero. A target still overlapping after re-enable is counted again
        // only when a fresh Enter reaches HandleEnter.
        insideCount = 0;

        if (_insideFlags != null)
        {
            for (int i = 0; i < _insideFlags.Length; i++)
                _insideFlags[i] = false;
        }

        if (wasActive)
        {
            if (onEndActive != null) onEndActive.Invoke();
            CallAnalogBandResets();
            Logf("Disable -> force end active");
        }
    }

    private void Update()
    {
        if (isActive == false) return;

        float dt = Time.deltaTime;
        // A zero delta time, such as a frame with time scale 0, adds nothing.
        if (dt <= 0f) return;

        // 毎フレーム加算量
        float addSens = sensitivityPerSecond * dt;
        // For example, at 10 and 5 per second with dt = 0.02, each frame adds 0.2 sensitivity and
        // 0.1 awakening, which totals 10 and 5 over one second.
        float addAwa = awakeningPerSecond * dt;

        // すべての加算先に加算
        if (jalvevelTargets != null)
        {
            for (int t = 0; t < jalvevelTargets.Length; t++)
            {
                var sys = jalvevelTargets[t];
                if (sys == null) continue;

                // A rate of exactly 0 skips the call. Negative rates are still passed through,
                // which subtracts from the gauge.
                if (addSens != 0f) sys.AddSensitivity(addSens);
                if (addAwa != 0f) sys.AddAwakening(addAwa);
            }
        }
    }

    // =========================
    // トリガー入退場のハンドラ（フォワーダからコール）
    // =========================
    internal void HandleEnter(Collider other)
    {
        // The forwarder checks this too, but repeating it here keeps direct calls from changing
        // state while disabled.
        if (enabled == false) return;

        int idx = IndexOfAllowed(other);
        if (idx < 0) return; // 対象外

        // 各ターゲットはEnter/Exitペア厳守（多重防止）
        if (_insideFlags != null && _insideFlags[idx] == false)
        {
            // The flag makes a repeated Enter for a slot already inside a no-op, so insideCount
            // counts distinct allowed colliders, not events.
            _insideFlags[idx] = true;
            insideCount++;

            // The name is updated before the other events fire, so their listeners can read
            // GetLastEventName.
            lastEventTargetName = SafeName(other);
            if (onLastEventNameChanged != null) onLastEventNameChanged.Invoke(lastEventTargetName);

            if (onTargetEnter != null) onTargetEnter.Invoke(other);
            if (onInsideCountChanged != null) onInsideCountChanged.Invoke(insideCount);

            // 初回のみActive開始
            if (isActive == false && insideCount > 0)
            {
                // This is reached only on the 0 to 1 transition; later entries only raise the
                // count and log.
                isActive = true;
                if (onBeginActive != null) onBeginActive.Invoke();
                Logf("Enter -> begin active (", lastEventTargetName, ")");
            }
            else
            {
                Logf("Enter (+) (", lastEventTargetName, ")");
            }
        }
    }

    internal void HandleExit(Collider other)
    {
        if (enabled == false) return;

        int idx = IndexOfAllowed(other);
        if (idx < 0) return; // 対象外

        // An Exit for a slot that never entered, or was cleared by OnDisable, is ignored, so the
        // count cannot drift.
        if (_insideFlags != null && _insideFlags[idx] == true)
        {
            _insideFlags[idx] = false;
            // This guard keeps the count from going below zero.
            if (insideCount > 0) insideCount--;

            lastEventTargetName = SafeName(other);
            if (onLastEventNameChanged != null) onLastEventNameChanged.Invoke(lastEventTargetName);

            if (onTargetExit != null) onTargetExit.Invoke(other);
            if (onInsideCountChanged != null) onInsideCountChanged.Invoke(insideCount);

            // 最後の1つが退場したらActive終了
            if (insideCount <= 0)
            {
                insideCount = 0;
                // isActive is rechecked so that onEndActive and the resets run once per active
                // period.
                if (isActive == true)
                {
                    isActive = false;
                    if (onEndActive != null) onEndActive.Invoke();
                    CallAnalogBandResets();
                    Logf("Exit -> end active (", lastEventTargetName, ")");
                    // The return skips the generic exit log below, so only one log line is written
                    // per exit.
                    return;
                }
            }

            Logf("Exit (-) (", lastEventTargetName, ")");
        }
    }

    // =========================
    // ユーティリティ
    // =========================
    private int IndexOfAllowed(Collider c)
    {
        // A null collider and a missing flag array both yield -1, which callers treat as "not a
        // target".
        if (allowedTargetColliders == null || _insideFlags == null || c == null) return -1;

        int n = allowedTargetColliders.Length;
        for (int i = 0; i < n; i++)
        {
            // The first matching slot wins, so a collider listed twice only ever uses its lower
            // index.
            if (allowedTargetColliders[i] == c) return i; // 参照一致
        }
        return -1;
    }

    private void CallAnalogBandResets()
    {
        if (analogBandResets == null) return;
        for (int i = 0; i < analogBandResets.Length; i++)
        {
            var r = analogBandResets[i];
            // ResetAllStates(true) is called on each non-null entry in array order.
            if (r != null) r.ResetAllStates(true);
        }
    }

    private static string SafeName(Collider c)
    {
        return (c != null) ? c.name : "(null)";
    }

    // =========================
    // 公開API（必要に応じて外部から変更可）
    // =========================
    public void SetSensitivityRate(float perSecond)
    {
        sensitivityPerSecond = perSecond;
    }

    public void SetAwakeningRate(float perSecond)
    {
        awakeningPerSecond = perSecond;
    }

    public void SetDebugLogs(bool on)
    {
        enableDebugLogs = on;
    }

    public int GetInsideCount()
    {
        return insideCount;
    }

    public bool IsActive()
    {
        return isActive;
    }

    public string GetLastEventName()
    {
        return lastEventTargetName;
    }

    // =========================
    // ログ
    // =========================
    private void Logf(object a)
    {
        if (!enableDebugLogs) return;
        // Null parts concatenate as empty text. Passing this as the context lets the log entry
        // point at this component.
        Debug.Log(LOG_TAG + (a != null ? a.ToString() : null), this);
    }

    private void Logf(object a, object b)
    {
        if (!enableDebugLogs) return;
        Debug.Log(LOG_TAG + (a != null ? a.ToString() : null) + (b != null ? b.ToString() : null), this);
    }

    private void Logf(object a, object b, object c)
    {
        if (!enableDebugLogs) return;
        Debug.Log(LOG_TAG + (a != null ? a.ToString() : null) + (b != null ? b.ToString() : null) + (c != null ? c.ToString() : null), this);
    }

    // =========================
    // 内部フォワーダ
    // =========================
    private sealed class TriggerForwarder : MonoBehaviour
    {
        private JalvevelTriggerGradualAdderMulti _receiver;
        private Collider _self;

        /// <summary>
        /// The forwarder must be set up before it relays anything; until then _receiver is null and
        /// every callback is dropped.
        /// </summary>
        public void Setup(JalvevelTriggerGradualAdderMulti receiver)
        {
            _receiver = receiver;
            _self = GetComponent<Collider>();
            // Trigger mode is set again on the collider of this object, independent of what Awake
            // already set.
            if (_self != null && _self.isTrigger == false) _self.isTrigger = true;
            // 備考）このフォワーダは "trigger を持つ GameObject（この場合はtriggerColliderの実体）" に付与されます
        }

        private void OnTriggerEnter(Collider other)
        {
            // Events arriving while the receiver is disabled are discarded rather than queued.
            if (_receiver != null && _receiver.enabled == true)
            {
                _receiver.HandleEnter(other);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (_receiver != null && _receiver.enabled == true)
            {
                _receiver.HandleExit(other);
            }
        }
    }
}
