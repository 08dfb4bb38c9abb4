/*
 * Drives two sliders and their integer labels from two sources, each giving a 0..100 percentage:
 * the awaken value of a BrushLevelCoordinator3Way and the sensitivity progress of a
 * GlobalSensitivityGaugeSimple. OnEnable fills in missing sources, subscribes to their
 * *Value100Changed events, zeroes the UI and pulls the current values; OnDisable unsubscribes.
 * Each percentage can be clamped, is mapped onto the slider's own min..max range, and is floored
 * for the label. Level-change handlers can snap a slider back to zero. Execution order 200 runs
 * its frame callbacks after the sensitivity gauge's order of 50.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[DisallowMultipleComponent]
[AddComponentMenu("Game/UI/Global Gauges Slider Binder")]
// ★GlobalSensitivityGaugeSimple(=Order 50) より後に実行して、最新値を受け取る
[DefaultExecutionOrder(200)]
public class GlobalGaugesSliderBinder : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private Slider awakenSlider;       // 覚醒（Brush）
    [SerializeField] private Slider sensitivitySlider;  // 感度（Global Sensitivity）

    [SerializeField]
    [Tooltip("覚醒ゲージの値表示（整数切り捨て）")]
    private TextMeshProUGUI awakenText;

    [SerializeField]
    [Tooltip("感度ゲージの値表示（整数切り捨て）")]
    private TextMeshProUGUI sensitivityText;

    [Header("参照元 (自動購読)")]
    [SerializeField]
    [Tooltip("覚醒の送信元（BrushLevelCoordinator3Way）。未指定なら自動検索します。")]
    public BrushLevelCoordinator3Way awakenSource;

    [SerializeField]
    [Tooltip("感度の送信元（GlobalSensitivityGaugeSimple）。未指定なら自動検索します。")]
    public GlobalSensitivityGaugeSimple sensitivitySource;

    [Header("Clamp/Normalize")]
    [SerializeField] private bool clamp = true;
    [SerializeField, Tooltip("参照元が未指定の場合に自動で検索します")] private bool autoFindSources = true;
    [SerializeField, Tooltip("見つからなかった時にログを出す")] private bool logIfMissing = true;

    [Header("レベルアップ時のUI即時0リセット")]
    [SerializeField, Tooltip("レベルアップ（または進捗リセット）の通知を受け取ったら、対応するスライダーを即座に0にします")]
    private bool resetUIOnLevelUp = true;

    [Header("デバッグ")]
    [SerializeField, Tooltip("デバッグログを出力（初期OFF）")] private bool enableDebugLog = false;

    /// <summary>
    /// These flags stop AddListener from running twice for the same source, because Subscribe is
    /// reached from both OnEnable and RebindNow.
    /// </summary>
    private bool subscribedAwaken = false;
    private bool subscribedSensitivity = false;

    void OnEnable()
    {
        TryAutoBindSources();
        // Subscribe already pulls the current values, and OnEnable then zeroes the UI and pulls
        // them again. The end state is the sources' current values, or zero for any source that is
        // missing.
        Subscribe();

        // 有効化直後に0へ初期化（前回の値が残らないように）
        if (awakenSlider) awakenSlider.value = 0f;
        if (sensitivitySlider) sensitivitySlider.value = 0f;
        if (awakenText) awakenText.text = "0";
        if (sensitivityText) sensitivityText.text = "0";

        // 参照元の現在値を反映
        RefreshFromSources();
    }

    void OnDisable()
    {
        Unsubscribe();
    }

    // ===== 自動参照解決 =====
    void TryAutoBindSources()
    {
        if (autoFindSources)
        {
            if (!awakenSource)
            {
                // The true argument makes the search include inactive objects. It runs only for
                // empty fields, so a reference set in the Inspector is kept.
                awakenSource = FindObjectOfType<BrushLevelCoordinator3Way>(true);
            }
            if (!sensitivitySource)
            {
                sensitivitySource = FindObjectOfType<GlobalSensitivityGaugeSimple>(true);
            }
        }

        if (logIfMissing)
        {
            // These warnings are logged even when autoFindSources is off.
            if (!awakenSource) Debug.LogWarning("[GlobalGaugesSliderBinder] AwakenSource が見つかりませんでした。", this);
            if (!sensitivitySource) Debug.LogWarning("[GlobalGaugesSliderBinder] SensitivitySource が見つかりませんでした。", this);
        }
    }

    // ===== イベント購読 =====
    void Subscribe()
    {
        if (awakenSource != null && !subscribedAwaken)
        {
            awakenSource.onAwakenValue100Changed.AddListener(SetAwakenPercent);
            subscribedAwaken = true;
            DebugLog("[Bind] awakenSource に購読しました。");
        }

        if (sensitivitySource != null && !subscribedSensitivity)
        {
            sensitivitySource.onSensitivityValue100Changed.AddListener(SetSensitivityPercent);
            subscribedSensitivity = true;
            DebugLog("[Bind] sensitivitySource に購読しました。");
        }

        // 現在値の取り込み（参照側のイベントが無効時にも効くように）
        RefreshFromSources();
    }

    void Unsubscribe()
    {
        if (awakenSource != null && subscribedAwaken)
        {
            awakenSource.onAwakenValue100Changed.RemoveListener(SetAwakenPercent);
            subscribedAwaken = false;
            DebugLog("[Unbind] awakenSource の購読を解除しました。");
        }

        if (sensitivitySource != null && subscribedSensitivity)
        {
            sensitivitySource.onSensitivityValue100Changed.RemoveListener(SetSensitivityPercent);
            subscribedSensitivity = false;
            DebugLog("[Unbind] sensitivitySource の購読を解除しました。");
        }
    }

    // ===== 手動再バインド（参照先を差し替えた直後に呼ぶ） =====
    [ContextMenu("Rebind Sources Now")]
    void RebindNow()
    {
        // Unsubscribing first removes the listeners from the old references. TryAutoBindSources
        // fills only empty or destroyed fields, so a rebind picks a new source only when the old
        // field has been cleared.
        Unsubscribe();
        TryAutoBindSources();
        Subscribe();
    }

    // ===== UIリセット系 =====

    /// <summary>覚醒UIを即座に0%へ（レベル内）</summary>
    public void ResetAwakenUI()
    {
        SetAwakenPercent(0f);
        DebugLog("[UI] ResetAwakenUI -> 0%");
    }

    /// <summary>感度UIを即座に0%へ（レベル内）</summary>
    public void ResetSensitivityUI()
    {
        SetSensitivityPercent(0f);
        DebugLog("[UI] ResetSensitivityUI -> 0%");
    }

    /// <summary>両方0%へ</summary>
    public void ResetBothUI()
    {
        ResetAwakenUI();
        ResetSensitivityUI();
        DebugLog("[UI] ResetBothUI -> 0%, 0%");
    }

    /// <summary>
    /// GlobalSensitivityGaugeSimple.onSensitivityLevelChanged に接続して使います。
    /// newLevel: 新しいレベル（受け側で0リセットするだけ。値は使わなくてもOK）
    /// </summary>
    public void OnSensitivityLevelChanged_Int(int newLevel)
    {
        // The newLevel argument is ignored; only resetUIOnLevelUp decides whether the slider
        // resets.
        if (resetUIOnLevelUp)
        {
            ResetSensitivityUI();
        }
    }

    /// <summary>
    /// 覚醒レベルの変化通知に接続して使います。
    /// （覚醒レベルが上がった瞬間に覚醒スライダーを0に）
    /// </summary>
    public void OnAwakenLevelChanged_Int(int newLevel)
    {
        if (resetUIOnLevelUp)
        {
            ResetAwakenUI();
        }
    }

    /// <summary>
    /// もし「レベルが変わったら両方0に」したい場合用。
    /// </summary>
    public void OnAnyLevelChanged_Int(int newLevel)
    {
        if (resetUIOnLevelUp)
        {
            ResetBothUI();
        }
    }

    // ===== API: 値更新（0～100%を入力） =====

    public void SetAwakenPercent(float v)
    {
        // With clamp off, only the label sees unclamped values, because MapPercentToSlider clamps
        // again. For example, 120 shows "120" while the slider sits at its max.
        float p = clamp ? Mathf.Clamp(v, 0f, 100f) : v;
        if (awakenSlider)
        {
            awakenSlider.value = MapPercentToSlider(p, awakenSlider);
        }

        if (awakenText)
        {
            // The value is floored, so 99.9 shows "99". With clamp off, -0.5 would show "-1".
            int pInt = Mathf.FloorToInt(p);
            awakenText.text = pInt.ToString();
        }
    }

    public void SetSensitivityPercent(float v)
    {
        float p = clamp ? Mathf.Clamp(v, 0f, 100f) : v;
        if (sensitivitySlider)
        {
            sensitivitySlider.value = MapPercentToSlider(p, sensitivitySlider);
        }

        if (sensitivityText)
        {
            int pInt = Mathf.FloorToInt(p);
            sensitivityText.text = pInt.ToString();
        }
    }

    // ===== ユーティリティ =====
    float MapPercentToSlider(float percent, Slider slider)
    {
        if (!slider) return 0f;

        float p = Mathf.Clamp(percent, 0f, 100f);
        float min = slider.minValue;
        float max = slider.maxValue;

        // 同値回避
        if (Mathf.Approximately(max - min, 0f)) return min;

        // For example, 25% on a 0..1 slider gives 0.25, and on a 0..200 slider it gives 50.
        return Mathf.Lerp(min, max, p / 100f);
    }

    void RefreshFromSources()
    {
        if (awakenSource)
        {
            // The current value is read directly, so the UI matches the source even when no change
            // event has fired yet.
            float v = awakenSource.GetCurrentAwaken100(); // 0~100
            SetAwakenPercent(v);
        }
        if (sensitivitySource)
        {
            float v = sensitivitySource.GetCurrentSensitivityProgress100(); // 0~100
            SetSensitivityPercent(v);
        }
    }

    private void DebugLog(string msg)
    {
        if (!enableDebugLog) return;
        Debug.Log("[GlobalGaugesSliderBinder] " + msg, this);
    }
}
