/*
 * Fungus command that polls an Animator parameter every checkInterval seconds of unscaled time and
 * continues the block once the value passes threshold in the chosen direction. OnEnter resets the
 * shared state, Update does the polling, and ForceContinue lets other code end the wait. The
 * triggered flag stops these paths from continuing twice. A fail-safe timeout continues anyway if
 * the condition never holds or the parameter is missing.
 */
using UnityEngine;
using Fungus;

/// <summary>
/// 毎フレームではなく、指定間隔でAnimatorパラメータを監視し、条件を満たしたら進行します。
/// </summary>
[CommandInfo("Custom",
             "Wait For Animator Parameter (Polling)",
             "Waits until the Animator parameter exceeds a threshold and continues the block (polling, low frequency).")]
public class WaitForAnimatorParameterPolling : Command
{
    public enum ParameterType { Float, Int }

    [Tooltip("監視するAnimator")]
    public Animator animator;

    [Tooltip("監視するパラメーター名")]
    public string parameterName;

    [Tooltip("パラメーターの型")]
    public ParameterType parameterType = ParameterType.Float;

    [Tooltip("しきい値（例：0.3で「30%超えたら」進行）")]
    [Range(-10f, 10f)]
    public float threshold = 0.3f;

    [Tooltip("true=しきい値を超えたら進行、false=しきい値未満で進行")]
    public bool greaterThan = true;

    [Tooltip("監視頻度（秒）。例: 0.2 = 0.2秒ごとに監視（5Hz）。")]
    [Range(0.01f, 2f)]
    public float checkInterval = 0.2f;

    [Tooltip("パラメータ未検出時も無限ループしないよう強制タイムアウト（秒）0=無効")]
    [Range(0f, 60f)]
    public float failSafeTimeout = 10f;

    [Tooltip("インスペクタでONならデバッグログ出力")]
    public bool enableDebugLog = false;

    /// <summary>
    /// Set once the block has been continued. Update and ForceContinue check it so neither
    /// continues a second time.
    /// </summary>
    private bool triggered = false;
    /// <summary>
    /// timer counts toward the next poll and is cleared after each one, while elapsed runs from
    /// OnEnter toward the timeout.
    /// </summary>
    private float timer = 0f;
    private float elapsed = 0f;

    public override void OnEnter()
    {
        triggered = false;
        timer = 0f;
        elapsed = 0f;

        if (animator == null || string.IsNullOrEmpty(parameterName))
        {
            if (enableDebugLog)
                Debug.LogWarning("[WaitForAnimatorParameterPolling] Animator or parameter name is not set.");
            Continue();
        }
    }

    public void Update()
    {
        if (triggered) return;
        if (animator == null || string.IsNullOrEmpty(parameterName)) return;

        // Unscaled time keeps the polling and the timeout running while Time.timeScale is 0.
        timer += Time.unscaledDeltaTime;
        elapsed += Time.unscaledDeltaTime;

        // 念のためタイムアウトで進行（パラメータ未検出でも止まらない）
        if (failSafeTimeout > 0f && elapsed >= failSafeTimeout)
        {
            if (enableDebugLog)
                Debug.LogWarning($"[WaitForAnimatorParameterPolling] タイムアウト({failSafeTimeout}s経過)。監視を中止してContinueします。");
            Continue();
            triggered = true;
            return;
        }

        // 監視は指定秒ごとだけ
        if (timer < checkInterval) return;
        // With checkInterval 0.2 at 60 fps, the parameter is read about every 12 frames.
        timer = 0f;

        // --- ここからAnimator値取得（超低頻度評価） ---
        float value = 0f;
        bool paramFound = false;

        if (animator != null)
        {
            // Name and type are checked together, so a Bool or Trigger parameter with the same
            // name counts as missing and only the timeout can end the wait.
            foreach (var p in animator.parameters)
            {
                if (p.name == parameterName &&
                    ((parameterType == ParameterType.Float && p.type == AnimatorControllerParameterType.Float) ||
                     (parameterType == ParameterType.Int && p.type == AnimatorControllerParameterType.Int)))
                {
                    paramFound = true;
                    break;
                }
            }
        }

        if (!paramFound)
        {
            if (enableDebugLog)
                Debug.LogWarning($"[WaitForAnimatorParameterPolling] 指定パラメータがAnimatorに存在しません: {parameterName} ({parameterType})");
            return;
        }

        // Int values are widened to float so one comparison handles both types.
        if (parameterType == ParameterType.Float)
            value = animator.GetFloat(parameterName);
        else if (parameterType == ParameterType.Int)
            value = animator.GetInteger(parameterName);

        // The comparison is strict. With threshold 0.3 and greaterThan, a value of 0.3 keeps
        // waiting and 0.31 continues.
        bool conditionMet = greaterThan ? (value > threshold) : (value < threshold);

        if (enableDebugLog)
            Debug.Log($"[WaitForAnimatorParameterPolling] {parameterName}={value} (しきい値{threshold}, {(greaterThan ? ">" : "<")})");

        if (conditionMet && !triggered)
        {
            triggered = true;
            if (enableDebugLog)
                Debug.Log($"[WaitForAnimatorParameterPolling] 条件成立でContinue: {parameterName}={value}");
            Continue();
        }
    }

    /// <summary>
    /// 外部から終了（Continue）させる場合
    /// </summary>
    public void ForceContinue()
    {
        // Does nothing if the wait already ended by condition or timeout.
        if (!triggered)
        {
            triggered = true;
            if (enableDebugLog)
                Debug.Log("[WaitForAnimatorParameterPolling] 外部発火でContinue");
            Continue();
        }
    }

    public override string GetSummary()
    {
        if (animator != null && !string.IsNullOrEmpty(parameterName))
            return $"{parameterName} {(greaterThan ? ">" : "<")} {threshold} (every {checkInterval}s)";
        return "Animator/Parameter未設定";
    }

    public override Color GetButtonColor()
    {
        return new Color32(180, 200, 255, 255);
    }
}
