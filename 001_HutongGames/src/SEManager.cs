/// 効果音（SE）再生用シングルトンマネージャ。
/// 配列順でSEを管理し、呼び出し側はインデックス番号でSEを再生する運用。

using UnityEngine;

public class SEManager : MonoBehaviour
{
    // SE配列。Inspectorで配置された順にインデックスで管理
    [SerializeField]
    private AudioClip[] seList;

    // シングルトンインスタンス
    public static SEManager Instance { get; private set; }

    private void Awake()
    {
        // 既存インスタンスがなければ自身をインスタンスとして登録
        if (Instance == null)
        {
            // The first instance is kept across scene loads; a later one, such as the copy in a
            // reloaded scene, destroys its entire GameObject along with anything else attached to
            // it.
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // 複数インスタンス防止
            Destroy(gameObject);
        }
    }

    /// SEクリップをインデックスで取得
    public AudioClip GetSE(int index)
    {
        // Out-of-range indexes warn and return null; with three clips the valid indexes are 0 to
        // 2, so 3 or -1 give null.
        if (index >= 0 && index < seList.Length)
        {
            return seList[index];
        }
        Debug.LogWarning($"SE index {index} is out of range.");
        return null;
    }

    // SEの個数（デバッグ・Inspector参考用）
    public int SECount => seList.Length;
}
