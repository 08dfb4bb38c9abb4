/*
 * Raises a UnityEvent when one specific GameObject enters this object's collider, optionally only
 * once. Awake forces the collider into trigger mode. OnTriggerEnter filters by exact GameObject
 * and passes matches to ExecuteAction, which external callers also use, so the once-only check
 * sits in one place.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class ObjectTriggerDispatcher : MonoBehaviour
{

    [System.Serializable]
    public struct TriggerSettings
    {
        [TooltipAttribute("検知対象とする特定のGameObject")]
        public GameObject targetObject;

        [TooltipAttribute("一度だけ発火させる場合はチェック")]
        public bool triggerOnce;
    }

    [HeaderAttribute("Configuration")]
    [SerializeField] private TriggerSettings settings;

    [HeaderAttribute("Events")]
    [SerializeField] private UnityEngine.Events.UnityEvent onTargetTriggerEntered;

    private bool _isFired;

    private void Awake()
    {
        if (settings.targetObject == null)
        {
            Debug.LogError($"[{name}] Target Object is not assigned. Component disabled.");
            enabled = false;
            return;
        }

        if (TryGetComponent<Collider>(out var col))
        {
            if (!col.isTrigger)
            {
                // Without trigger mode Unity sends collision messages instead of OnTriggerEnter,
                // so the event would never fire.
                col.isTrigger = true;
            }
        }
        else
        {
            Debug.LogError($"[{name}] Collider is missing. Component disabled.");
            enabled = false;
        }
    }

    private void OnEnable()
    {
        // Re-enabling the component re-arms a once-only trigger.
        _isFired = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        // 既にトリガーが引かれており、かつ一度のみ発動が有効な場合は処理を中断
        if (settings.triggerOnce && _isFired) return;

        // 接触したオブジェクトがインスペクターで指定したオブジェクトか判定
        if (other.gameObject == settings.targetObject)
        {
            ExecuteAction();
        }
    }

    /// <summary>
    /// 外部から直接アクションを実行する場合に使用
    /// </summary>
    public void ExecuteAction()
    {
        if (settings.triggerOnce && _isFired) return;

        // The flag is set even when triggerOnce is off, but it is only read when triggerOnce is
        // on.
        _isFired = true;
        onTargetTriggerEntered?.Invoke();
    }

    /// <summary>
    /// 発動状態をリセットし、再度 triggerOnce を有効にする
    /// </summary>
    public void ResetTriggerState()
    {
        _isFired = false;
    }
}
