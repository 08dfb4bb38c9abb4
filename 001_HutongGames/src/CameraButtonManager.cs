/*
 * Connects a list of UI buttons to camera indices and switches the camera through
 * CameraManager.Instance when one is clicked. Start subscribes each button and gives it the
 * default color. A click resets every listed button to the default color and marks the clicked one
 * with the selected color. It then switches either at once or, with useFadeEffect on, after a
 * coroutine waits fadeDuration seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraButtonManager : MonoBehaviour
{
    [System.Serializable]
    public class CameraButton
    {
        public Button button;
        public int cameraIndex;
    }

    [Tooltip("カメラ切り替えボタンのリスト")]
    public List<CameraButton> cameraButtons = new List<CameraButton>();

    [Tooltip("選択されたボタンの色")]
    public Color selectedButtonColor = Color.yellow;

    [Tooltip("非選択状態のボタンの色")]
    public Color defaultButtonColor = Color.white;

    [Tooltip("フェードの持続時間（秒）")]
    public float fadeDuration = 1.0f;

    [Tooltip("カメラ切り替え時にフェードエフェクトを使用するかどうか")]
    public bool useFadeEffect = false;

    private Button lastClickedButton;

    void Start()
    {
        foreach (CameraButton cameraButton in cameraButtons)
        {
            // Each foreach iteration has its own cameraButton variable, so every listener passes
            // its own entry rather than the last one in the list.
            cameraButton.button.onClick.AddListener(() => OnButtonClick(cameraButton));
            SetButtonColor(cameraButton.button, defaultButtonColor);
        }
    }

    private void OnButtonClick(CameraButton clickedCameraButton)
    {
        if (!ValidateInputs(clickedCameraButton.cameraIndex))
        {
            return;
        }

        // Colors change before the switch, so in fade mode the new button is highlighted
        // fadeDuration seconds before the camera actually changes.
        UpdateButtonColors(clickedCameraButton.button);

        if (useFadeEffect)
        {
            // Each click starts its own coroutine and none is stopped, so two quick clicks both
            // switch, in click order, each after its own wait.
            StartCoroutine(FadeAndSwitchCamera(clickedCameraButton.cameraIndex));
        }
        else
        {
            SwitchCamera(clickedCameraButton.cameraIndex);
        }
    }

    private void UpdateButtonColors(Button clickedButton)
    {
        foreach (CameraButton cameraButton in cameraButtons)
        {
            SetButtonColor(cameraButton.button, defaultButtonColor);
        }

        SetButtonColor(clickedButton, selectedButtonColor);
        lastClickedButton = clickedButton;
    }

    private void SetButtonColor(Button button, Color color)
    {
        Image buttonImage = button.GetComponent<Image>();
        if (buttonImage != null)
        {
            buttonImage.color = color;
        }
    }

    private System.Collections.IEnumerator FadeAndSwitchCamera(int cameraIndex)
    {
        yield return new WaitForSeconds(fadeDuration);
        SwitchCamera(cameraIndex);
    }

    private void SwitchCamera(int cameraIndex)
    {
        CameraManager.Instance.SwitchCamera(cameraIndex);
        Debug.Log($"カメラを {cameraIndex} に切り替えました。");
    }

    private bool ValidateInputs(int cameraIndex)
    {
        return true;
    }
}
