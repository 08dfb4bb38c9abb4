/*
 * Opens a fixed product web page in the default browser through Application.OpenURL.
 */
using UnityEngine;

public class ProductPageOpener : MonoBehaviour
{
    public void OpenProductPage()
    {
        // 指定されたURLをデフォルトのブラウザで開く
        Application.OpenURL("https://products.example/page");
    }
}
