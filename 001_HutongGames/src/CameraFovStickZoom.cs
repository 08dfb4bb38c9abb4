/*
 * Each frame, sums the vertical axis of up to two stick actions and shifts the attached camera's
 * field of view by that amount, scaled by frame time and clamped to a range. The public methods
 * only flip a flag that Update checks; the actions themselves stay enabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;

// Controller-stick camera FOV zoom driven by Input System action references.
[RequireComponent(typeof(Camera))]
public class CameraFovStickZoom : MonoBehaviour
{
    [Header("Input Actions")]
    [SerializeField] private InputActionReference leftStickAction;
    [SerializeField] private InputActionReference rightStickAction;

    [Header("FOV Settings")]
    [SerializeField] private float zoomSpeed = 40f;
    [SerializeField] private float minFov = 25f;
    [SerializeField] private float maxFov = 90f;

    private Camera cam;
    private bool isActive = true;

    void Awake()
    {
        cam = GetComponent<Camera>();
    }

    void OnEnable()
    {
        if (leftStickAction != null) leftStickAction.action.Enable();
        if (rightStickAction != null) rightStickAction.action.Enable();
    }

    void OnDisable()
    {
        if (leftStickAction != null) leftStickAction.action.Disable();
        if (rightStickAction != null) rightStickAction.action.Disable();
    }

    void Update()
    {
        if (!isActive)
            return;

        // Both sticks add together, so two sticks pushed fully up double the rate, and opposite
        // pushes cancel out.
        float input = 0f;

        if (leftStickAction != null)
            input += leftStickAction.action.ReadValue<Vector2>().y;

        if (rightStickAction != null)
            input += rightStickAction.action.ReadValue<Vector2>().y;

        // Controllers may have tiny stick drift. Ignore tiny values.
        if (Mathf.Abs(input) < 0.01f)
            return;

        // Pushing a stick up zooms in, pushing it down zooms out.
        cam.fieldOfView -= input * zoomSpeed * Time.deltaTime;
        // With zoomSpeed 40 and input 1 at 60 fps, the field of view drops about 0.67 per frame.
        // Clamping after the step keeps it within the range even when a frame overshoots.
        cam.fieldOfView = Mathf.Clamp(cam.fieldOfView, minFov, maxFov);
    }

    public void EnableZoom()
    {
        isActive = true;
    }

    public void DisableZoom()
    {
        isActive = false;
    }

    public void SetZoomActive(bool active)
    {
        isActive = active;
    }
}
