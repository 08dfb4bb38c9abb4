/*
 * Raises a UnityEvent when a collider on one of the configured layers enters this object's
 * trigger, or when ExecuteAction is called directly. A single fired flag blocks repeat firing when
 * triggerOnce is set, and both entry paths check it. The flag is cleared when the component is
 * enabled or when ResetTriggerState is called.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// レイヤーベースの接触検知と、専用UnityEventによる柔軟な外部処理の実行用コンポーネント。
/// </summary>
[RequireComponent(typeof(Collider))]
public class LayerTriggerDispatcher : MonoBehaviour
{
    [Header("Configuration")]
    [SerializeField] private TriggerSettings settings;

    [Header("Events")]
    [Tooltip("指定したレイヤーが接触した際に呼び出されます。")]
    [SerializeField] private UnityEvent onTriggerEntered = null;

    private bool _isFired = false;

    private void Awake()
    {
        if (TryGetComponent<Collider>(out var col))
        {
            if (!col.isTrigger)
            {
                // Forced on because OnTriggerEnter is only delivered for trigger colliders.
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
        // Re-enabling the component re-arms a one-shot trigger.
        _isFired = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (settings.triggerOnce && _isFired) return;

        // レイヤー判定
        int otherLayerMask = 1 << other.gameObject.layer;
        // Example: an object on layer 8 gives 1 << 8 = 256, which matches only if bit 8 is set in
        // targetLayer.
        if ((otherLayerMask & settings.targetLayer) != 0)
        {
            ExecuteAction();
        }
    }

    /// <summary>
    /// 外部（UnityEvent/タイムライン等）から接触トリガーを手動発行する場合に使用。
    /// 重複発火防止判定込み。
    /// </summary>
    public void ExecuteAction()
    {
        if (settings.triggerOnce && _isFired) return;

        // The flag is set even when triggerOnce is off, but it only blocks calls once triggerOnce
        // is on.
        _isFired = true;
        onTriggerEntered?.Invoke();
    }

    /// <summary>
    /// 発火状態を手動でリセットします。
    /// </summary>
    public void ResetTriggerState()
    {
        _isFired = false;
    }

    [System.Serializable]
    public struct TriggerSettings
    {
        [Tooltip("検知対象のレイヤーマスク")]
        public LayerMask targetLayer;

        [Tooltip("一度だけ発火させる場合はチェック")]
        public bool triggerOnce;
    }
}
