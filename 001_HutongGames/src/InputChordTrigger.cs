/*
 * Fires a UnityEvent when a trigger action is performed while a modifier action is held. Only the
 * trigger is subscribed. The modifier is polled with IsPressed at the moment the trigger fires, so
 * it must already be down before the trigger press.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// Shiftキーのような「修飾キー（状態）」と「アクションキー（発火源）」を組み合わせたコードトリガーコンポーネント。
/// </summary>
public class InputChordTrigger : MonoBehaviour
{
    [Header("Input References")]
    [SerializeField]
    [Tooltip("このボタンが押されている（ホールド）必要があります")]
    private InputActionReference _modifierAction;

    [SerializeField]
    [Tooltip("Modifierが押されている間にこのボタンが押されると発火します")]
    private InputActionReference _triggerAction;

    [Header("Events")]
    [SerializeField]
    private UnityEvent _onChordPerformed;

    private void Awake()
    {
        // If either reference is missing, the component disables itself.
        if (_modifierAction == null || _triggerAction == null)
        {
            Debug.LogError($"[{name}] Input references are missing.");
            enabled = false;
        }
    }

    private void OnEnable()
    {
        _triggerAction.action.performed += OnTriggerPerformed;
        // Both actions are enabled. The modifier is never subscribed, but it must be enabled for
        // IsPressed to report its state.
        _modifierAction.action.Enable();
        _triggerAction.action.Enable();
    }

    private void OnDisable()
    {
        _triggerAction.action.performed -= OnTriggerPerformed;
    }

    /// <summary>
    /// メインのアクションが実行された際の処理。
    /// 修飾キーが押されているかを確認して発火を制御します。
    /// </summary>
    /// <param name="context">InputActionからのコールバック情報。</param>
    private void OnTriggerPerformed(InputAction.CallbackContext context)
    {
        // Modifierが現在押されているか（ホールド状態かどうか）を確認
        if (_modifierAction.action.IsPressed())
        {
            _onChordPerformed?.Invoke();
        }
    }

    /// <summary>
    /// 実行時に修飾キーを動的に変更します。
    /// </summary>
    /// <param name="newModifier">新しく設定する修飾キーのInputActionReference。</param>
    public void SetModifierAction(InputActionReference newModifier)
    {
        // Takes effect on the next trigger, because the modifier is read fresh in each callback.
        _modifierAction = newModifier;
    }

    /// <summary>
    /// 実行時にトリガーアクションを動的に変更します。
    /// </summary>
    /// <param name="newTrigger">新しく設定するトリガーのInputActionReference。</param>
    public void SetTriggerAction(InputActionReference newTrigger)
    {
        _triggerAction = newTrigger;
    }
}
