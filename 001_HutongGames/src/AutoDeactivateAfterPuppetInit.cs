/*
 * Waits waitFrames frames after Start, then hides targetToDeactivate, but only if the PuppetMaster
 * already reports itself initiated. Otherwise it only logs an optional warning. The check runs
 * once, so a PuppetMaster that initializes later is never checked again.
 */
using UnityEngine;
using RootMotion.Dynamics;

public class AutoDeactivateAfterPuppetInit : MonoBehaviour
{
    [Header("対象のPuppetMaster")]
    public PuppetMaster puppetMaster;

    [Header("非表示にする対象（通常は親オブジェクト）")]
    public GameObject targetToDeactivate;

    [Header("PuppetMaster初期化待ちフレーム数（0で即実行）"), Range(0, 5)]
    public int waitFrames = 1;

    [Header("デバッグログを出力するか")]
    public bool enableDebugLog = false;

    void Start()
    {
        StartCoroutine(DeactivateAfterInit());
    }

    System.Collections.IEnumerator DeactivateAfterInit()
    {
        // 引数で指定された分、フレーム待つ
        for (int i = 0; i < waitFrames; i++)
        {
            yield return null;
        }

        // With waitFrames at 0 the loop is skipped, and this check runs inside Start itself.
        if (puppetMaster != null && puppetMaster.initiated)
        {
            if (enableDebugLog)
            {
                Debug.Log("[AutoDeactivateAfterPuppetInit] 初期化完了後に非表示処理を実行");
            }

            if (targetToDeactivate != null)
            {
                targetToDeactivate.SetActive(false);
            }
        }
        else
        {
            if (enableDebugLog)
            {
                Debug.LogWarning("[AutoDeactivateAfterPuppetInit] PuppetMasterがまだ初期化されていません");
            }
        }
    }
}
