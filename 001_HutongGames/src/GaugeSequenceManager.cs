/*
 * Keeps at most one gauge of an ordered list active. ActivateGauge turns the chosen index on,
 * resets it and turns every other non-null gauge off, while ActivateNextGauge advances from the
 * last activated index until the list ends. Start activates startIndex first.
 */
using System.Collections.Generic;
using UnityEngine;

public class GaugeSequenceManager : MonoBehaviour
{
    [Header("■ 開始インデックス")]
    [SerializeField] private int startIndex = 0;

    [Header("■ デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    [Header("■ 管理するゲージ（順番）")]
    [SerializeField]
    private List<TriggerGaugeSlider> gauges = new List<TriggerGaugeSlider>();

    /// <summary>
    /// -1 means none has been activated yet, so ActivateNextGauge from this state activates index
    /// 0.
    /// </summary>
    private int currentIndex = -1;

    private void Start()
    {
        // 起動時に開始 index にする
        ActivateGauge(startIndex);
    }

    /// <summary>
    /// 次のゲージに移る（成功イベントから呼ぶ）
    /// </summary>
    public void ActivateNextGauge()
    {
        int nextIndex = currentIndex + 1;

        if (nextIndex >= gauges.Count)
        {
            if (enableDebugLog)
                Debug.Log("[GaugeSequenceManager] All gauges finished", this);
            return;
        }

        ActivateGauge(nextIndex);
    }

    /// <summary>
    /// index 指定でゲージをON / 他OFF
    /// </summary>
    public void ActivateGauge(int index)
    {
        // Out-of-range indices, including a startIndex past the list, leave every gauge and
        // currentIndex unchanged.
        if (index < 0 || index >= gauges.Count)
            return;

        for (int i = 0; i < gauges.Count; i++)
        {
            if (gauges[i] == null)
                continue;

            bool isTarget = (i == index);

            gauges[i].gameObject.SetActive(isTarget);

            if (isTarget)
            {
                // The chosen gauge is switched active before ResetGauge is called on it.
                gauges[i].ResetGauge();
            }
        }

        currentIndex = index;

        if (enableDebugLog)
            Debug.Log($"[GaugeSequenceManager] Activated Gauge Index : {index}", this);
    }
}
