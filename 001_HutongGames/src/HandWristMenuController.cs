/*
 * Shows and hides a menu Canvas object, starting from startVisible. The object flips on each
 * performed press of an Input System action and can also be driven through public methods for
 * UnityEvents.
 */
using UnityEngine;
using UnityEngine.InputSystem; // ← Input System

[AddComponentMenu("VR Helpers/Hand Wrist Menu Controller")]
[DefaultExecutionOrder(-99999)]
public class HandWristMenuController : MonoBehaviour
{
    [Header("メニュー対象")]
    [Tooltip("手首メニューとして使う Canvas GameObject")]
    [SerializeField]
    private GameObject menuCanvas;

    [Header("入力")]
    [Tooltip("メニューON/OFFに使うInputAction（任意のボタン可）")]
    [SerializeField]
    private InputActionReference toggleAction;

    [Header("初期状態")]
    [Tooltip("起動時にメニューを表示状態にするか")]
    [SerializeField]
    private bool startVisible = false;

    [Header("デバッグ")]
    [SerializeField]
    private bool enableDebugLog = false;

    // ============================
    // Lifecycle
    // ============================

    private void Awake()
    {
        if (menuCanvas != null)
        {
            menuCanvas.SetActive(startVisible);
        }
    }

    private void OnEnable()
    {
        // The action is enabled and the handler added on each enable. OnDisable removes the
        // handler so that a disable and re-enable cycle does not leave two handlers flipping the
        // menu twice per press.
        if (toggleAction == null) return;

        toggleAction.action.Enable();
        toggleAction.action.performed += OnTogglePerformed;
    }

    private void OnDisable()
    {
        // This only unsubscribes; the action itself stays enabled after the component is disabled.
        if (toggleAction == null) return;

        toggleAction.action.performed -= OnTogglePerformed;
    }

    // ============================
    // Input Callback
    // ============================

    private void OnTogglePerformed(InputAction.CallbackContext ctx)
    {
        if (menuCanvas == null) return;

        // Uses activeSelf, so the menu's own flag flips even when an inactive parent keeps it
        // hidden in the hierarchy.
        bool next = !menuCanvas.activeSelf;
        menuCanvas.SetActive(next);

        if (enableDebugLog)
        {
            Debug.Log("[HandWristMenuController] メニュー → " + (next ? "表示" : "非表示"), this);
        }
    }

    // ============================
    // Public API（UnityEvent用）
    // ============================

    public void ShowMenu()
    {
        if (menuCanvas != null)
        {
            menuCanvas.SetActive(true);
        }
    }

    public void HideMenu()
    {
        if (menuCanvas != null)
        {
            menuCanvas.SetActive(false);
        }
    }

    public void ToggleMenu()
    {
        if (menuCanvas != null)
        {
            menuCanvas.SetActive(!menuCanvas.activeSelf);
        }
    }
}
