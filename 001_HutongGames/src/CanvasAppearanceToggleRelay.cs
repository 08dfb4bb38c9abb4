/*
 * Forwards show, hide, toggle, cache-refresh and rebaseline calls to a set of
 * CanvasAppearanceToggler components, and then raises the matching UnityEvent. The targets come
 * from the inspector or, when that list is empty at Awake, from every child toggler, inactive ones
 * included. Each bulk call goes through ForEachTargetSafe, which skips null slots and catches
 * exceptions so that one failing target does not stop the rest.
 */
using UnityEngine;
using UnityEngine.Events;

[AddComponentMenu("VR Helpers/Canvas Appearance Toggle Relay")]
public class CanvasAppearanceToggleRelay : MonoBehaviour
{
    #region Serialized Fields

    [Header("操作対象（未設定なら自動探索）")]
    [Tooltip("操作したい CanvasAppearanceToggler を登録。複数可。未設定時はこのオブジェクト配下から自動探索します。")]
    [SerializeField] private CanvasAppearanceToggler[] targets;

    [Header("イベント（任意）")]
    public UnityEvent onToggled;
    public UnityEvent onShownAll;
    public UnityEvent onHiddenAll;
    public UnityEvent onRefreshed;
    public UnityEvent onRebaselined;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    #endregion

    #region Unity Lifecycle

    private void Awake()
    {
        // The automatic search happens only here. An empty array passed to SetTargets later is not
        // refilled.
        if (targets == null || targets.Length == 0)
        {
            targets = GetComponentsInChildren<CanvasAppearanceToggler>(true);
            Log($"[CanvasAppearanceToggleRelay] Auto-assigned targets count = {(targets != null ? targets.Length : 0)}");
        }
    }

    #endregion

    #region Public Methods（全対象への一括操作）

    public void ToggleAll()
    {
        // Each target flips its own state, so a mix of shown and hidden targets stays mixed, with
        // every target inverted.
        ForEachTargetSafe(t => t.Toggle());
        // Raised after the loop even when there are no targets or some of them threw.
        onToggled?.Invoke();
        Log("[CanvasAppearanceToggleRelay] ToggleAll");
    }

    public void ShowAll()
    {
        ForEachTargetSafe(t => t.Show());
        onShownAll?.Invoke();
        Log("[CanvasAppearanceToggleRelay] ShowAll");
    }

    public void HideAll()
    {
        ForEachTargetSafe(t => t.Hide());
        onHiddenAll?.Invoke();
        Log("[CanvasAppearanceToggleRelay] HideAll");
    }

    public void RefreshCacheAll()
    {
        ForEachTargetSafe(t => t.RefreshCache());
        onRefreshed?.Invoke();
        Log("[CanvasAppearanceToggleRelay] RefreshCacheAll");
    }

    public void RebaselineAll()
    {
        ForEachTargetSafe(t => t.RebaselineAlphas());
        onRebaselined?.Invoke();
        Log("[CanvasAppearanceToggleRelay] RebaselineAll");
    }

    /// <summary>
    /// Replaces the whole set with no search; null leaves every bulk call as a no-op apart from its
    /// event.
    /// </summary>
    public void SetTargets(CanvasAppearanceToggler[] newTargets)
    {
        targets = newTargets;
        Log("[CanvasAppearanceToggleRelay] SetTargets");
    }

    #endregion

    #region Helpers

    private void ForEachTargetSafe(System.Action<CanvasAppearanceToggler> action)
    {
        if (targets == null || action == null) return;
        for (int i = 0; i < targets.Length; i++)
        {
            var t = targets[i];
            if (t != null)
            {
                // The exception is swallowed, and its message appears only when enableDebugLog is
                // on.
                try { action(t); }
                catch (System.Exception e)
                {
                    Log("[CanvasAppearanceToggleRelay] 操作中に例外: " + e.Message);
                }
            }
        }
    }

    private void Log(string msg)
    {
        if (enableDebugLog) Debug.Log(msg, this);
    }

    #endregion

    #region Context Menu（エディタからの単体デバッグ）

    [ContextMenu("Debug/Toggle All")] private void Ctx_ToggleAll() { ToggleAll(); }
    [ContextMenu("Debug/Show All")] private void Ctx_ShowAll() { ShowAll(); }
    [ContextMenu("Debug/Hide All")] private void Ctx_HideAll() { HideAll(); }
    [ContextMenu("Debug/RefreshCache All")] private void Ctx_RefreshAll() { RefreshCacheAll(); }
    [ContextMenu("Debug/Rebaseline All")] private void Ctx_RebaselineAll() { RebaselineAll(); }

    #endregion
}
