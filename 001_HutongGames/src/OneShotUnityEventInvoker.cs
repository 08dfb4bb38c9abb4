/*
 * Fires its UnityEvent at most once until reset. InvokeOnce marks the component as used, fires the
 * event and disables the component, and ResetInvoke clears both so it can fire again. A missing
 * event disables the component in Awake, so calls are ignored from then on.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 任意のタイミングで一度だけUnityイベントを実行するためのコンポーネント。
/// 例：モニターに触れたときに演出用のイベントを発火する。
/// </summary>
[DisallowMultipleComponent]
public class OneShotUnityEventInvoker : MonoBehaviour
{
    [Header("Event Settings")]
    [Tooltip("このイベントは一度だけ実行されます。実行後はコンポーネントが非アクティブになります。")]
    [SerializeField] private UnityEvent onInvoke;

    [Header("Debug State")]
    [Tooltip("既に実行されたかどうかを保持します")]
    [SerializeField] private bool hasInvoked = false;

    private void Awake()
    {
        if (onInvoke == null)
        {
            Debug.LogError("[OneShotUnityEventInvoker] onInvoke is not assigned on " + gameObject.name, this);
            enabled = false;
        }
    }

    /// <summary>
    /// UnityEventを1回だけ実行します。
    /// </summary>
    public void InvokeOnce()
    {
        // Checking enabled means a component disabled in Awake, or turned off by hand, ignores
        // calls even if it has not fired yet.
        if (hasInvoked || !enabled)
        {
            return;
        }

        // The flag is set before Invoke, so a listener that calls InvokeOnce again returns early
        // instead of recursing.
        hasInvoked = true;
        onInvoke.Invoke();
        enabled = false;
    }

    /// <summary>
    /// 実行済み状態をリセットする場合に使用（ゲームリスタート時などに）。
    /// </summary>
    public void ResetInvoke()
    {
        hasInvoked = false;
        enabled = true;
    }
}
