/*
 * Each frame while layer 0 of the watched Animator is in one of the listed states, adds a
 * per-second rate, scaled by frame time, to each configured tag on the target accumulator. Update
 * returns without adding anything if a reference is missing, the tag and rate arrays differ in
 * length, the state list is empty, or the Animator is disabled or inactive.
 */
using UnityEngine;

/// <summary>
/// Animatorの指定ステート中に、MultiTagOverlapPointAccumulatorへ毎フレームポイントを加算する
/// </summary>
public class MultiTagAnimatorPointAccumulator : MonoBehaviour
{
    [Header("監視するアニメーター")]
    public Animator targetAnimator;

    [Header("判定するステート名（レイヤー0のみ・複数可・完全一致）")]
    public string[] targetStateNames;

    [Header("加算先のMultiTagOverlapPointAccumulator")]
    public MultiTagOverlapPointAccumulator targetPointAccumulator;

    [Header("各タグに対して毎秒加算する値（サイズはタグ数と合わせる）")]
    public string[] targetTags;      // 例：{"E", "R"...}
    public float[] pointIncreasePerSec;  // 例：{1f, 0.5f...}

    [Header("デバッグログ")]
    public bool enableDebugLog = false;

    void Update()
    {
        if (targetAnimator == null || targetPointAccumulator == null)
            return;

        // targetTags and pointIncreasePerSec are parallel arrays paired by index, so a length
        // mismatch stops all adding instead of adding only some tags.
        if (targetTags == null || pointIncreasePerSec == null || targetTags.Length != pointIncreasePerSec.Length)
            return;

        if (targetStateNames == null || targetStateNames.Length == 0)
            return;

        if (!targetAnimator.enabled || !targetAnimator.gameObject.activeInHierarchy)
            return;

        AnimatorStateInfo stateInfo = targetAnimator.GetCurrentAnimatorStateInfo(0);

        bool stateMatched = false;
        for (int i = 0; i < targetStateNames.Length; i++)
        {
            // Only the current state of layer 0 is checked, null or empty names are skipped, and
            // the first match is enough.
            if (!string.IsNullOrEmpty(targetStateNames[i]) && stateInfo.IsName(targetStateNames[i]))
            {
                stateMatched = true;
                break;
            }
        }
        if (!stateMatched) return;

        // 各タグごとに指定値でポイント加算
        for (int i = 0; i < targetTags.Length; i++)
        {
            // Multiplying by Time.deltaTime turns the rate into a per-frame amount: a rate of 1f
            // at 60 fps adds about 0.0167 each frame, about 1 per second spent in the state.
            float increase = pointIncreasePerSec[i] * Time.deltaTime;
            targetPointAccumulator.AddPoint(targetTags[i], increase);

            if (enableDebugLog)
            {
                // The log shows the state's fullPathHash, not the matched name.
                Debug.Log($"[MultiTagAnimatorPointAccumulator] {targetTags[i]} +{increase}（Animatorステート:{stateInfo.fullPathHash}）");
            }
        }
    }
}
