/*
 * Raises onConditionMet on each frame that a Float Animator parameter satisfies the chosen
 * comparison with targetValue and has moved in the chosen direction since the previous frame. The
 * first frame after start, or after activationConditionObject becomes active again, only records a
 * baseline.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimatorFloatWatcher : MonoBehaviour
{
    [Tooltip("監視するアニメーター")]
    public Animator targetAnimator;

    [Tooltip("監視するパラメーター名 (float)")]
    public string parameterName = "BlendValue";

    [Tooltip("判定基準値")]
    public float targetValue = 0.5f;

    [Tooltip("許容誤差（Equal用）")]
    public float tolerance = 0.01f;

    [Tooltip("トリガー方向判定")]
    public TriggerDirection triggerDirection = TriggerDirection.Any;

    [Tooltip("有効化判定に使うオブジェクト（Activeの間だけ発火許可）")]
    public GameObject activationConditionObject;

    [Tooltip("比較方法")]
    public CompareMode compareMode = CompareMode.Equal;

    [Tooltip("条件成立時に呼び出されるイベント")]
    public UnityEvent onConditionMet;

    private float previousValue;
    private bool initialized = false;

    private void Update()
    {
        if (targetAnimator == null)
            return;

        // Only activeSelf is checked; clearing initialized here makes the direction test restart
        // from a fresh baseline on reactivation.
        if (activationConditionObject != null && !activationConditionObject.activeSelf)
        {
            initialized = false;
            return;
        }

        float currentValue = targetAnimator.GetFloat(parameterName);

        if (!initialized)
        {
            previousValue = currentValue;
            initialized = true;
            return;
        }

        bool compareMatched = false;
        switch (compareMode)
        {
            case CompareMode.Equal:
                // Example: targetValue 0.5 and tolerance 0.01 with a value of 0.505 gives a
                // difference of 0.005, a match.
                compareMatched = Mathf.Abs(currentValue - targetValue) <= tolerance;
                break;
            case CompareMode.GreaterThan:
                compareMatched = currentValue > targetValue;
                break;
            case CompareMode.LessThan:
                compareMatched = currentValue < targetValue;
                break;
        }

        float delta = currentValue - previousValue;
        // With Any, the event fires on every frame the comparison holds, even frames with no
        // change; Positive or Negative need delta strictly above or below zero.
        bool directionMatched = triggerDirection switch
        {
            TriggerDirection.Positive => delta > 0f,
            TriggerDirection.Negative => delta < 0f,
            TriggerDirection.Any => true,
            _ => false
        };

        if (compareMatched && directionMatched)
        {
            Debug.Log($"[AnimatorFloatWatcher] 発火: {parameterName} = {currentValue}, Delta = {delta}");
            onConditionMet.Invoke();
        }

        previousValue = currentValue;
    }

    public enum CompareMode
    {
        Equal,
        GreaterThan,
        LessThan
    }

    public enum TriggerDirection
    {
        Positive,
        Negative,
        Any
    }
}
