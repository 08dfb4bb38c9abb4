/*
 * Sets a TMP text and shows this GameObject only when the message is non-empty; a null or empty
 * message hides it.
 */
using UnityEngine;
using TMPro;

public class SubDialog : MonoBehaviour
{
    [SerializeField] private TMP_Text subText;

    /// <summary>
    /// 任意のメッセージを表示する
    /// </summary>
    public void SetText(string message)
    {
        if (subText == null) return;

        subText.text = message;

        // テキストが空ならオブジェクト自体を非表示にする
        gameObject.SetActive(!string.IsNullOrEmpty(message));
    }
}
