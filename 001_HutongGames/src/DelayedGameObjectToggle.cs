/*
 * Turns a target GameObject on, off or to its opposite state, either at once or after a delay.
 * Execute chooses between an immediate ApplyToggle and a coroutine that waits first. The mode and
 * target are read when the change is applied, not when Execute is called.
 */
using UnityEngine;
using System.Collections;

public class DelayedGameObjectToggle : MonoBehaviour
{
    [Header("対象のGameObject")]
    public GameObject targetObject;

    [Header("遅延時間（秒）")]
    public float delaySeconds;

    [Header("切り替え方法")]
    public ToggleMode toggleMode = ToggleMode.Toggle;

    [Header("デバッグログ")]
    public bool debugLog = false;

    public enum ToggleMode
    {
        On,
        Off,
        Toggle
    }

    public void Execute()
    {
        if (targetObject == null)
        {
            if (debugLog)
                Debug.LogWarning("targetObject が未設定です。");
            return;
        }

        // A delay of zero or less applies the change inside this same call.
        if (delaySeconds <= 0f)
        {
            ApplyToggle();
        }
        else
        {
            // Each call starts its own coroutine, so two calls during one delay apply two separate
            // changes.
            StartCoroutine(DelayedExecute());
        }
    }

    private IEnumerator DelayedExecute()
    {
        if (debugLog)
            Debug.Log($"[{delaySeconds}秒後] に {toggleMode} を実行します。");

        // The coroutine runs on this component, so it stops if this GameObject is deactivated
        // before the wait ends.
        yield return new WaitForSeconds(delaySeconds);

        ApplyToggle();
    }

    private void ApplyToggle()
    {
        switch (toggleMode)
        {
            case ToggleMode.On:
                targetObject.SetActive(true);
                break;

            case ToggleMode.Off:
                targetObject.SetActive(false);
                break;

            case ToggleMode.Toggle:
                // The state is flipped from activeSelf, the object's own flag, whatever its
                // parents' state.
                targetObject.SetActive(!targetObject.activeSelf);
                break;
        }

        if (debugLog)
            Debug.Log($"GameObject [{targetObject.name}] を {toggleMode} しました。");
    }
}
