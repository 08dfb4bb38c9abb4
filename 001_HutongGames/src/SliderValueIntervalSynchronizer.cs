/*
 * Polls the Slider on this object at a fixed interval and copies its value, optionally mirrored,
 * into a second Slider without raising that slider's change events. OnEnable starts the polling
 * coroutine and OnDisable stops it. The coroutine writes only when the source value has changed
 * since its last write.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// 手動VR操作を反映する本体スライダー（Source）の数値を一定間隔でポーリングし、
/// モバイルVR負荷を抑えながら演出用のUIスライダー（Target）へ即時同期（通知なし）するコンポーネント。
/// </summary>
[RequireComponent(typeof(Slider))]
public class SliderValueIntervalSynchronizer : MonoBehaviour
{
    [Header("Synchronization Targets")]
    [SerializeField]
    [Tooltip("同期先のUIスライダー。値のみを通知なしで同期します。")]
    private Slider targetSlider;

    // 本体スライダー（Source）のキャッシュ
    private Slider sourceSlider;

    [Header("Rotation Settings")]
    [SerializeField]
    [Tooltip("同期先スライダーの値を反転（1.0 - 値）させるフラグ。円形スライダーの回転方向が逆の場合に有効化。")]
    private bool invertTargetValue = true;

    [Header("Interval Settings")]
    [SerializeField]
    [Range(0.02f, 0.5f)]
    [Tooltip("同期を実行する時間間隔（秒）。モバイルVR負荷軽減のため0.1秒程度を推奨。")]
    private float syncInterval = 0.1f;

    // メモリ確保（ガベージ発生）を抑えるためのキャッシュオブジェクト
    private WaitForSeconds waitObject;
    private Coroutine syncCoroutine;
    
    // 前回反映したソースの値を保持し、同一値の重複処理を回避
    private float lastSyncedValue;

    private void Awake()
    {
        // 自コンポーネントからSourceスライダーを取得
        if (!TryGetComponent(out sourceSlider))
        {
            Debug.LogError($"[{name}] Slider component is missing on this GameObject.", this);
            enabled = false;
            return;
        }

        if (targetSlider == null)
        {
            Debug.LogError($"[{name}] Target Slider is not assigned in the inspector.", this);
            enabled = false;
            return;
        }

        // インターバルをキャッシュ
        waitObject = new WaitForSeconds(syncInterval);
    }

    private void OnEnable()
    {
        // 有効化時は必ず初回同期を行う
        lastSyncedValue = float.NaN;
        syncCoroutine = StartCoroutine(SyncRoutine());
    }

    private void OnDisable()
    {
        if (syncCoroutine != null)
        {
            StopCoroutine(syncCoroutine);
            syncCoroutine = null;
        }
    }

    /// <summary>
    /// 指定されたインターバルで無限ループを回し、Sourceの値が変更されていればTargetに反映するコルーチン。
    /// </summary>
    private IEnumerator SyncRoutine()
    {
        while (true)
        {
            float currentSourceValue = sourceSlider.value;

            // 値が変更された場合のみ演算と代入を実行
            if (!Mathf.Approximately(currentSourceValue, lastSyncedValue))
            {
                // Mirrors within the source slider's range: min 0, max 1, value 0.3 gives 0.7; min
                // 0, max 100, value 20 gives 80.
                float calculatedValue = invertTargetValue 
                    ? (sourceSlider.maxValue + sourceSlider.minValue) - currentSourceValue 
                    : currentSourceValue;

                // 通知を発生させないよう SetValueWithoutNotify を使用（ガベージ・イベント負荷ゼロ）
                targetSlider.SetValueWithoutNotify(calculatedValue);

                // The raw source value is stored, not the mirrored one, because the next
                // comparison is made against the source.
                lastSyncedValue = currentSourceValue;
            }

            yield return waitObject;
        }
    }
}
