/*
 * Passes progress to a PistonController under the sender name "Gate" unless locked, so it is
 * applied only while that controller's active handle name is "Gate".
 */
using UnityEngine;

public class PistonInputGate : MonoBehaviour
{
    [Header("Target")]
    [SerializeField] private PistonController targetController;

    [Header("State")]
    [SerializeField] private bool isLocked;

    private void Awake()
    {
        if (targetController == null) TryGetComponent(out targetController);
    }

    public void SetLock(bool locked)
    {
        isLocked = locked;
    }

    public void ReceiveProgress(float progress)
    {
        if (isLocked || targetController == null) return;
        targetController.ReceiveProgress("Gate", progress);
    }
}
