/*
 * Every frame, copies each registered gauge's currentValue into its Slider and writes partName
 * into its label. Start makes each assigned group object visible once. A null field only skips its
 * own update.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 全タグのゲージ表示＋ラベル表示管理
/// 親オブジェクトごと非表示対応
/// </summary>
public class SensitivityGaugeUIManager : MonoBehaviour
{
    [System.Serializable]
    public class GaugeUISet
    {
        [Header("感度ゲージ本体")]
        public VRMassageGaugeController gauge;       // 感度を受け取るゲージ

        [Header("Slider（UI）")]
        public Slider slider;                        // ゲージスライダー

        [Header("部位名表示（TMP対応）")]
        public TMP_Text labelTMP;                    // 部位名テキスト

        [Header("グループ親オブジェクト（Panel/行全体など・未設定でもOK）")]
        public GameObject groupObject;               // 表示・非表示共通（未設定でもエラーにはならない）

        [Header("部位名（任意）")]
        public string partName = "あたま";           // デフォルト値（Inspectorでも編集可能）
    }

    [Header("全部位のゲージUIセット（任意数登録可）")]
    public System.Collections.Generic.List<GaugeUISet> allGauges = new System.Collections.Generic.List<GaugeUISet>();

    [Header("デバッグログ出力")]
    public bool enableDebugLog = false;

    void Start()
    {
        foreach (var set in allGauges)
        {
            // Entries without a groupObject are left alone, so it may stay unset.
            if (set.groupObject != null)
                set.groupObject.SetActive(true); // Start時点では全て可視化
        }
    }

    void Update()
    {
        foreach (var set in allGauges)
        {
            // Both gauge and slider are needed. The Slider clamps the copied value to its own min
            // and max.
            if (set.gauge != null && set.slider != null)
                set.slider.value = set.gauge.currentValue;

            // The label is rewritten every frame, so changing partName at runtime shows on the
            // next frame.
            if (set.labelTMP != null)
                set.labelTMP.text = set.partName;
        }
    }
}
