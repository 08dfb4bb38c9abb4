/*
 * Chooses which group of input actions the InputActionUnityEventTriggerDelayedMulti on the same
 * GameObject listens to, passing it one set's action array and blocking action. A set is applied
 * at Start, on each SwitchActionSet call, and on each release event of the assigned Grabbable.
 * Index -1 hands over an empty array and no blocking action.
 */
using Autohand;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// 対象オブジェクトが掴まれている間だけ、特定の機能(InputActionSet)を切り替えて動作させるコントローラー
/// </summary>
[RequireComponent(typeof(InputActionUnityEventTriggerDelayedMulti))]
public class InputActionSetSwitcher : MonoBehaviour
{
    /// <summary>
    /// アクションの組み合わせセットを定義します
    /// </summary>
    [System.Serializable]
    public class ActionSet
    {
        [Tooltip("このセットで有効にするアクション群")]
        public InputActionReference[] actionReferences;

        [Tooltip("このセットで有効にするブロック用アクション")]
        public InputActionReference blockingActionReference;

        [Tooltip("識別用ラベル")]
        public string setName = "New Set";
    }

    [Header("Action Set Management")]
    [SerializeField] private ActionSet[] _actionSets;

    [SerializeField]
    [Tooltip("起動時に適用するセット番号（-1で空状態）")]
    [Range(-1, 10)]
    private int _initialSetIndex = -1;

    [SerializeField]
    [Tooltip("離した時に戻るセット番号（-1を指定するとすべての入力をクリアし、デフォルトの空状態に戻ります）")]
    [Range(-1, 10)]
    private int _releaseSetIndex = -1;

    private InputActionUnityEventTriggerDelayedMulti _triggerScript;

    [Header("Auto Reset on Release")]
    [SerializeField]
    [Tooltip("指定すると、このGrabbableを離した（または強制リリースされた）時に自動で指定セットに戻ります")]
    private Grabbable _autoResetGrabbable;

    private void Awake()
    {
        // Without the target the component disables itself; Start only runs for enabled
        // components, so the initial switch is skipped.
        if (!TryGetComponent(out _triggerScript))
        {
            Debug.LogError($"[{name}] Target script not found.");
            enabled = false;
            return;
        }
    }

    private void OnEnable()
    {
        // The handler is added in OnEnable and removed in OnDisable, so a disabled switcher does
        // not react to releases.
        if (_autoResetGrabbable != null)
        {
            _autoResetGrabbable.OnReleaseEvent += HandleOnRelease;
        }
    }

    private void OnDisable()
    {
        if (_autoResetGrabbable != null)
        {
            _autoResetGrabbable.OnReleaseEvent -= HandleOnRelease;
        }
    }

    private void Start()
    {
        SwitchActionSet(_initialSetIndex);
    }

    private void HandleOnRelease(Hand hand, Grabbable grabbable)
    {
        SwitchActionSet(_releaseSetIndex);
    }

    /// <summary>
    /// 指定したインデックスのアクションセットに切り替えます
    /// </summary>
    /// <param name="index">切り替え先のセット番号 (-1 の場合は空を適用)</param>
    public void SwitchActionSet(int index)
    {
        // -1 is the clear case and is handled before the range check, so it is not reported as
        // invalid.
        if (index == -1)
        {
            _triggerScript.UpdateActions(new InputActionReference[0], null);
            return;
        }

        // Any other index outside the array, or a missing array, keeps the current set and only
        // logs a warning; the inspector Range of -1 to 10 does not prevent this.
        if (_actionSets == null || index < 0 || index >= _actionSets.Length)
        {
            Debug.LogWarning($"[{name}] Invalid set index: {index}");
            return;
        }

        ActionSet targetSet = _actionSets[index];
        _triggerScript.UpdateActions(targetSet.actionReferences, targetSet.blockingActionReference);
    }
}
