/*
 * Drives a set of Animator bool parameters so that one named bool is true and the rest are false,
 * either by index or by stepping round the list. currentIndex and lastSwitchTime are shared by all
 * the setters. Only NextLoopBool enforces minInterval, but every call that sets a bool true
 * refreshes the time it checks.
 */
using UnityEngine;

/// <summary>
/// Animator のBool値を切り替えて、ステートを変化させるコンポーネント（1回で複数Boolを制御する）
/// Bool配列の一覧でどのステートに変化するかを設定できる。
/// </summary>
[DisallowMultipleComponent]
public class AnimatorBoolSetter : MonoBehaviour
{
    public Animator animator;                // 制御するAnimator

    [Tooltip("連続切替禁止時間（秒）")]
    public float minInterval = 0.2f;

    public string[] boolNames;               // 設定するブール名
    public bool debugLog = false;            // デバッグログ出力(設定でON/OFF)

    /// <summary>
    /// Starts at -1 so the first NextLoopBool lands on index 0.
    /// </summary>
    private int currentIndex = -1;           // 現在アクティブなブールのインデックス
    /// <summary>
    /// A value of -10 lets the first NextLoopBool pass the interval check.
    /// </summary>
    private float lastSwitchTime = -10f;     // 最後に切り替えた時間の記録

    /// <summary>
    /// 指定インデックスのBoolのみtrue、それ以外はfalseに設定
    /// </summary>
    public void SetOnlyOneBoolByIndex(int index)
    {
        if (animator == null) return;
        if (boolNames == null || boolNames.Length == 0) return;
        if (index < 0 || index >= boolNames.Length) return;

        // すべてのBoolをループしてtrue/falseをセット
        for (int i = 0; i < boolNames.Length; i++)
        {
            animator.SetBool(boolNames[i], i == index);
            if (debugLog)
                Debug.Log($"[AnimatorBoolSetter] '{boolNames[i]}' = {i == index}", this);
        }
        // 現在のインデックスと最終切り替え時刻を更新
        currentIndex = index;
        lastSwitchTime = Time.time;
    }

    /// <summary>
    /// 次のBoolへ順番に切り替える（ループ）
    /// </summary>
    public void NextLoopBool()
    {
        // Example: with minInterval 0.2 and a switch at 1.0, a call at 1.1 is skipped and one at
        // 1.2 runs.
        if (Time.time - lastSwitchTime < minInterval)
        {
            if (debugLog) Debug.Log("[AnimatorBoolSetter] 発火間隔が短すぎるためスキップ", this);
            return;
        }
        if (boolNames == null || boolNames.Length == 0) return;

        // Wraps round: with three names, index 2 steps to 0.
        currentIndex = (currentIndex + 1) % boolNames.Length;
        SetOnlyOneBoolByIndex(currentIndex);
    }

    /// <summary>
    /// 現在アクティブなブールのインデックスを取得
    /// </summary>
    public int GetCurrentIndex()
    {
        return currentIndex;
    }

    /// <summary>
    /// 指定インデックスのブールを任意の値に設定（他のブールには影響しない）
    /// </summary>
    public void SetBoolByIndex(int index, bool value)
    {
        if (animator == null) return;
        if (boolNames == null || index < 0 || index >= boolNames.Length) return;

        animator.SetBool(boolNames[index], value);
        if (debugLog)
            Debug.Log($"[AnimatorBoolSetter] Bool '{boolNames[index]}' = {value}", this);

        // Setting false leaves currentIndex and lastSwitchTime unchanged, even for the current
        // index.
        if (value)
        {
            currentIndex = index;
            lastSwitchTime = Time.time; // ← ここでも記録更新
        }
    }
}
