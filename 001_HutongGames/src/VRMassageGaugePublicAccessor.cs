/*
 * Keeps a list of tag and value pairs. GetSensitivity reads them and SetSensitivity writes them,
 * clamping values to 0 to 100.
 */
using UnityEngine;
using System.Collections.Generic;

public class VRMassageGaugePublicAccessor : MonoBehaviour
{
    // -----------------------
    // 感度（各部位）
    // -----------------------
    [System.Serializable]
    public class SensitivityData
    {
        public string tag;
        [Range(0f, 100f)]
        public float value;
    }

    [Header("部位ごとの感度データ")]
    public List<SensitivityData> sensitivityList = new List<SensitivityData>();

    /// <summary>
    /// 指定タグの現在感度値を取得
    /// </summary>
    public float GetSensitivity(string tag)
    {
        foreach (var data in sensitivityList)
        {
            // Linear search: the first entry with an exactly equal tag wins, and unknown tags read
            // as 0.
            if (data.tag == tag)
            {
                return data.value;
            }
        }
        return 0f;
    }

    /// <summary>
    /// 指定タグの感度を直接設定（デバッグやイベント用）
    /// </summary>
    public void SetSensitivity(string tag, float value)
    {
        foreach (var data in sensitivityList)
        {
            if (data.tag == tag)
            {
                data.value = Mathf.Clamp(value, 0f, 100f);
                return;
            }
        }
        // An unknown tag is appended as a new entry, so setting a value creates the entry on
        // demand.
        sensitivityList.Add(new SensitivityData { tag = tag, value = Mathf.Clamp(value, 0f, 100f) });
    }
}
