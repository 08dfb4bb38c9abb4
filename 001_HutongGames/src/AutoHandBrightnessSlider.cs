using Autohand;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// AutoHand の PhysicsGadgetSlider をラップし、スライダー値 (-1〜1) を
/// BrightnessManager.SetExposureOffset() に橋渡しするヘルパー。
///
/// ▼ 配置先
///   スライダー窃面（PhysicsGadgetSlider） と同じ GameObject に追加する。
///   もしくは physicsSlider フィールドに任意のスライダーを割り当てる。
///
/// ▼ スライダー値 → Exposure Offset のマッピング
///   スライダー値 -1 ... 0 ... +1
///   BrightnessManager の MinOffset ... 0 ... MaxOffset にマッピングする。
///   中央 (0) がデフォルト（オフセット 0）になる。
///
/// ▼ 変更時のイベント（任意）
///   onBrightnessChanged を設定すると、値が変わるたびに発火する。
/// </summary>
[AddComponentMenu("VR Helpers/AutoHand Brightness Slider")]
public class AutoHandBrightnessSlider : MonoBehaviour
{
    // =========================================================
    //  Inspector フィールド
    // =========================================================

    [Header("AutoHand スライダー参照")]
    [Tooltip("PhysicsGadgetSlider がアタッチされた GameObject を割り当てる")]
    [SerializeField] private PhysicsGadgetSlider physicsSlider;

    /// <summary>
    /// The shift is added after mapping and then clamped, so a non-zero center loses range at one
    /// end.
    /// </summary>
    [Header("マッピング設定")]
    [Tooltip("スライダー中央（値=0）を「暗め」にしたい場合、マッピング中点をずらせます。\n通常は 0 のまま（スライダー中央 = オフセット 0）。")]
    [SerializeField] private float mappingCenter = 0f;

    /// <summary>
    /// Changes smaller than this are ignored, so the stored value moves only in steps of at least
    /// this size.
    /// </summary>
    [Tooltip("スライダー値の変化がこの閾値以上のときだけ BrightnessManager を更新する（ノイズ除去）")]
    [SerializeField] private float updateThreshold = 0.005f;

    [Header("イベント（任意）")]
    [Tooltip("輝度値が変化したときに呼ばれる。引数は Post Exposure オフセット値。")]
    public UnityEvent<float> onBrightnessChanged;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    // 内部状態
    private float _prevSliderValue = float.MaxValue;

    // =========================================================
    //  ライフサイクル
    // =========================================================

    void Start()
    {
        // フィールドが未設定なら同じ GameObject から自動取得を試みる
        if (physicsSlider == null)
            physicsSlider = GetComponent<PhysicsGadgetSlider>();

        // Both dependencies are checked once here; failing either disables the component for good.
        if (physicsSlider == null)
        {
            Debug.LogError("[AutoHandBrightnessSlider] physicsSlider が未設定です。PhysicsGadgetSlider を持つ GameObject を割り当ててください。", this);
            enabled = false;
            return;
        }

        if (BrightnessManager.Instance == null)
        {
            Debug.LogWarning("[AutoHandBrightnessSlider] BrightnessManager が見つかりません。シーンに BrightnessManager を配置してください。", this);
            enabled = false;
            return;
        }

        if (enableDebugLog)
            Debug.Log("[AutoHandBrightnessSlider] 初期化完了。", this);
    }

    void FixedUpdate()
    {
        if (physicsSlider == null || BrightnessManager.Instance == null) return;

        // AutoHand スライダーの現在値 (-1〜1) を取得
        float sliderValue = physicsSlider.GetValue();

        // 閾値以下の変化はスキップ（ノイズ除去）
        if (Mathf.Abs(sliderValue - _prevSliderValue) < updateThreshold) return;
        // The baseline updates only when a change passes the threshold, so slow drift accumulates
        // until it crosses it.
        _prevSliderValue = sliderValue;

        // スライダー値 (-1〜1) → BrightnessManager の Post Exposure オフセット値にマッピング
        float offset = SliderToOffset(sliderValue);

        // 即時反映（Lerp なし）
        BrightnessManager.Instance.SetExposureOffset(offset);

        // イベント発火
        onBrightnessChanged?.Invoke(offset);

        if (enableDebugLog)
            Debug.Log($"[AutoHandBrightnessSlider] スライダー値: {sliderValue:F3} → Exposure: {offset:F2}", this);
    }

    // =========================================================
    //  プライベートメソッド
    // =========================================================

    /// <summary>
    /// スライダー値 (-1〜1) を BrightnessManager の MinOffset〜MaxOffset にマッピング。
    /// 中央値 0 は mappingCenter を加味した Lerp(0.5) に相当する。
    /// </summary>
    private float SliderToOffset(float sliderValue01)
    {
        BrightnessManager bm = BrightnessManager.Instance;
        // スライダー値を 0〜1 に正規化してから Lerp
        float t = (sliderValue01 + 1f) / 2f;
        return Mathf.Clamp(Mathf.Lerp(bm.MinOffset, bm.MaxOffset, t) + mappingCenter,
                           bm.MinOffset, bm.MaxOffset);
    }
}
