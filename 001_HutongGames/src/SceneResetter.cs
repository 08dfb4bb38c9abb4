/*
 * Reloads the active scene by its build index when PageDown is pressed, checking both the legacy
 * Input class and the Input System keyboard, which is skipped when no keyboard exists. The shared
 * flag means a press seen by both still triggers a single reload.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class SceneResetter : MonoBehaviour
{
    void Update()
    {
        bool resetPressed = false;

        // 1. Input.GetKeyDown(KeyCode.PageDown)
        if (Input.GetKeyDown(KeyCode.PageDown))
        {
            resetPressed = true;
        }

        // 2. Keyboard.current.pageDownKey
        if (Keyboard.current != null && Keyboard.current.pageDownKey.wasPressedThisFrame)
        {
            resetPressed = true;
        }

        // リセットが決定されたら実行
        if (resetPressed)
        {
            ResetSceneNow();
        }
    }

    // 即リセットの公開メソッド
    public void ResetSceneNow()
    {
        Debug.Log("Scene Resetting...");
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
