/*
 * Logs a message when run as a listener of A2Script's event.
 */
using UnityEngine;

public class A1Script : MonoBehaviour
{
    // この関数が呼ばれると、A1の機能が動きます
    public void OnA2EventDetected()
    {
        Debug.Log("A1: A2からのイベントを受信しました！アクションを実行します。");
    }
}
