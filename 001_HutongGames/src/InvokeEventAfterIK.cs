/*
 * Delays a UnityEvent to the end of the frame in which FireEvent is called, using a coroutine that
 * yields WaitForEndOfFrame.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

public class InvokeEventAfterIK : MonoBehaviour
{
    [Tooltip("IK計算が完了した後に、実際に発火したいイベントをここに登録します")]
    [SerializeField]
    private UnityEvent onIKCompletedEvent;

    [Tooltip("実行時にログを表示するか")]
    [SerializeField]
    private bool debugLog = false;

    /// <summary>
    /// 外部からこのメソッドを呼び出すと、指定のイベントが発火します。
    /// これより先に:
    ///GameObject.SetActive(true),
    ///ComponentのSetEnable(true)
    /// が動くものとする。
    /// 発火実行時にGameObjectが非アクティブであれば、実行されない。
    /// </summary>
    public void FireEvent()
    {
        // StartCoroutine needs an active GameObject, so when it is inactive only a warning is
        // logged and the event is dropped.
        if (gameObject.activeInHierarchy)
        {
            // Each call starts its own coroutine, so two calls in one frame raise the event twice.
            StartCoroutine(FireEventRoutine());
        }
        else
        {
            Debug.LogWarning($"[InvokeEventAfterIK: {gameObject.name}] GameObjectが非アクティブなため、イベントを発火できません。");
        }
    }

    /// <summary>
    /// フレームの描画・物理計算の終了を待機した後にイベントを発火させるコルーチン
    /// </summary>
    private IEnumerator FireEventRoutine()
    {
        // 1. IKやPhysics, AutoHandなどの各スクリプトの処理をすべて終えるまで待機
        // WaitForEndOfFrame を使用することで、そのフレームのスクリプトの実行順序に左右されず
        // すべてのスクリプトの Update() 等が終わった確定後のタイミングを確実に取得できます
        yield return new WaitForEndOfFrame();

        // Deactivating the GameObject before the frame ends stops the coroutine, so the event does
        // not fire.
        if (debugLog)
        {
            Debug.Log($"<color=green>[InvokeEventAfterIK: {gameObject.name}] IK完了後にイベントを発火しました。</color>");
        }

        // 2. 安全が確認された後でUnityEventを発火
        onIKCompletedEvent?.Invoke();
    }
}
