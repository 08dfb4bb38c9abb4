/*
 * Each frame, divides a public float by scaleFactor and writes the result to an Animator float
 * parameter. Other code sets the value directly or through SetExternalValue, and it is applied on
 * the next Update.
 */
using UnityEngine;

/// <summary>
/// 外部から受け取ったfloat値（0〜任意）を、指定スケールでAnimator変数（float）にマッピングする。
/// 他スクリプト・Playmakerから書き込むと、その後Animatorに値が反映される。
/// Unity2020.3以降
/// </summary>
public class ExternalFloatToAnimatorMapper : MonoBehaviour
{
    [Header("外部制御パラメータ")]
    [Tooltip("Playmakerや他スクリプトから書き込む用の値")]
    public float externalInputValue = 0f; // 外部（0〜任意値も可）

    [Header("マッピング設定")]
    [Tooltip("外部値をこの値で割って反映（例：0～100 → 0～1）")]
    public float scaleFactor = 1f;

    [Tooltip("外部値が変化したときだけAnimatorに反映する（毎フレームSetFloatしない）")]
    public bool onlyUpdateOnChange = true;

    [Tooltip("Animatorで使用する内部floatパラメータ（遷移/BlendTree等で使用）")]
    public string animatorFloatParam = "animValue";

    [Header("Animator設定")]
    public Animator targetAnimator;

    /// <summary>
    /// Starts far from normal outputs so the first Update writes the parameter.
    /// </summary>
    private float lastValue = -9999f;

    void Update()
    {
        if (targetAnimator == null || string.IsNullOrEmpty(animatorFloatParam))
            return;
        if (scaleFactor == 0f)
            return; // ゼロ除算防止

        // Example: scaleFactor 100 and input 50 give 0.5. A zero factor skips the frame, leaving
        // the Animator at its last value.
        float mappedValue = externalInputValue / scaleFactor;

        if (!onlyUpdateOnChange || Mathf.Abs(mappedValue - lastValue) > 0.0001f)
        {
            targetAnimator.SetFloat(animatorFloatParam, mappedValue);
            lastValue = mappedValue;
        }
    }

    /// <summary>
    /// 外部から値を書き込むためのpublic setter（手動またはイベントで呼べる）
    /// </summary>
    public void SetExternalValue(float value)
    {
        externalInputValue = value;
    }
}
