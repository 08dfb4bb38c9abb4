using UnityEngine;

/// <summary>
/// TriggerLogger からのメッセージを受け取るテスト用クラス
/// </summary>
public class TriggerListener : MonoBehaviour
{
    /// <summary>
    /// UnityEvent から呼ばれるメソッド
    /// </summary>
    public void OnTriggerReceived(string message)
    {
        // Passing this as the context lets a click on the log entry select the object.
        Debug.Log("[TriggerListener] 受信: " + message, this);
    }
}
