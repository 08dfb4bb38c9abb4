/*
 * Makes this object's collider a trigger on a kinematic, gravity-free body and raises an event
 * when the configured target or one of its descendants enters it. After each firing, two locks
 * block further firings. One is a cooldown that a coroutine clears after coolTime seconds. The
 * other, used when useExternalReset is on, is cleared only by ResetFireLock. Direct calls to
 * ExecuteTrigger obey the same locks.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 特定のターゲットとの接触を検知してUnityEventを実行する極限最適化コンポーネント
/// </summary>
[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(Rigidbody))]
public class SpecificTriggerEventDispatcher : MonoBehaviour
{
    [Header("Target Settings")]
    [SerializeField]
    [Tooltip("反応させたい相手（例：固定されたターゲットなど）")]
    private GameObject targetObject;

    [Header("Optimization & Rules")]
    [SerializeField]
    [Range(0f, 10f)] 
    private float coolTime = 0.2f; 

    [SerializeField]
    private bool useExternalReset = true;

    [Header("Event Settings")]
    [SerializeField]
    private UnityEvent onTriggerActivated;

    [Header("Debug Status")]
    [SerializeField]
    private bool debugLogEnabled = true;

    [SerializeField]
    private string currentStatus = "Ready"; 

    // --- 内部制御変数 ---
    private bool _isCoolingDown;
    private bool _isWaitingForReset;
    /// <summary>
    /// Built once in Awake, so editing coolTime at runtime does not change the wait.
    /// </summary>
    private WaitForSeconds _waitCoolTime;

    /// <summary>
    /// 他のスクリプトから参照するためのプロパティ
    /// </summary>
    public GameObject TargetObject => targetObject;

    private void Awake()
    {
        if (targetObject == null)
        {
            enabled = false;
            return;
        }

        if (TryGetComponent(out Collider col))
        {
            col.isTrigger = true;
        }
        
        // Kinematic Rigidbodyの設定
        if (TryGetComponent(out Rigidbody rb))
        {
            rb.isKinematic = true;
            rb.useGravity = false;
        }

        _waitCoolTime = new WaitForSeconds(coolTime);
    }

    private void Update()
    {
        // Copies the lock flags into a serialized string every frame so they can be viewed in the
        // Inspector.
        if (_isCoolingDown) currentStatus = "Cooling Down...";
        else if (_isWaitingForReset) currentStatus = "Waiting for ResetZone";
        else currentStatus = "Ready";
    }

    private void OnTriggerEnter(Collider other)
    {
        bool isTarget = (other.gameObject == targetObject || 
                         other.transform.IsChildOf(targetObject.transform));

        if (!isTarget) return;

        if (_isCoolingDown || _isWaitingForReset) return;

        if (debugLogEnabled) Debug.Log("<color=green>[" + name + "]</color> ターゲット接触！イベント実行");
        
        ExecuteTrigger();
    }

    public void ResetFireLock()
    {
        if (debugLogEnabled) Debug.Log("<color=white>[" + name + "]</color> ResetZoneによりロック解除");
        _isWaitingForReset = false;
        _isCoolingDown = false;
        
        // Stopping all coroutines also cancels a pending cooldown, whose flag was just cleared
        // above.
        StopAllCoroutines();
    }

    public void ExecuteTrigger()
    {
        if (_isCoolingDown || _isWaitingForReset) return;

        _isCoolingDown = true;
        // The locks are set before listeners run, so a listener that calls ExecuteTrigger again
        // returns early.
        if (useExternalReset) _isWaitingForReset = true;

        onTriggerActivated?.Invoke();

        // A coroutine cannot start on an inactive object, so the cooldown is dropped at once; the
        // reset lock, if set, still holds.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(CoolDownRoutine());
        }
        else
        {
            _isCoolingDown = false;
        }
    }

    private void OnDisable()
    {
        // Deactivating the object kills the cooldown coroutine, so its flag is cleared here.
        if (!gameObject.activeInHierarchy) _isCoolingDown = false;
    }

    private IEnumerator CoolDownRoutine()
    {
        yield return _waitCoolTime;
        _isCoolingDown = false;
    }
}
