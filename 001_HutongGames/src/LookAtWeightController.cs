using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 外部からweight遷移を指定して呼び出せるコンポーネント
/// transitionTime単位で指定weight（Inspectorまたは呼び出し時に指定可能）に遷移する
/// </summary>
public class LookAtWeightController : MonoBehaviour
{
    [Header("LookAt Reference")]
    public LookAtController lookAtController;

    [Header("Transition Settings")]
    public float transitionTime = 1.0f; // 遷移にかかる秒数
    [Range(0f, 1f)]
    public float fromWeight;           // 遷移開始weight
    [Range(0f, 1f)]
    public float toWeight = 1f;         // 遷移先weight

    /// <summary>
    /// currentWeight mirrors the value last written to the controller; timer counts seconds since
    /// the transition started.
    /// </summary>
    float currentWeight;
    float timer;
    bool isTransitioning = false;

    [Header("Events")]
    public UnityEvent onTransitionComplete; // 目標weightに到達した時のイベント

    /// <summary>
    /// Inspector設定値で遷移スタート
    /// </summary>
    public void StartWeightTransition()
    {
        StartWeightTransition(fromWeight, toWeight, transitionTime);
    }

    /// <summary>
    /// 呼び出し時にパラメータを指定して遷移スタート
    /// </summary>
    public void StartWeightTransition(float from, float to, float duration)
    {
        // Both weights are clamped to 0..1, and a duration of 0 becomes 0.01 s, so the division in
        // Update never divides by zero.
        fromWeight = Mathf.Clamp01(from);
        toWeight = Mathf.Clamp01(to);
        transitionTime = Mathf.Max(0.01f, duration);
        currentWeight = fromWeight;
        timer = 0f;
        isTransitioning = true;

        // The start weight is applied at once, so the controller jumps to it before the first
        // Update.
        if (lookAtController != null)
            lookAtController.weight = fromWeight;
    }

    /// <summary>
    /// Example: from 0, to 1 over 2 s; after 0.5 s t is 0.25 and the weight is 0.25; at t = 1 the
    /// event fires once and updates stop.
    /// </summary>
    void Update()
    {
        // Without a controller the transition is paused, not cancelled, and resumes from the same
        // timer once one is assigned.
        if (!isTransitioning || lookAtController == null)
            return;

        timer += Time.deltaTime;
        float t = Mathf.Clamp01(timer / transitionTime);
        currentWeight = Mathf.Lerp(fromWeight, toWeight, t);
        lookAtController.weight = currentWeight;

        if (t >= 1.0f)
        {
            isTransitioning = false;
            onTransitionComplete?.Invoke();
        }
    }
}
