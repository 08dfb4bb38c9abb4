/*
 * Watches several float parameters on one Animator and copies the most recently moved one into a
 * single blend parameter on that Animator. Each Update compares every reading with last frame's.
 * Any change larger than snapThreshold makes the largest mover the active source. The active
 * source's value is smoothed and written to blendTreeParameterName; until any source has been
 * active, the output eases to 0.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 複数のfloatパラメータが変化したとき、最後に変更された値をBlendTree用パラメータに反映するスクリプト
/// Unity 2020.3以降対応
/// </summary>
[System.Serializable]
public class TargetFloatParameter
{
    [Tooltip("Animator上のfloatパラメーター名（監視対象）")]
    public string parameterName = "InputParam";
    /// <summary>
    /// Reading from the previous frame, used to measure change.
    /// </summary>
    [HideInInspector] public float lastValue = 0f;
    [HideInInspector] public float inputValue = 0f;
    /// <summary>
    /// Advances only while this entry is the active source. Switching back resumes from this stored
    /// value rather than from the current output.
    /// </summary>
    [HideInInspector] public float smoothedValue = 0f;
}

public class BlendTreeAnimatorParameterRouter : MonoBehaviour
{
    [Header("🧭 対象Animator（入力も出力もこの1体）")]
    [SerializeField] private Animator animator;

    [Header("🎛 監視するfloatパラメーター名（複数OK）")]
    [Tooltip("Animator上に存在するfloatパラメーター名のみ指定してください")]
    [SerializeField] private List<TargetFloatParameter> parameters = new List<TargetFloatParameter>();

    [Header("🎚 BlendTree用のfloatパラメーター名（出力先）")]
    [Tooltip("BlendTree用に使用するfloatパラメーター名（このAnimatorのパラメーター名と一致させてください）")]
    [SerializeField] private string blendTreeParameterName = "Blend";

    [Header("🪄 補間・スナップ設定")]
    [Tooltip("スムージング（0=即時, 1=変化なし）")]
    [Range(0f, 1f)]
    public float smoothing = 0.1f;

    [Tooltip("スナップしきい値（この差未満ならピタッと吸着）")]
    [Range(0f, 1f)]
    public float snapThreshold = 0.01f;

    [Header("🔧 デバッグ用")]
    [SerializeField] private bool enableDebugLog = false;

    [Header("🧪 現在の出力値（確認用）")]
    [SerializeField, Range(0f, 1f)] private float finalValue = 0f;
    [SerializeField] private string lastInputParam = "";

    private int lastChangedIndex = -1;

    void Awake()
    {
        if (animator == null) animator = GetComponent<Animator>();

        // Seeding all three with the current reading keeps the first Update from treating existing
        // values as a change.
        foreach (var p in parameters)
        {
            if (HasFloatParameter(p.parameterName))
            {
                float value = animator.GetFloat(p.parameterName);
                p.lastValue = value;
                p.inputValue = value;
                p.smoothedValue = value;
            }
        }
    }

    void Update()
    {
        // 最も大きな変化を検出
        int maxChangedIndex = -1;
        float maxDelta = 0f;

        for (int i = 0; i < parameters.Count; i++)
        {
            var p = parameters[i];
            if (HasFloatParameter(p.parameterName))
            {
                float val = animator.GetFloat(p.parameterName);
                float delta = Mathf.Abs(p.lastValue - val);

                p.inputValue = val;

                // Strict comparisons ignore a change exactly equal to the threshold, and on a tie
                // the earlier list entry wins.
                if (delta > snapThreshold && delta > maxDelta)
                {
                    maxDelta = delta;
                    maxChangedIndex = i;
                }
            }
        }

        // 入力パラメータ名を更新
        if (maxChangedIndex >= 0)
        {
            // Once chosen, the source stays active until another parameter moves by more than the
            // threshold.
            lastChangedIndex = maxChangedIndex;
            lastInputParam = parameters[maxChangedIndex].parameterName;
        }
        else if (lastChangedIndex >= 0)
        {
            lastInputParam = parameters[lastChangedIndex].parameterName;
        }
        else
        {
            lastInputParam = "";
        }

        // 値の補間処理
        float target = 0f;

        if (lastChangedIndex >= 0 && lastChangedIndex < parameters.Count)
        {
            var tp = parameters[lastChangedIndex];
            target = tp.inputValue;

            // The lerp factor is 1 - smoothing. With smoothing 0.5 and a jump from 0 to 1, the
            // output goes 0.5, 0.75, 0.875, halving the gap each frame until it falls under
            // snapThreshold and snaps. Smoothing 1 never moves; smoothing 0 follows at once.
            tp.smoothedValue = Mathf.Lerp(tp.smoothedValue, target, 1f - smoothing);
            if (Mathf.Abs(tp.smoothedValue - target) < snapThreshold)
                tp.smoothedValue = target;

            finalValue = tp.smoothedValue;
        }
        else
        {
            finalValue = Mathf.Lerp(finalValue, 0f, 1f - smoothing);
            if (Mathf.Abs(finalValue) < snapThreshold)
                finalValue = 0f;
        }

        ApplyToAnimator(finalValue);

        // Updated after writing, so next frame's deltas measure against this frame. Entries whose
        // parameter is missing keep their old inputValue.
        foreach (var p in parameters)
            p.lastValue = p.inputValue;

        if (enableDebugLog)
        {
            Debug.Log($"[BlendTreeAnimatorParameterRouter] param:{lastInputParam} val:{finalValue:F2}");
        }
    }

    private void ApplyToAnimator(float value)
    {
        if (animator != null && HasFloatParameter(blendTreeParameterName))
        {
            animator.SetFloat(blendTreeParameterName, value);
        }
    }

    /// <summary>
    /// Linear scan of the Animator's parameters, matching both name and Float type; returns false
    /// when the Animator is null.
    /// </summary>
    private bool HasFloatParameter(string paramName)
    {
        if (animator == null) return false;
        foreach (var parm in animator.parameters)
        {
            if (parm.type == AnimatorControllerParameterType.Float && parm.name == paramName)
                return true;
        }
        return false;
    }
}
