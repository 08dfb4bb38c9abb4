/*
 * While the component is enabled, adds to a JalvevelGaugeSystem's sensitivity and/or awakening
 * every frame, at a per-second rate scaled by Time.deltaTime. StartRise, StopRise and ToggleRise
 * start and stop the rise only by changing the component's enabled state. The runtime setters
 * choose which gauges rise and how fast, and they floor the rates at zero.
 */
using UnityEngine;

/// <summary>
/// JALVEVELゲージを一定速度で継続的に上昇させるだけの最小スクリプト。
/// 設置してInspectorで上昇速度を指定する想定。上限・下限のクランプは JalvevelGaugeSystem 側に任せる。
/// StartRise / StopRise / ToggleRise でコンポーネントの有効・無効を切り替えて上昇を制御する。
/// </summary>
[AddComponentMenu("Jalvevel/Jalvevel Gauge Auto Riser")]
public class JalvevelGaugeAutoRiser : MonoBehaviour
{
    [Header("🎛 接続先（必須）")]
    [Tooltip("同じシーン上の JalvevelGaugeSystem を指定")]
    public JalvevelGaugeSystem gaugeSystem;

    [Space(4)]
    [Tooltip("覚醒を増やす（AddAwakening を毎フレーム呼ぶ）")]
    public bool affectAwakening = false;

    [HeaderAttribute("🐞 デバッグログ（既定OFF）")]
    public bool enableDebugLogs = false;

    // --- 内部 ---
    private bool _startedLogged;

    /// <summary>
    /// Reset is an editor callback. It fills an empty gaugeSystem from this object or one of its
    /// parents.
    /// </summary>
    private void Reset()
    {
        if (gaugeSystem == null)
            gaugeSystem = GetComponentInParent<JalvevelGaugeSystem>();
    }

    private void OnEnable()
    {
        // _startedLogged pairs the log lines, so STOP is logged only after a START was logged. It
        // is cleared on every disable, whatever the log setting.
        if (enableDebugLogs && !_startedLogged)
        {
            Debug.Log("[JalvevelGaugeAutoRiser] RISE START", this);
            _startedLogged = true;
        }
    }

    private void OnDisable()
    {
        if (enableDebugLogs && _startedLogged)
        {
            Debug.Log("[JalvevelGaugeAutoRiser] RISE STOP", this);
        }
        _startedLogged = false;
    }

    private void Update()
    {
        if (gaugeSystem == null)
            return;

        float dt = Time.deltaTime;
        // A zero delta, for example while Time.timeScale is 0, adds nothing.
        if (dt <= 0f)
            return;

        // 毎フレーム経過時間に応じた増分を与える（上限・下限はJalvevelGaugeSystem側の仕様でクランプされる想定）
        if (affectSensitivity && sensitivityRisePerSecond > 0f)
            gaugeSystem.AddSensitivity(sensitivityRisePerSecond * dt);

        // At a rate of 1 and 60 frames per second, each frame adds about 0.0167. A rate of zero or
        // less skips the call, so negative Inspector values never lower the gauge.
        if (affectAwakening && awakeningRisePerSecond > 0f)
            gaugeSystem.AddAwakening(awakeningRisePerSecond * dt);
    }

    /// <summary>外部呼び出し用：ON</summary>
    public void StartRise()
    {
        // Changing enabled fires OnEnable or OnDisable, which writes the START and STOP logs.
        if (!enabled) enabled = true;
    }

    /// <summary>外部呼び出し用：OFF</summary>
    public void StopRise()
    {
        if (enabled) enabled = false;
    }

    /// <summary>UIボタン用のヘルパー</summary>
    public void ToggleRise()
    {
        enabled = !enabled;
    }

    /// <summary>必要ならランタイムから変更可能な補助（任意）</summary>
    public void SetAffectSensitivity(bool on) => affectSensitivity = on;
    public void SetAffectAwakening(bool on) => affectAwakening = on;
    /// <summary>
    /// Negative inputs become 0; for example, -2 stores 0, which stops that gauge from rising
    /// because Update requires a rate above zero.
    /// </summary>
    public void SetSensitivityRisePerSecond(float v) => sensitivityRisePerSecond = Mathf.Max(0f, v);
    public void SetAwakeningRisePerSecond(float v) => awakeningRisePerSecond = Mathf.Max(0f, v);
    public void SetDebugLogs(bool on) => enableDebugLogs = on;

    /// <summary>感度を増やす（AddSensitivity を毎フレーム呼ぶ）</summary>
    [Header("📈 増加対象と速度（秒あたり）")]
    [Tooltip("感度を増やす（AddSensitivity を毎フレーム呼ぶ）")]
    public bool affectSensitivity = true;

    /// <summary>
    /// Both rates are in gauge units per second, and Update multiplies them by the frame time.
    /// </summary>
    [Tooltip("感度の増加速度（1秒あたりの加算量）")]
    public float sensitivityRisePerSecond = 1f;

    [Tooltip("覚醒の増加速度（1秒あたりの加算量）")]
    public float awakeningRisePerSecond = 1f;
}
