/*
 * On HandleEnd, optionally logs, then, when autoDisable is set, deactivates this GameObject 0.1
 * seconds later.
 */
using UnityEngine;

public class FungusEndHandler : MonoBehaviour
{
    [Tooltip("終了ログを表示するか？")]
    [SerializeField]
    private bool enableDebugLog = false;

    public void HandleEnd()
    {
        if (enableDebugLog)
        {
            Debug.Log("[FungusEndHandler] HandleEnd() が呼ばれました");
        }

        if (autoDisable)
        {
            // Invoke looks up DisableSelf by its name as a string, so renaming that method
            // silently stops the deactivation.
            Invoke("DisableSelf", 0.1f);
        }
    }

    private void DisableSelf()
    {
        gameObject.SetActive(false);
    }

    [Tooltip("終了時に自動で非表示にするか？")]
    [SerializeField]
    private bool autoDisable = true;
}
