/*
 * Sets the dialog text and at once forces a layout rebuild of the background, so its size follows
 * the new text within the same frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DynamicDialogResizer : MonoBehaviour
{
    public Text dialogText; // セリフテキスト
    public RectTransform dialogBackground; // 背景画像

    void Start()
    {
        UpdateDialogSize("初期メッセージ");
    }

    public void UpdateDialogSize(string newText)
    {
        dialogText.text = newText;
        LayoutRebuilder.ForceRebuildLayoutImmediate(dialogBackground);
    }
}
