/*
 * Moves the VR say dialog vertically by the offset from DialogPositionSettingsManager. Awake
 * records the dialog's original local Y once. The current offset is then applied on enable and
 * again in Start, and OnVerticalOffsetChanged updates it while subscribed. The _isSubscribed flag
 * keeps OnEnable and Start from adding the handler twice and makes OnDisable and OnDestroy
 * unsubscribe only once.
 */
using Fungus;
using UnityEngine;

/// <summary>
/// Say Dialog For VR の Y 位置を設定マネージャーの値で補正する。
/// </summary>
[AddComponentMenu("VR Helpers/Fungus Say Dialog Vertical Position Applier")]
[RequireComponent(typeof(SayDialogForVR))]
public class FungusSayDialogVerticalPositionApplier : MonoBehaviour
{
    /// <summary>
    /// Falls back to the SayDialogForVR on the same object when left empty in the inspector.
    /// </summary>
    [SerializeField]
    private SayDialogForVR sayDialogForVR;

    /// <summary>
    /// The unmodified Y that every offset is added to, so offsets replace each other rather than
    /// accumulating.
    /// </summary>
    private float _baseLocalPositionY;
    private bool _isSubscribed;

    /// <summary>
    /// Without the dialog, the component turns itself off, so OnEnable and Start never run their
    /// logic.
    /// </summary>
    private void Awake()
    {
        if (sayDialogForVR == null)
        {
            sayDialogForVR = GetComponent<SayDialogForVR>();
        }

        if (sayDialogForVR == null)
        {
            Debug.LogError("[FungusSayDialogVerticalPositionApplier] SayDialogForVR が見つかりません。", this);
            enabled = false;
            return;
        }

        _baseLocalPositionY = sayDialogForVR.localPosition.y;
    }

    private void OnEnable()
    {
        SubscribeToSettings();
        ApplyCurrentOffset();
    }

    /// <summary>
    /// If the manager did not yet exist during OnEnable, subscribing and applying again here picks
    /// it up.
    /// </summary>
    private void Start()
    {
        // 起動順依存を避けるために Start でも再適用する。
        SubscribeToSettings();
        ApplyCurrentOffset();
    }

    private void OnDisable()
    {
        UnsubscribeFromSettings();
    }

    private void OnDestroy()
    {
        UnsubscribeFromSettings();
    }

    private void SubscribeToSettings()
    {
        if (_isSubscribed)
        {
            return;
        }

        // With no manager instance there is nothing to subscribe to, and the flag stays false so a
        // later call can try again.
        DialogPositionSettingsManager settingsManager = DialogPositionSettingsManager.Instance;
        if (settingsManager == null)
        {
            return;
        }

        settingsManager.VerticalOffsetChanged += OnVerticalOffsetChanged;
        _isSubscribed = true;
    }

    /// <summary>
    /// The flag is cleared even when the manager is already gone, so a later subscribe starts
    /// fresh.
    /// </summary>
    private void UnsubscribeFromSettings()
    {
        if (!_isSubscribed)
        {
            return;
        }

        DialogPositionSettingsManager settingsManager = DialogPositionSettingsManager.Instance;
        if (settingsManager != null)
        {
            settingsManager.VerticalOffsetChanged -= OnVerticalOffsetChanged;
        }

        _isSubscribed = false;
    }

    /// <summary>
    /// Example: base Y 1.2 and offset -0.3 give a dialog Y of 0.9; without a manager the offset is
    /// 0 and Y returns to 1.2.
    /// </summary>
    private void ApplyCurrentOffset()
    {
        if (sayDialogForVR == null)
        {
            return;
        }

        DialogPositionSettingsManager settingsManager = DialogPositionSettingsManager.Instance;
        float verticalOffset = settingsManager != null ? settingsManager.VerticalOffset : 0f;
        sayDialogForVR.localPosition.y = _baseLocalPositionY + verticalOffset;
    }

    /// <summary>
    /// Same calculation as ApplyCurrentOffset, using the value passed with the event.
    /// </summary>
    private void OnVerticalOffsetChanged(float verticalOffset)
    {
        if (sayDialogForVR != null)
        {
            sayDialogForVR.localPosition.y = _baseLocalPositionY + verticalOffset;
        }
    }
}
