/*
 * Watches one float parameter on an Animator every frame and raises a UnityEvent once each time
 * the value rises above a threshold. A latch flag stops the event from firing again while the
 * value stays above. The flag re-arms once the value drops back to the threshold or below, so each
 * upward crossing fires exactly once.
 */
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class AnimatorFloatThresholdTrigger : MonoBehaviour
{
    [Header("🎛 監視対象のAnimator")]
    [Tooltip("アニメーターコンポーネントをInspectorで割り当ててください（未設定でもOK）")]
    public Animator animator;

    [Header("🎚 監視するFloatパラメーター名")]
    [Tooltip("Animatorに存在するfloat型パラメーター名を入力")]
    public string parameterName = "BlendValue";

    [Header("📏 しきい値（これを超えたら発火）")]
    [Range(0f, 1f)]
    public float threshold = 0.5f;

    [Header("📣 一度だけ発火するイベント（超えた時）")]
    public UnityEvent onThresholdCrossed;

    [Header("🐞 デバッグログ出力")]
    public bool enableDebugLog = false;

    private bool hasTriggered = false;

    void Update()
    {
        if (animator == null)
        {
            if (enableDebugLog)
                Debug.LogWarning("[AnimatorFloatThresholdTrigger] Animatorが未設定です。");
            return;
        }

        if (string.IsNullOrEmpty(parameterName))
            return;

        float value = animator.GetFloat(parameterName);

        // しきい値を超えたときだけ1回発火
        if (!hasTriggered && value > threshold)
        {
            hasTriggered = true;

            if (enableDebugLog)
                Debug.Log($"[AnimatorFloatThresholdTrigger] {parameterName} が {threshold} を超えました → イベント発火");

            onThresholdCrossed?.Invoke();
        }
        else if (hasTriggered && value <= threshold)
        {
            // 超えた状態から戻ったら再度発火を可能にする
            hasTriggered = false;

            if (enableDebugLog)
                Debug.Log($"[AnimatorFloatThresholdTrigger] {parameterName} が {threshold} 以下に戻りました → リセット");
        }
    }

    // ==== イベント用メソッド ====
    public void SetAnimator(Animator newAnimator)
    {
        animator = newAnimator;
    }

    public void SetThreshold(float newThreshold)
    {
        // Clamped to 0..1 to match the inspector Range on threshold.
        threshold = Mathf.Clamp01(newThreshold);
    }

    public void SetParameterName(string newName)
    {
        parameterName = newName;
    }

    public void EnableDebugLog(bool flag)
    {
        enableDebugLog = flag;
    }
}
