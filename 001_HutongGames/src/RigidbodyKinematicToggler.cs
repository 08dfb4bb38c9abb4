/*
 * Sets or clears isKinematic on one assigned Rigidbody through two public methods that can be
 * wired to events. With no Rigidbody assigned, both methods change nothing and log a warning even
 * when showDebugLog is off, because that flag controls only the success messages.
 */
using UnityEngine;

/// <summary>
/// 指定したRigidbodyのisKinematicを任意のタイミングでtrueにするためのシンプルなスクリプト．
/// </summary>
public class RigidbodyKinematicToggler : MonoBehaviour
{
    [Header("対象のRigidbody")]
    public Rigidbody targetRigidbody;

    [Header("デバッグログ表示")]
    public bool showDebugLog = false;           // ←デバッグ表示ON/OFFフラグ

    /// <summary>
    /// 指定したRigidbodyをisKinematic=trueにする．
    /// </summary>
    public void EnableKinematic()
    {
        if (targetRigidbody != null)
        {
            targetRigidbody.isKinematic = true;
            if (showDebugLog) Debug.Log($"[RigidbodyKinematicToggler] isKinematic = true");
        }
        else
        {
            Debug.LogWarning("[RigidbodyKinematicToggler] targetRigidbody が未設定です！");
        }
    }

    /// <summary>
    /// （オプション）必要なら逆も可能．
    /// </summary>
    public void DisableKinematic()
    {
        if (targetRigidbody != null)
        {
            targetRigidbody.isKinematic = false;
            if (showDebugLog) Debug.Log($"[RigidbodyKinematicToggler] isKinematic = false");
        }
        else
        {
            Debug.LogWarning("[RigidbodyKinematicToggler] targetRigidbody が未設定です！");
        }
    }
}
