/*
 * Once ArmForOneContactWindow is called, this component forwards its own trigger contact with the
 * single targetCollider object to a TriggerUnityEvent through that component's Force methods. Its
 * Enter and Exit events then fire at once rather than at its next interval check. The window
 * closes on exit, on disable, or after armWindowSeconds of unscaled time with no entry.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class HeadKissTriggerReliabilityBridge : MonoBehaviour
{
    [SerializeField]
    private TriggerUnityEvent targetTrigger;

    [SerializeField]
    private GameObject targetCollider;

    [SerializeField, Min(0.1f)]
    private float armWindowSeconds = 2f;

    private bool armed;
    private bool entered;
    private float armDeadline;

    private void Awake()
    {
        if (targetTrigger == null)
        {
            targetTrigger = GetComponent<TriggerUnityEvent>();
        }
    }

    private void Update()
    {
        // The deadline only counts while nothing has entered; after an entry the window stays open
        // until the target exits or this component is disabled.
        if (armed && !entered && Time.unscaledTime >= armDeadline)
        {
            Disarm();
        }
    }

    private void OnDisable()
    {
        Disarm();
    }

    public void ArmForOneContactWindow()
    {
        armed = true;
        entered = false;
        armDeadline = Time.unscaledTime + armWindowSeconds;
    }

    private void OnTriggerEnter(Collider other)
    {
        TryEnter(other);
    }

    private void OnTriggerStay(Collider other)
    {
        // Stay also tries, so a target already overlapping when armed still enters; repeats fire
        // nothing more because the forced enter fires only while IsInside is false.
        TryEnter(other);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!armed || !entered || !IsTarget(other) || targetTrigger == null)
        {
            return;
        }

        targetTrigger.ForceTriggerExitByCollider(other);
        Disarm();
    }

    private void TryEnter(Collider other)
    {
        if (!armed || !IsTarget(other) || targetTrigger == null)
        {
            return;
        }

        targetTrigger.ForceTriggerEnterByCollider(other);
        entered = true;
    }

    private bool IsTarget(Collider other)
    {
        return other != null && targetCollider != null && other.gameObject == targetCollider;
    }

    private void Disarm()
    {
        armed = false;
        entered = false;
        armDeadline = 0f;
    }
}
