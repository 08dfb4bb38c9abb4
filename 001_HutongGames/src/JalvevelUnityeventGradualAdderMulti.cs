/*
 * Adds sensitivity and awakening to every non-null gauge target each frame while an on/off state
 * is set, where the state is switched by calls rather than by physics. Every public switch funnels
 * into SetActiveInternal. It ignores calls while the component is disabled, records and announces
 * the cause name, and fires onBeginActive or onEndActive only on a real change. Ending also resets
 * the analog band targets through FireEndAndReset, which OnDisable uses as well, and Update adds
 * rate × deltaTime only while active.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

[AddComponentMenu("Jalvevel/Trigger/Jalvevel UnityEvent Gradual Adder Multi")]
public class JalvevelUnityeventGradualAdderMulti : MonoBehaviour
{
    // =========================
    // 外部参照（Inspectorで設定）
    // =========================
    [Header("加算先（複数可 / いずれか1つ以上推奨）")]
    [Tooltip("アクティブ中に毎秒加算する JalvevelGaugeSystem 群。nullは無視。")]
    public JalvevelGaugeSystem[] jalvevelTargets; // 複数登録可

    [Header("AnalogBand 連携（任意）")]
    [Tooltip("非アクティブへ遷移したとき（手動OFF/Disable）に ResetAllStates() を呼ぶ対象群。未設定でも可。")]
    public AnalogBandInputSystem_Simple[] analogBandResets;

    [Header("デバッグ（Inspector表示のみ）")]
    [Tooltip("必要時のみON。ログは最小限。初期OFF推奨。")]
    public bool enableDebugLogs = false;

    // =========================
    // パラメータ（Inspectorで調整）
    // =========================
    [Header("加算レート（単位/秒）")]
    [Tooltip("アクティブ中、1秒あたりの感度加算量")]
    public float sensitivityPerSecond = 10f;

    [Tooltip("アクティブ中、1秒あたりの覚醒加算量")]
    public float awakeningPerSecond = 5f;

    // =========================
    // ランタイム管理（Inspector表示のみ）
    // =========================
    [SerializeField, Tooltip("現在、加算がアクティブか（ランタイム確認用）")]
    private bool isActive = false; // ONのときTrue（外部からOFFされるとFalse）

    /// <summary>
    /// This holds the cause name passed to the last switch call, even when that call did not change
    /// the state.
    /// </summary>
    [SerializeField, Tooltip("最後にON/OFFを発火した呼び出し元名など（任意）")]
    private string lastEventName = "(none)";

    // クラス定数（ログPrefixなど）
    private const string LOG_TAG = "[JalvevelUnityeventGradualAdderMulti] ";

    // =========================
    // UnityEvent（イメージ参照）
    // =========================
    [Header("イベント（外部からも発火可）")]
    [Tooltip("アクティブ状態へ遷移したとき（初回ON時）")]
    public UnityEvent onBeginActive;

    [Tooltip("非アクティブ状態へ遷移したとき（最後のOFF時）")]
    public UnityEvent onEndActive;

    [Tooltip("最後のイベント名が更新されたときに通知（任意）")]
    public StringEvent onLastEventNameChanged;

    /// <summary>
    /// This name is used by the unnamed switches, and by Event_SetNamed when it is given a null or
    /// empty name.
    /// </summary>
    [Header("手動イベント名（Inspectorで上書き可）")]
    [Tooltip("Event_On / Event_Off / Event_Toggle / Event_Set が原因のときに記録する名前")]
    public string manualEventName = "(ManualEvent)";

    // =========================
    // UnityEvent 型定義
    // =========================
    [Serializable] public class StringEvent : UnityEvent<string> { }

    // =========================
    // Unityライフサイクル
    // =========================
    private void OnEnable()
    {
        Logf("Enable");
    }

    private void OnDisable()
    {
        bool wasActive = isActive;
        isActive = false;

        if (wasActive)
        {
            // The "(Disable)" cause only reaches the log; lastEventName keeps the previous cause.
            FireEndAndReset("(Disable)");
            Logf("Disable -> force end active");
        }
    }

    private void Update()
    {
        if (!isActive) return;

        float dt = Time.deltaTime;
        // A zero delta time, such as a frame with time scale 0, adds nothing.
        if (dt <= 0f) return;

        // For example, at 10 and 5 per second with dt = 0.02, each frame adds 0.2 sensitivity and
        // 0.1 awakening.
        float addSens = sensitivityPerSecond * dt;
        float addAwa = awakeningPerSecond * dt;

        if (jalvevelTargets != null)
        {
            for (int t = 0; t < jalvevelTargets.Length; t++)
            {
                var sys = jalvevelTargets[t];
                if (sys == null) continue;

                // A rate of exactly 0 skips the call, while negative rates are still passed
                // through.
                if (addSens != 0f) sys.AddSensitivity(addSens);
                if (addAwa != 0f) sys.AddAwakening(addAwa);
            }
        }
    }

    // =========================
    // 公開API（イメージ参照）
    // =========================
    [ContextMenu("Manual ON")]
    public void Event_On()
    {
        SetActiveInternal(true, manualEventName);
    }

    [ContextMenu("Manual OFF")]
    public void Event_Off()
    {
        SetActiveInternal(false, manualEventName);
    }

    [ContextMenu("Manual TOGGLE")]
    public void Event_Toggle()
    {
        // The toggle reads isActive here, so the check is repeated to return before computing the
        // next state.
        if (!enabled) return;
        bool next = !isActive;
        SetActiveInternal(next, manualEventName);
    }

    public void Event_Set(bool on)
    {
        SetActiveInternal(on, manualEventName);
    }

    // 名前付きでON/OFFしたい場合（外部発火側から渡せる）
    public void Event_SetNamed(bool on, string eventName)
    {
        // For example, Event_SetNamed(true, "") records manualEventName as the cause.
        if (string.IsNullOrEmpty(eventName)) eventName = manualEventName;
        SetActiveInternal(on, eventName);
    }

    // =========================
    // 内部ロジック
    // =========================
    private void SetActiveInternal(bool nextActive, string causeName)
    {
        // While disabled, every switch call is ignored, including name updates.
        if (!enabled) return;

        // 状態が変わらない場合でも、名前だけ更新して通知はしない
        if (isActive == nextActive)
        {
            // A repeated ON or OFF only refreshes the cause name. A null name leaves the previous
            // one in place and fires nothing.
            if (causeName != null)
            {
                lastEventName = causeName;
                if (onLastEventNameChanged != null) onLastEventNameChanged.Invoke(lastEventName);
            }
            Logf("SetActive(no change) -> ", nextActive ? "ON " : "OFF ", causeName);
            return;
        }

        // 正常遷移
        lastEventName = (causeName != null) ? causeName : manualEventName;
        if (onLastEventNameChanged != null) onLastEventNameChanged.Invoke(lastEventName);

        bool wasActive = isActive;
        isActive = nextActive;

        // Only two transitions are possible here, because equal states already returned above.
        if (isActive && !wasActive)
        {
            // 初回ON
            if (onBeginActive != null) onBeginActive.Invoke();
            Logf("Begin Active (", lastEventName, ")");
        }
        else if (!isActive && wasActive)
        {
            // 最後のOFF
            FireEndAndReset(lastEventName);
        }
    }

    /// <summary>
    /// This is shared by the OFF transition and OnDisable, so both end paths fire onEndActive and
    /// run the resets in the same order.
    /// </summary>
    private void FireEndAndReset(string causeName)
    {
        if (onEndActive != null) onEndActive.Invoke();
        CallAnalogBandResets();
        Logf("End Active (", causeName, ")");
    }

    private void CallAnalogBandResets()
    {
        if (analogBandResets == null) return;
        for (int i = 0; i < analogBandResets.Length; i++)
        {
            var r = analogBandResets[i];
            if (r != null) r.ResetAllStates(true);
        }
    }

    // =========================
    // 公開API（パラメータ/取得）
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

    public bool IsActive()
    {
        return isActive;
    }

    public string GetLastEventName()
    {
        return lastEventName;
    }

    // =========================
    // ログ
    // =========================
    private void Logf(object a)
    {
        if (!enableDebugLogs) return;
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
}
