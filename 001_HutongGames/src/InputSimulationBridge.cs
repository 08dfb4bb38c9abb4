/*
 * Writes a value straight into the state of the first control bound to an input action, so the
 * action behaves as if that control were pressed to _simulatedValue or released to 0.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

/// <summary>
/// InputActionに対してシミュレートされた入力を与えるスクリプト
/// </summary>
[AddComponentMenu("VR/Input/InputSimulationBridge")]
public class InputSimulationBridge : MonoBehaviour
{
    [Header("Target Input")]
    [SerializeField] private InputActionReference _targetAction;

    [Header("Simulation Parameters")]
    [SerializeField][Range(0f, 1f)][Tooltip("ボタンを押した強さを指定します(0-1)")] private float _simulatedValue = 1f;

    private void Awake()
    {
        // Disabling the component does not block the public methods, which is why they repeat the
        // null check.
        if (_targetAction == null)
        {
            Debug.LogError($"[{name}] Target Action Reference が未設定です。");
            enabled = false;
        }
    }

    /// <summary>
    /// 指定されたInputActionに対し、シミュレートされた「押した」状態を与える関数
    /// </summary>
    public void SimulateButtonPress()
    {
        if (_targetAction == null) return;

        var action = _targetAction.action;
        if (action == null || action.controls.Count == 0) return;

        // Only controls[0] is written; an action whose bindings resolved to no controls is left
        // alone.
        InputState.Change(action.controls[0], _simulatedValue);
    }

    /// <summary>
    /// 指定されたInputActionに対し、シミュレートされた「離した」状態を与える関数
    /// </summary>
    public void SimulateButtonRelease()
    {
        if (_targetAction == null || _targetAction.action.controls.Count == 0) return;

        InputState.Change(_targetAction.action.controls[0], 0f);
    }
}
