/*
 * Selects the controller's active handle by name or clears the selection; both do nothing without
 * a controller.
 */
using UnityEngine;

public class PistonSetSwitcher : MonoBehaviour
{
    [SerializeField] private PistonController controller;

    public void SwitchByName(string handleName)
    {
        if (controller != null) controller.SetTargetByName(handleName);
    }

    public void ResetSelection()
    {
        if (controller != null) controller.ShowAllHandles();
    }
}
