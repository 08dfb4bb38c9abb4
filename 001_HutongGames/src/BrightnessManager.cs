/*
 * Brightens the image by writing a user-chosen offset, added to a fixed base value, into Post
 * Exposure on a URP Color Adjustments override of an assigned Volume. Awake keeps a single
 * instance and keeps it and the Volume alive across scene loads. It then finds the Color
 * Adjustments in the profile and restores the saved offset from PlayerPrefs. SetExposureOffset and
 * ResetToDefault both go through ApplyOffset, which clamps, overrides exposure and saves. If the
 * Volume or its Color Adjustments is missing, later calls change nothing.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// 街シーンを明るくするための Post Exposure オフセット管理コンポーネント。
///
/// ┌─ BrightnessOverrideVolume の Inspector 設定 ─────────────────────────────┐
/// │  1. Volume: Is Global ✅  /  Priority: 10 以上  /  Weight: 1             │
/// │  2. Profile: New Profile で新規作成                                      │
/// │  3. Add Override ▸ Post-processing ▸ Color Adjustments                  │
/// │  4. Color Adjustments の Post Exposure だけ ✅ チェック                  │
/// │  5. Contrast / Color Filter / Hue / Saturation のチェックは外しておく       │
/// └──────────────────────────────────────────────────────────────────────────┘
///
/// ┌─ BrightnessManager の Inspector 設定 ────────────────────────────────────┐
/// │  Brightness Override Volume  →  BrightnessOverrideVolume をドラッグ       │
/// │  Base Exposure               →  元の Volume 値を入力（例: -2.0）          │
/// │  Default Offset              →  起動時の初期オフセット（0 = 変更しない）   │
/// └──────────────────────────────────────────────────────────────────────────┘
/// </summary>
[AddComponentMenu("VR Helpers/Brightness Manager")]
public class BrightnessManager : MonoBehaviour
{
    // ----- インスペクタ設定 -----

    [Header("Post Processing")]
    [Tooltip(
        "Color Adjustments のみを有効にした専用 Global Volume を割り当てる。\n" +
        "Priority は既存 Volume より高く設定すること（例: 10）。")]
    [SerializeField] private Volume brightnessOverrideVolume;

    /// <summary>
    /// The final exposure is baseExposure plus the clamped offset, so with the defaults it stays
    /// between baseExposure - 3 and baseExposure + 3.
    /// </summary>
    [Header("ベース露出値")]
    [Tooltip(
        "シーン元々の Post Exposure 値。この値にユーザーのオフセットを加算して最終値を決定する。\n" +
        "例: 元のVolumeが -2 なら -2 を設定 → スライダー +1 で最終値 -1 になる。")]
    [SerializeField] private float baseExposure = 0f;

    /// <summary>
    /// Used when no value is saved under the key, and by ResetToDefault; it is clamped like any
    /// other input.
    /// </summary>
    [Tooltip("オフセット初期値（0 = 変更なし）")]
    [SerializeField] private float defaultOffset = 0f;

    [Header("オフセット範囲")]
    [Tooltip("ユーザーが調整できる Post Exposure オフセットの最小値")]
    [SerializeField] private float minOffset = -3f;

    [Tooltip("ユーザーが調整できる Post Exposure オフセットの最大値")]
    [SerializeField] private float maxOffset = 3f;

    /// <summary>
    /// Changing the key makes startup ignore earlier saved offsets and fall back to defaultOffset.
    /// </summary>
    [Header("PlayerPrefs")]
    [Tooltip("PlayerPrefs に保存する際のキー名")]
    [SerializeField] private string playerPrefsKey = "BG2_BrightnessOffset";

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    // ----- プロパティ -----

    public static BrightnessManager Instance { get; private set; }

    /// <summary>現在のオフセット値（UI スライダー同期用）。</summary>
    public float ExposureOffset => _currentOffset;
    /// <summary>
    /// These expose the same range ApplyOffset clamps to, so a slider can be bounded to match.
    /// </summary>
    public float MinOffset      => minOffset;
    public float MaxOffset      => maxOffset;

    // ----- 内部状態 -----
    private ColorAdjustments _colorAdjustments;
    /// <summary>
    /// Holds the clamped value, not the raw input, and stays 0 until ApplyOffset first succeeds.
    /// </summary>
    private float           _currentOffset;

    // ----- ライフサイクル -----

    private void Awake()
    {
        // A second instance, for example from reloading the scene that contains this object,
        // destroys its whole GameObject and returns before touching Instance or the Volume.
        if (Instance != null && Instance != this)
        {
            if (enableDebugLog)
                Debug.LogWarning("[BrightnessManager] 重複インスタンスを破棄します。", this);
            Destroy(gameObject);
            return;
        }

        Instance = this;

        DontDestroyOnLoad(gameObject);

        // Brightness Override Volume のバリデーション
        if (brightnessOverrideVolume == null)
        {
            Debug.LogError(
                "[BrightnessManager] brightnessOverrideVolume が未設定です。" +
                "専用 Global Volume を Inspector に割り当ててください。", this);
            return;
        }

        // 別階層にある Volume もシーンを跨いで維持する
        if (brightnessOverrideVolume.transform.root != transform.root)
        {
            // Detaching makes the Volume a root object so DontDestroyOnLoad applies to it; when it
            // shares this object's root it already survives with it.
            brightnessOverrideVolume.transform.SetParent(null);
            DontDestroyOnLoad(brightnessOverrideVolume.gameObject);
            
            if (enableDebugLog)
                Debug.Log("[BrightnessManager] BrightnessOverrideVolume を DontDestroyOnLoad に移動しました。", this);
        }

        // Volume Profile から Color Adjustments を取得する
        if (!brightnessOverrideVolume.profile.TryGet(out _colorAdjustments))
        {
            Debug.LogError(
                "[BrightnessManager] 割り当てた Volume Profile に Color Adjustments が含まれていません。", this);
            return;
        }

        // 起動時に前回値を復元する
        float loaded = Mathf.Clamp(PlayerPrefs.GetFloat(playerPrefsKey, defaultOffset), minOffset, maxOffset);
        // No save here, since the value was just read from PlayerPrefs.
        ApplyOffset(loaded, saveToPrefs: false);

        if (enableDebugLog)
            Debug.Log($"[BrightnessManager] 起動完了。オフセット = {loaded}", this);
    }

    private void OnDestroy()
    {
        // Only the registered instance clears Instance, so a destroyed duplicate leaves the live
        // one in place.
        if (Instance == this)
            Instance = null;
    }

    // ----- Public API -----

    /// <summary>
    /// スライダー等から呼び出して露出オフセットを設定する。
    /// </summary>
    /// <param name="offset">設定値。<see cref="MinOffset"/> ～ <see cref="MaxOffset"/> の範囲でクランプされる。</param>
    public void SetExposureOffset(float offset)
    {
        ApplyOffset(offset, saveToPrefs: true);
    }

    /// <summary>オフセットをデフォルト値にリセットする（スライダーの D ボタン等から呼べる）。</summary>
    public void ResetToDefault()
    {
        ApplyOffset(defaultOffset, saveToPrefs: true);

        if (enableDebugLog)
            Debug.Log("[BrightnessManager] デフォルト値にリセットしました。", this);
    }

    // ----- 内部処理 -----

    private void ApplyOffset(float offset, bool saveToPrefs)
    {
        // Without Color Adjustments, calls return without updating _currentOffset or PlayerPrefs.
        if (_colorAdjustments == null) return;

        _currentOffset = Mathf.Clamp(offset, minOffset, maxOffset);

        // 最終値 = ベース値 + オフセット
        float finalValue = baseExposure + _currentOffset;
        // Override also sets the parameter's override state, so the value takes effect even if
        // Post Exposure was left unchecked in the profile.
        _colorAdjustments.postExposure.Override(finalValue);

        if (saveToPrefs)
        {
            PlayerPrefs.SetFloat(playerPrefsKey, _currentOffset);
            // Writes to disk on every call, including each slider change.
            PlayerPrefs.Save();
        }

        if (enableDebugLog)
            Debug.Log(
                $"[BrightnessManager] ベース({baseExposure:F2}) + オフセット({_currentOffset:F2}) = 最終値({finalValue:F2})", this);
    }
}
