/*
 * Alternates between two UnityEvents on each performed input: the first press fires A, the next
 * fires B, and so on. ResetState returns the cycle to A.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// InputSystemの入力に応じてAとBの2系統のUnityEventを交互に発火させるディスパッチャー。
/// リセット機能でいつでも初期状態から再開可能。
/// </summary>
public class InputActionToggleEventDispatcher : MonoBehaviour
{
    [Header("Input Settings")]
    [SerializeField]
    [Tooltip("実行のトリガーとなるInput Action")]
    private InputActionReference _inputActionReference;

    [Header("Events")]
    [SerializeField]
    [Tooltip("初回および奇数回目の入力時に実行されるイベント")]
    private UnityEvent _onToggleA;

    [SerializeField]
    [Tooltip("偶数回目の入力時に実行されるイベント")]
    private UnityEvent _onToggleB;

    /// <summary>
    /// True means the next call fires A; the flag flips after each call.
    /// </summary>
    private bool _isStateA = true;

    private void OnEnable()
    {
        // A missing reference disables the component before any handler is attached.
        if (_inputActionReference == null || _inputActionReference.action == null)
        {
            Debug.LogError($"[{name}] InputActionReference is missing.");
            enabled = false;
            return;
        }

        _inputActionReference.action.Enable();
        _inputActionReference.action.performed += OnActionPerformed;
    }

    private void OnDisable()
    {
        if (_inputActionReference != null && _inputActionReference.action != null)
        {
            _inputActionReference.action.performed -= OnActionPerformed;
        }
    }

    private void OnActionPerformed(InputAction.CallbackContext context)
    {
        ExecuteToggle();
    }

    /// <summary>
    /// 現在のトグルフラグに従い、対象のイベントを発火させる。
    /// </summary>
    public void ExecuteToggle()
    {
        if (_isStateA)
        {
            // A null event is skipped, but the state still flips.
            _onToggleA?.Invoke();
        }
        else
        {
            _onToggleB?.Invoke();
        }

        // The flag flips whichever event ran, so calls from code and from input share one cycle.
        _isStateA = !_isStateA;
    }

    /// <summary>
    /// トグルの状態をリセットし、次回入力時にOnToggleAが呼び出されるようにする。
    /// コルーチン停止などの処理は含まず、純粋な状態保持フラグのクリアのみ。
    /// </summary>
    public void ResetState()
    {
        _isStateA = true;
    }
}
