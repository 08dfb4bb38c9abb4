/*
 * Links an A1Script found in the scene to a UnityEvent at Start, fires the event on each Space key
 * press, and removes that link when destroyed. Listeners set in the Inspector fire alongside it.
 */
using UnityEngine;
using UnityEngine.Events; // UnityEventを使うための必須設定です

public class A2Script : MonoBehaviour
{
    [Header("イベントの設定")]
    // インスペクターで「Add Event」を押してリンクするのを保存しておくための変数です
    public UnityEvent myUnityEvent;

    private A1Script cachedTarget;

    void Start()
    {
        // 💡 ここがポイントです！A1のコードを自動で探してきて、リンクを確立します
        cachedTarget = FindObjectOfType<A1Script>();

        if (cachedTarget != null)
        {
            // A1の関数を、A2のイベントに登録（紐付け）する
            myUnityEvent.AddListener(cachedTarget.OnA2EventDetected);
            Debug.Log($"A2: {cachedTarget.name} を自動で見つけてリンクしました。");
        }
        else
        {
            Debug.LogWarning("A2: シーン内に A1Script が見つかりませんでした。");
        }
    }

    void Update()
    {
        // テストのため、スペースキーを押したらイベントを「実行（Invoke）」する
        if (Input.GetKeyDown(KeyCode.Space))
        {
            myUnityEvent.Invoke();
        }
    }

    void OnDestroy()
    {
        // シーンを切り替える時などに、きれいにリンクを解除しておく（お作法）
        if (cachedTarget != null)
        {
            // Removes only the listener added in code, so the Inspector links stay.
            myUnityEvent.RemoveListener(cachedTarget.OnA2EventDetected);
        }
    }
}
