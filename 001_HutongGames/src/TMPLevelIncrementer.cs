/*
 * Shows a level in a TextMeshPro text as "Lv" followed by the number. LevelUp, ResetLevel and
 * SetLevel each change the level and refresh the text. Awake seeds the value from startLevel and
 * wires onLevelUp and onReset to the same methods, so invoking those events has the same effect.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class TMPLevelIncrementer : MonoBehaviour
{
    [Header("対象のTextMeshPro")]
    [SerializeField] private TMP_Text targetText;

    [Header("初期レベル（起動時にセット）")]
    [SerializeField] private int startLevel = 0;

    [Header("デバッグログ出力 (Inspectorで切替)")]
    [SerializeField] private bool enableDebugLog = false;

    [Header("外部から発火可能なUnityEvent（レベルアップ動作）")]
    public UnityEvent onLevelUp;

    [Header("外部から発火可能なUnityEvent（リセット動作）")]
    public UnityEvent onReset;

    private int currentLevel;

    private void Awake()
    {
        // nullチェック
        if (targetText == null)
        {
            if (enableDebugLog) Debug.LogWarning("[TMPLevelIncrementer] targetTextが未設定です。必ずInspectorで指定してください。", this);
            // Returning here skips both seeding from startLevel and wiring the events, so
            // currentLevel stays 0 and invoking onLevelUp or onReset does nothing.
            return;
        }

        // 初期化
        currentLevel = startLevel;
        UpdateText();

        // UnityEvent初期化
        if (onLevelUp == null) onLevelUp = new UnityEvent();
        if (onReset == null) onReset = new UnityEvent();

        // UnityEventに処理を登録
        onLevelUp.AddListener(LevelUp);
        onReset.AddListener(ResetLevel);
    }

    /// <summary>
    /// レベルを1加算して表示更新
    /// </summary>
    public void LevelUp()
    {
        // There is no upper bound. From startLevel 0, three calls display "Lv3".
        currentLevel++;
        UpdateText();
        if (enableDebugLog)
            Debug.Log($"[{nameof(TMPLevelIncrementer)}] レベルが {currentLevel} に上がりました。", this);
    }

    /// <summary>
    /// レベルを初期値に戻して表示更新
    /// </summary>
    public void ResetLevel()
    {
        currentLevel = startLevel;
        UpdateText();
        if (enableDebugLog)
            Debug.Log($"[{nameof(TMPLevelIncrementer)}] レベルがリセットされました。現在レベル = {currentLevel}", this);
    }

    /// <summary>
    /// TextMeshProのテキストを更新
    /// </summary>
    private void UpdateText()
    {
        // With no text assigned, the level still changes but nothing is shown.
        if (targetText != null)
            targetText.text = "Lv" + currentLevel.ToString();
    }

    /// <summary>
    /// レベルを直接設定してUpdate
    /// </summary>
    public void SetLevel(int level)
    {
        // Any int is accepted, including negatives; for example, -2 displays "Lv-2".
        currentLevel = level;
        UpdateText();
        if (enableDebugLog)
            Debug.Log($"[{nameof(TMPLevelIncrementer)}] レベルが {currentLevel} に設定されました。", this);
    }

    /// <summary>
    /// 現在のレベルを取得
    /// </summary>
    public int GetLevel() => currentLevel;
}
