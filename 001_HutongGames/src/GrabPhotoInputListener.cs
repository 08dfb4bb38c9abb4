/*
 * Turns an input action into photo captures, but only while this object is held. OnGrab and
 * OnRelease are meant to be wired to grab events: they set the held flag and add or remove the
 * action's performed handler, enabling or disabling the action along with it. OnDisable also
 * removes the handler. Each press passes through OnPhotoInput, which checks the held flag and the
 * manager's photo limit before calling TakePhoto.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class GrabPhotoInputListener : MonoBehaviour
{
    [Header("InputActionReference (撮影トリガー用)")]
    public InputActionReference photoInputAction;

    [Header("撮影マネージャー")]
    public VRPhotoCaptureManager photoCaptureManager;

    [Header("デバッグログ出力")]
    public bool enableDebugLog = false;

    /// <summary>
    /// Set by OnGrab and cleared by OnRelease. OnPhotoInput ignores input while this is false, even
    /// if a callback still arrives.
    /// </summary>
    private bool isGrabbed = false;

    private void Awake()
    {
        // Falls back to a manager on the same GameObject. If there is none it stays null, and
        // presses are then ignored.
        if (photoCaptureManager == null)
        {
            photoCaptureManager = GetComponent<VRPhotoCaptureManager>();
        }
    }

    private void OnEnable()
    {
        // Grab中にだけ購読するため、ここでは何もしない
    }

    private void OnDisable()
    {
        UnsubscribeInput();
    }

    /// <summary>
    /// OnGrabイベント（InspectorでOnGrab()と紐付け）
    /// </summary>
    public void OnGrab()
    {
        isGrabbed = true;
        SubscribeInput();
        Log("掴み開始: 入力監視開始");
    }

    /// <summary>
    /// OnReleaseイベント（InspectorでOnRelease()と紐付け）
    /// </summary>
    public void OnRelease()
    {
        isGrabbed = false;
        UnsubscribeInput();
        Log("掴み解除: 入力監視解除");
    }

    private void SubscribeInput()
    {
        if (photoInputAction != null && photoInputAction.action != null)
        {
            photoInputAction.action.performed += OnPhotoInput;
            photoInputAction.action.Enable();
        }
        else
        {
            Log("photoInputActionが未設定です。", true);
        }
    }

    private void UnsubscribeInput()
    {
        if (photoInputAction != null && photoInputAction.action != null)
        {
            photoInputAction.action.performed -= OnPhotoInput;
            // Disable acts on the action itself, so any other subscriber of the same action also
            // stops receiving it until it is enabled again.
            photoInputAction.action.Disable();
        }
    }

    private void OnPhotoInput(InputAction.CallbackContext ctx)
    {
        if (!isGrabbed)
        {
            return;
        }
        if (photoCaptureManager == null)
        {
            return;
        }

        // Checks the limit here so the refusal can be logged. TakePhoto makes the same check again
        // itself.
        if (!photoCaptureManager.CanTakePhoto())
        {
            Log("撮影上限です！これ以上撮影できません。");
            return;
        }

        photoCaptureManager.TakePhoto();
        Log("TakePhoto() 発火しました");
    }

    private void Log(string msg, bool isError = false)
    {
        // When logging is off, error messages such as the missing-action warning are silenced too.
        if (!enableDebugLog) return;
        if (isError)
        {
            Debug.LogError("[GrabPhotoInputListener] " + msg);
        }
        else
        {
            Debug.Log("[GrabPhotoInputListener] " + msg);
        }
    }
}
