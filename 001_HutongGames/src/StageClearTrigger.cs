/*
 * When invoked, reports this stage's index to the AdventureGameManager singleton after logging how
 * that index compares with the manager's current progress index.
 */
using UnityEngine;

/// <summary>
/// ステージの条件を満たした際に、マネージャーへクリア報告を送信し
/// メニューへ強制帰宅させるトリガークラス
/// </summary>
public class StageClearTrigger : MonoBehaviour
{
    [Header("Stage Settings")]
    [Tooltip("【0ベースで設定】このステージの引数を設定してください（例：Stage1=0, Stage2=1, Stage3=2...）\n※メニューボタンの引数と必ず同じ数値を入れます。")]
    [SerializeField] private int _thisStageIndex;

    /// <summary>
    /// このメソッドを UnityEvent から呼ぶことでクリア→帰宅が実行される
    /// </summary>
    public void TriggerClearAndReturn()
    {
        // マネージャーの生存確認
        if (AdventureGameManager.Instance == null)
        {
            Debug.LogError("[StageClearTrigger] シーン内に AdventureGameManager が見つかりません！");
            return;
        }

        // 現在の到達スロット数（0ベース）
        int currentProgress = AdventureGameManager.Instance.GetCurrentIndex();

        // 警告検知ロジック
        if (_thisStageIndex < currentProgress)
        {
            Debug.Log($"[StageClearTrigger] 情報: すでにクリア済みのステージ（引数:{_thisStageIndex}）を再度クリアしました。");
        }
        else if (_thisStageIndex > currentProgress)
        {
            Debug.LogWarning($"[StageClearTrigger] ⚠️警告: 現在の進捗（{currentProgress}）に対して、スキップされたステージ（引数:{_thisStageIndex}）が実行されています。");
        }

        Debug.Log($"[StageClearTrigger] 🎯 マネージャーへクリア報告を送信します。クリア報告インデックス: {_thisStageIndex}");

        // マネージャーへ報告＆帰宅依頼
        AdventureGameManager.Instance.CompleteStageAndReturn(_thisStageIndex);
    }
}
