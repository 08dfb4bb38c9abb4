/*
 * Turns a performed input action into a UnityEvent that carries an InputContextData, and lets
 * other code raise the same event directly with its own data. Calls driven by input fill Power
 * from the action's float value and leave Offset at zero and IsCritical false. Both routes go
 * through InvokeTrigger.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// 特定のInputActionを外部スクリプトの呼び出しによって強制的にトリガーさせるためのブリッジ。
/// 外部スクリプトには決まったデータセット引数を引き継がせる。
/// </summary>
[AddComponentMenu("VR/Input/InputSimulatedTrigger")]
public class InputSimulatedTrigger : MonoBehaviour
{
    /// <summary>
    /// UnityEvent経由で引き渡すデータ構造体。
    /// </summary>
    [System.Serializable]
    public struct InputContextData
    {
        [Tooltip("実行時の強度 (0.0 - 1.0)")]
        [Range(0f, 1f)]
        public float Power;

        [Tooltip("実行時の座標オフセット")]
        public Vector3 Offset;

        [Tooltip("実行フラグ")]
        public bool IsCritical;
    }
    
    [Header("Input Settings")]
    [SerializeField]
    private InputActionReference _targetAction;

    [Header("Events")]
    [SerializeField]
    private UnityEvent<InputContextData> _onTriggered;

    private void OnEnable()
    {
        // A missing reference disables the component before any handler is attached.
        if (_targetAction == null)
        {
            Debug.LogError($"[{name}] InputActionReference is missing.");
            enabled = false;
            return;
        }

        // Both started and performed are subscribed, but only the performed phase invokes the event,
        // with the actuated value.
        _targetAction.action.started += OnActionInternal;
        _targetAction.action.performed += OnActionInternal;
    }

    private void OnDisable()
    {
        if (_targetAction != null)
        {
            _targetAction.action.started -= OnActionInternal;
            _targetAction.action.performed -= OnActionInternal;
        }
    }

    /// <summary>
    /// 実際のInputActionからのコールバック処理。外部への送出用メソッドへと変換。
    /// </summary>
    private void OnActionInternal(InputAction.CallbackContext context)
    {
        if (!context.performed)
        {
            return;
        }

        // ReadValue<float> needs an action whose value type is float, such as a button or an axis.
        InputContextData data = new InputContextData
        {
            Power = context.ReadValue<float>(),
            Offset = Vector3.zero,
            IsCritical = false
        };
        
        InvokeTrigger(data);
    }

    /// <summary>
    /// 外部スクリプトから呼び出す場合はこのメソッドを使用し、任意のタイミングでイベントを発火させる。
    /// </summary>
    /// <param name="data">UnityEventへ渡すデータ構造体。</param>
    public void InvokeTrigger(InputContextData data)
    {
        // A null event is skipped, so calling this before the event is set does nothing.
        _onTriggered?.Invoke(data);
    }
}
