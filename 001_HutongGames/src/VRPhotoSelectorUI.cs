/*
 * Shows the capture manager's photos as thumbnails with a remaining count, and reports which one
 * the user picks. Start subscribes to onPhotoTaken to refresh the count and thumbnails after each
 * capture, does one refresh immediately, and binds each select button to its slot index. A click
 * on a filled slot stores that index and raises onPhotoSelected with the photo.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class VRPhotoSelectorUI : MonoBehaviour
{
    [Header("撮影マネージャー")]
    public VRPhotoCaptureManager photoManager;

    [Header("残り撮影可能枚数表示")]
    public TMP_Text photoCountText;

    [Header("サムネイル（RawImage×5）")]
    public RawImage[] thumbnailImages;

    [Header("選択ボタン（Button×5）")]
    public Button[] selectButtons;

    [Header("未撮影時のダミー画像")]
    public Texture2D placeholderTexture;

    [Header("選択時イベント（画像を渡す）")]
    public UnityEvent<Texture2D> onPhotoSelected;

    [Header("デバッグログ")]
    public bool enableDebugLog = false;

    private int selectedPhotoIndex = -1;

    private void Start()
    {
        if (photoManager != null)
        {
            // The texture argument is ignored, because both refresh methods reread photoList
            // directly.
            photoManager.onPhotoTaken.AddListener(_ =>
            {
                UpdatePhotoCountUI();
                UpdateThumbnails();
            });
        }

        UpdatePhotoCountUI();
        UpdateThumbnails();

        for (int i = 0; i < selectButtons.Length; i++)
        {
            // A for loop shares one variable across iterations, so it is copied here to give each
            // button's lambda its own index.
            int idx = i;
            selectButtons[i].onClick.AddListener(() => OnSelectPhoto(idx));
        }
    }

    public void UpdatePhotoCountUI()
    {
        if (photoCountText != null && photoManager != null)
        {
            // Example: with a limit of 5 and 2 photos taken, the text shows 3.
            int remain = photoManager.photoLimit - photoManager.photoList.Count;
            photoCountText.text = remain.ToString();
        }
    }

    public void UpdateThumbnails()
    {
        if (photoManager == null || thumbnailImages == null) return;

        for (int i = 0; i < thumbnailImages.Length; i++)
        {
            // Slots past the photo count show the placeholder at 30% alpha.
            if (i < photoManager.photoList.Count)
            {
                thumbnailImages[i].texture = photoManager.photoList[i];
                thumbnailImages[i].color = Color.white;
            }
            else
            {
                thumbnailImages[i].texture = placeholderTexture;
                thumbnailImages[i].color = new Color(1,1,1,0.3f);
            }
        }
    }

    private void OnSelectPhoto(int index)
    {
        if (photoManager == null) return;
        var photos = photoManager.photoList;
        // Clicks on slots not yet photographed are refused with an error log.
        if (index < 0 || index >= photos.Count)
        {
            Log("まだ撮影されていないスロットです", true);
            return;
        }
        // The index is stored, not the texture, so GetSelectedPhoto returns whatever is at that
        // index now, or null if the list has shrunk.
        selectedPhotoIndex = index;
        Texture2D selected = photos[selectedPhotoIndex];
        Log($"選択: {selectedPhotoIndex + 1}枚目");
        onPhotoSelected?.Invoke(selected);
    }

    public Texture2D GetSelectedPhoto()
    {
        if (photoManager != null &&
            selectedPhotoIndex >= 0 &&
            selectedPhotoIndex < photoManager.photoList.Count)
        {
            return photoManager.photoList[selectedPhotoIndex];
        }
        return null;
    }

    private void Log(string msg, bool isError = false)
    {
        if (!enableDebugLog) return;
        if (isError) Debug.LogError("[VRPhotoSelectorUI] " + msg);
        else Debug.Log("[VRPhotoSelectorUI] " + msg);
    }
}
