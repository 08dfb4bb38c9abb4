/*
 * Locks a grabbed object in place, through the GrabLock component of the Autohand library, once it
 * has been held for a short delay, and unlocks it when no hand holds it any more. Each grab
 * restarts a delay coroutine that enables the lock only if the object is still held when it ends.
 * Release of the last hand, disabling, turning auto-lock off and UnlockAndRelease each stop that
 * coroutine and disable the lock.
 */
using UnityEngine;
using Autohand;

/// <summary>
/// 対象を掴んでいる状態から一定時間経過後に、その状態を物理的にロックする。
/// 未把持状態の場合は何もしない。
/// </summary>
[RequireComponent(typeof(Grabbable), typeof(GrabLock))]
[DisallowMultipleComponent]
public class PersistentGrabLatch : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField, Tooltip("掴んでからロックが完了するまでの待機時間(秒)。誤操作防止のため0.1～0.2秒を推奨")]
    private float _lockDelay = 0.15f;

    [SerializeField, Tooltip("trueの場合、猶予時間経過後に自動でロックします")]
    private bool _autoLockOnGrab = true;

    private Grabbable _grabbable;
    private GrabLock _grabLock;
    private WaitForSeconds _waitDelay;
    private Coroutine _lockCoroutine;

    private void Awake()
    {
        if (!TryGetComponent<Grabbable>(out _grabbable) || !TryGetComponent<GrabLock>(out _grabLock))
        {
            Debug.LogError($"[PersistentGrabLatch] Components missing on {name}. Disabling.", this);
            enabled = false;
            return;
        }

        // The wait object is built once here, so changing _lockDelay afterwards does not change
        // the delay.
        _waitDelay = new WaitForSeconds(_lockDelay);
        _grabLock.enabled = false;
    }

    private void OnEnable()
    {
        if (_grabbable != null)
        {
            _grabbable.OnGrabEvent += OnGrabbed;
            _grabbable.OnReleaseEvent += OnReleased;
        }
    }

    private void OnDisable()
    {
        if (_grabbable != null)
        {
            _grabbable.OnGrabEvent -= OnGrabbed;
            _grabbable.OnReleaseEvent -= OnReleased;
        }
        StopLockCoroutine();
        if (_grabLock != null) _grabLock.enabled = false;
    }

    private void OnGrabbed(Hand hand, Grabbable grabbable)
    {
        if (!_autoLockOnGrab) return;
        // A new grab restarts the delay, so grabbing again within 0.15 s postpones locking by a
        // full delay.
        StopLockCoroutine();
        _lockCoroutine = StartCoroutine(LockRoutine());
    }

    private void OnReleased(Hand hand, Grabbable grabbable)
    {
        // Releasing one of several hands keeps the lock; it is cleared only when the held count
        // reaches zero.
        if (_grabbable.HeldCount(true, true, true) == 0)
        {
            StopLockCoroutine();
            if (_grabLock != null) _grabLock.enabled = false;
        }
    }

    private System.Collections.IEnumerator LockRoutine()
    {
        yield return _waitDelay;

        if (_grabbable.IsHeld() && _grabLock != null)
        {
            _grabLock.enabled = true;
        }
        _lockCoroutine = null;
    }

    private void StopLockCoroutine()
    {
        if (_lockCoroutine != null)
        {
            StopCoroutine(_lockCoroutine);
            _lockCoroutine = null;
        }
    }

    /// <summary>
    /// デバッグや外部API用: 強制的にロック解除してリリース
    /// </summary>
    [ContextMenu("Debug Force Release")]
    public void UnlockAndRelease()
    {
        if (_grabLock == null || _grabbable == null) return;

        StopLockCoroutine();
        _grabLock.enabled = false;

        if (_grabbable.IsHeld() || _grabbable.BeingGrabbed())
        {
            // ignoreReleaseTime is raised to 0.1 only when it is zero, and only for the
            // ForceHandsRelease call; the original value is restored right after.
            var originalIgnore = _grabbable.ignoreReleaseTime;
            if (originalIgnore == 0) _grabbable.ignoreReleaseTime = 0.1f;

            _grabbable.ForceHandsRelease();
            _grabbable.ignoreReleaseTime = originalIgnore;
        }
    }

    /// <summary>
    /// 外部から自動ロックのON/OFFを制御する
    /// </summary>
    public void SetAutoLockActive(bool isActive)
    {
        _autoLockOnGrab = isActive;
        if (!isActive)
        {
            StopLockCoroutine();
            if (_grabLock != null) _grabLock.enabled = false;
        }
    }
}
