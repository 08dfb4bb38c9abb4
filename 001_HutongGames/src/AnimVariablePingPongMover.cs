/*
 * Drives one float through a fixed sequence and reports each frame's value through OnValueChanged.
 * Start launches MoveRoutine once. That routine ramps from valueA to the first section's valueB.
 * Then, for each section, it plays bounceCount round trips between valueB and valueC, followed by
 * a last valueB to valueC leg. Each leg is an AnimateValue coroutine that the routine waits on, so
 * legs never overlap.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// アニメーター/エディタ変数の値だけ連動させるための、PingPong風値変化スクリプト。
/// 往復回数・場所・速度・タイミングも全てInspectorで複数区間個別指定可能。
/// Unity2020.3以降・Inspector設定のみ対応・高精度ループ処理。
/// </summary>
public class AnimVariablePingPongMover : MonoBehaviour
{
    /// <summary>
    /// One step of the sequence. A bounceCount of 0 or less skips the round trips and leaves only
    /// the final leg.
    /// </summary>
    [System.Serializable]
    public class PingPongSection
    {
        [Tooltip("B地点の値（往復開始値）")]
        public float valueB = 40f;
        [Tooltip("C地点の値（往復終了値・最終ゴール値）")]
        public float valueC = 100f;
        [Tooltip("B↔Cの往復回数")]
        public int bounceCount = 2;
        [Tooltip("B↔Cの片道にかける時間（秒）")]
        public float bounceDuration = 0.5f;
    }

    [Header("アニメーション変数連動")]
    [Tooltip("アニメーターやPlaymakerへのfloat値通知（SetFloatなどにバインド）")]
    public FloatEvent OnValueChanged;

    [Header("区間の設定")]
    [Tooltip("スタートA（例: 0）")]
    public float valueA = 0f;
    [Tooltip("B～C区間リスト。複数登録で異なる幅・回数を個別指定できます。")]
    public List<PingPongSection> pingPongSections = new List<PingPongSection>
    {
        new PingPongSection { valueB = 40f, valueC = 100f, bounceCount = 2, bounceDuration = 0.5f }
    };
    [Tooltip("A→B区間にかける時間（秒）")]
    public float toFirstB_Duration = 1f;
    [Tooltip("最終C到達までにかける時間（秒）")]
    public float finalC_Duration = 1f;

    [Header("デバッグ")]
    public bool debugLog = false;

    // UnityEventで値変化通知
    [System.Serializable]
    public class FloatEvent : UnityEvent<float> { }

    void Start()
    {
        StartCoroutine(MoveRoutine());
    }

    IEnumerator MoveRoutine()
    {
        float currentValue = valueA;

        // 1. A→B（1回だけ／1つ目の区間B値へ直行）
        if (pingPongSections.Count > 0)
        {
            float firstB = pingPongSections[0].valueB;
            // Waiting on the nested coroutine keeps the legs in order. With an empty list this
            // ramp is skipped and nothing is emitted.
            yield return StartCoroutine(AnimateValue(currentValue, firstB, toFirstB_Duration));
            currentValue = firstB;
        }

        // 2. 各区間ごとにB↔Cを指定回数往復 → 指定時間でC到達、次の区間B値へ
        foreach (var section in pingPongSections)
        {
            // B↔C往復
            for (int i = 0; i < section.bounceCount; i++)
            {
                // Every leg starts from the section's own valueB. When a section follows another,
                // the value therefore steps from the previous valueC straight to this valueB
                // within one frame.
                yield return StartCoroutine(AnimateValue(section.valueB, section.valueC, section.bounceDuration));
                yield return StartCoroutine(AnimateValue(section.valueC, section.valueB, section.bounceDuration));
            }

            // C到達
            yield return StartCoroutine(AnimateValue(section.valueB, section.valueC, finalC_Duration));
            // Only the completion log reads this value.
            currentValue = section.valueC;
        }

        // ループ終了（ゴール点C到達）
        if (debugLog) Debug.Log($"[AnimVariablePingPongMover] 完了: Cにゴール到達 {currentValue}");
    }

    // 指定した時間でfrom→toへ線形補間（最終値まで必ず到達）
    IEnumerator AnimateValue(float from, float to, float duration)
    {
        float t = 0f;
        while (t < duration)
        {
            // Example with duration 0.5 and 0.2-second frames: t becomes 0.2, 0.4 and 0.6, giving
            // u of 0.4, 0.8 and 1.0 after clamping, and the call after the loop sends the end
            // value again. With a duration of 0 or less, only that final value is sent.
            t += Time.deltaTime;
            float u = Mathf.Clamp01(t / duration);
            float v = Mathf.Lerp(from, to, u);
            OnValueChanged?.Invoke(v);
            yield return null;
        }
        OnValueChanged?.Invoke(to); // 最終値補正
    }
}
