/*
 * Shows or hides the Fungus SayDialog by enabling or disabling its Canvas, either from an input
 * action or from a direct ExecuteToggle call. The dialog and its Canvas are looked up in Awake. If
 * no dialog exists yet, the lookup is retried on each toggle until it succeeds. _currentState
 * copies canvas.enabled when the Canvas is found and flips on every toggle.
 */
using Fungus;
using UnityEngine;

using UnityEngine.InputSystem;

[DisallowMultipleComponent]
public class FungusDialogToggleHandler : MonoBehaviour
{
    [Header("Input Settings")]
    [SerializeField]
    [Tooltip("トグル（ON/OFF）に使用する InputActionReference")]
    private InputActionReference _toggleAction;

    [Header("Target Settings")]
    [SerializeField]
    [Tooltip("制御対象の SayDialog。未指定時はシーン内から自動検索します。")]
    private SayDialog _targetDialog;

    private Canvas _cachedCanvas;

    // 現在の表示状態
    private bool _currentState = true;

    private void Awake()
    {
        if (_toggleAction == null)
        {
            Debug.LogError("_toggleAction がアサインされていません。", this);
            enabled = false;
            return;
        }

        // 初期化時に参照を試行
        SetupDialogReference();
    }

    private void OnEnable()
    {
        // The action is enabled before subscribing, so its performed event can fire.
        _toggleAction.action.Enable();
        _toggleAction.action.performed += OnHandleToggle;
    }

    private void OnDisable()
    {
        if (_toggleAction != null)
        {
            _toggleAction.action.performed -= OnHandleToggle;
        }
    }

    private void SetupDialogReference()
    {
        if (_targetDialog == null)
        {
            // The lookup runs only when no dialog is set in the Inspector. A null result is
            // retried on the next ExecuteToggle.
            _targetDialog = SayDialog.GetSayDialog();
        }

        if (_targetDialog != null)
        {
            if (_targetDialog.TryGetComponent(out _cachedCanvas))
            {
                // State is copied from the Canvas, so the first toggle inverts the actual
                // visibility.
                _currentState = _cachedCanvas.enabled;
                return;
            }
            else
            {
                // A dialog without a Canvas disables this component, which also unsubscribes it
                // from input.
                Debug.LogError("SayDialog に Canvas が見つかりません。", this);
                enabled = false;
                return;
            }
        }

        Debug.LogWarning($"シーン内にアクティブな SayDialog が見つかりませんでした。Fungus が開始されるまで待機します。");
    }

    /// <summary>
    /// ON/OFFを切り替えます。
    /// </summary>
    public void ExecuteToggle()
    {
        if (_cachedCanvas == null)
        {
            SetupDialogReference();
            if (_cachedCanvas == null) return;
        }

        // The stored state flips instead of reading canvas.enabled. If other code changes the
        // Canvas, a toggle may write the value it already has.
        _currentState = !_currentState;
        _cachedCanvas.enabled = _currentState;
    }

    private void OnHandleToggle(InputAction.CallbackContext context)
    {
        ExecuteToggle();
    }
}
