/*
 * Waits a set delay, then sets each listed GameObject active or inactive in list order, all within
 * one frame. TriggerToggle is the entry point and keeps a single running coroutine, so a new
 * trigger cancels a pending one and restarts the delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class ObjectToggleData
{
    public GameObject targetObject;
    public bool enableOnTrigger = true; // トグル動作後にどう設定するか
}

public class DelayObjectEnableToggle : MonoBehaviour
{
    [Header("対象オブジェクトと設定（順番実行）")]
    public List<ObjectToggleData> objectsToToggle = new List<ObjectToggleData>();

    [Header("ディレイ（秒）")]
    [Min(0f)]
    public float delaySeconds = 1f;

    [Header("ログ出力を有効にする")]
    public bool enableDebugLog = false;

    private Coroutine toggleCoroutine;

    // トリガー呼び出し
    public void TriggerToggle()
    {
        // Stopping the pending coroutine means rapid triggers produce one toggle pass, timed from
        // the last trigger.
        if (toggleCoroutine != null)
        {
            StopCoroutine(toggleCoroutine);
        }
        toggleCoroutine = StartCoroutine(ToggleObjectsAfterDelay());
    }

    private IEnumerator ToggleObjectsAfterDelay()
    {
        // With a zero delay there is no yield, so the whole pass runs synchronously inside
        // StartCoroutine.
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        for (int i = 0; i < objectsToToggle.Count; i++)
        {
            var data = objectsToToggle[i];
            // Null entries or missing targets are skipped, so one bad slot does not stop the rest
            // of the list.
            if (data == null || data.targetObject == null)
            {
                if (enableDebugLog)
                {
                    Debug.LogWarning($"[DelayToggle] 無効なオブジェクトがリストに含まれています（インデックス {i}）", this);
                }
                continue;
            }

            data.targetObject.SetActive(data.enableOnTrigger);

            if (enableDebugLog)
            {
                string state = data.enableOnTrigger ? "有効化" : "無効化";
                Debug.Log($"[DelayToggle] {data.targetObject.name} を {state} しました", this);
            }
        }

        // Clearing the handle at the end keeps TriggerToggle from stopping a coroutine that has
        // already finished.
        toggleCoroutine = null;
    }
}
