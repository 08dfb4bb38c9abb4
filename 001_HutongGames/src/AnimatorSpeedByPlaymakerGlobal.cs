/*
 * Polls a named PlayMaker global float on a coroutine every updateInterval seconds and turns it
 * into Animator.speed. On each tick, if the value reaches any threshold pair, the speed becomes
 * the largest fixedSpeed among the matched pairs. Otherwise the value is remapped linearly, with
 * clamping, from mapMin..mapMax to speedMin..speedMax. The coroutine is started from OnEnable or
 * Start while isActive is set and stopped in OnDisable. Activate starts it again, while Deactivate
 * only clears the flag, so the loop keeps waiting but skips work. The Animator is written only
 * when the computed speed differs from the cached currentSpeed.
 */
using System.Collections;
using UnityEngine;
using HutongGames.PlayMaker;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

/// <summary>
/// Playmakerグローバル変数の値から、Animatorの再生速度を周期的に更新する。
/// 特定のしきい値以上では、Animatorの再生速度を固定速度にすることが可能。
/// 機能のON/OFFはPlaymakerから外部呼び出しで切り替え可能。
/// </summary>
public class AnimatorSpeedByPlaymakerGlobal : MonoBehaviour
{
    [Header("Playmakerグローバル変数名")]
    public string playmakerGlobalFloatName = "SpeedControl";

    [Header("対象Animator")]
    public Animator targetAnimator;

    [Header("グローバル変数の値をマッピングする範囲")]
    public float mapMin = 0f;
    public float mapMax = 1f;

    [Header("マッピング後のAnimator.speedの範囲")]
    public float speedMin = 0f;
    public float speedMax = 1f;

    [Header("更新間隔（秒、負荷軽減用）")]
    [Range(0.01f, 1f)]
    public float updateInterval = 0.1f;

    [System.Serializable]
    public class ThresholdSpeedPair
    {
        [Tooltip("グローバル変数のしきい値（これ以上で固定速度に移行）")]
        public float threshold = 1f;
        [Tooltip("しきい値以上でAnimator.speedをこの値に固定")]
        public float fixedSpeed = 1f;
    }

    [Header("しきい値以上で固定速度にする設定（複数指定可能）")]
    public ThresholdSpeedPair[] thresholdSpeedPairs;

    [Header("機能ON/OFF")]
    public bool isActive = true;

    [Header("Debug")]
    public bool enableDebugLog = false;

    /// <summary>
    /// Last speed this component wrote, seeded from the Animator in Start. If something else
    /// changes Animator.speed, it is not overwritten until the computed speed differs from this
    /// cached value.
    /// </summary>
    private float currentSpeed;
    private bool isFixedSpeed = false;
    private float fixedSpeedValue = 0f;

    private Coroutine updateRoutine;

    private void Start()
    {
        if (targetAnimator == null)
        {
            targetAnimator = GetComponent<Animator>();
        }

        // Seeding from the live speed means the first tick writes only if the computed value
        // differs from what the Animator already has.
        currentSpeed = (targetAnimator != null) ? targetAnimator.speed : 0f;

        if (isActive)
        {
            StartUpdating();
        }
    }

    private void OnEnable()
    {
        // On the first enable OnEnable runs before Start, so the coroutine usually starts here and
        // the later call in Start does nothing because of the guard in StartUpdating.
        if (isActive && updateRoutine == null)
        {
            StartUpdating();
        }
    }

    private void OnDisable()
    {
        StopUpdating();
    }

    /// <summary>
    /// 更新処理の開始
    /// </summary>
    private void StartUpdating()
    {
        if (updateRoutine == null)
        {
            updateRoutine = StartCoroutine(UpdateSpeedRoutine());
            if (enableDebugLog)
                Debug.Log("[AnimatorSpeedByPlaymakerGlobal] 更新処理開始");
        }
    }

    /// <summary>
    /// 更新処理の停止
    /// </summary>
    private void StopUpdating()
    {
        if (updateRoutine != null)
        {
            StopCoroutine(updateRoutine);
            // Clearing the handle is what lets StartUpdating launch a fresh coroutine on the next
            // enable or Activate.
            updateRoutine = null;
            if (enableDebugLog)
                Debug.Log("[AnimatorSpeedByPlaymakerGlobal] 更新処理停止");
        }
    }

    /// <summary>
    /// 定期的に速度更新を行うコルーチン
    /// </summary>
    private IEnumerator UpdateSpeedRoutine()
    {
        while (true)
        {
            // The loop keeps running while isActive is false, so reactivating needs no restart if
            // the coroutine is already alive.
            if (isActive)
            {
                UpdateSpeed();
            }
            // updateInterval is read on every pass, so changing it at runtime takes effect from
            // the next wait.
            yield return new WaitForSeconds(updateInterval);
        }
    }

    /// <summary>
    /// Playmakerグローバル変数の値に基づくAnimator再生速度更新処理
    /// </summary>
    private void UpdateSpeed()
    {
        FsmFloat fsmFloat = PlayMakerGlobals.Instance.Variables.GetFsmFloat(playmakerGlobalFloatName);
        if (fsmFloat == null)
        {
            if (enableDebugLog)
                Debug.LogWarning("[AnimatorSpeedByPlaymakerGlobal] PlaymakerグローバルFloat '" + playmakerGlobalFloatName + "' が見つかりません");
            return;
        }

        float globalValue = fsmFloat.Value;

        // Reset on every tick so the result depends only on the current global value, not on
        // earlier ticks.
        isFixedSpeed = false;
        fixedSpeedValue = 0f;

        // Every pair whose threshold is at or below the value matches, and the highest fixedSpeed
        // wins. For example, with pairs (1, 2) and (2, 1.5) and a value of 2.5, both match and the
        // speed becomes 2.
        for (int i = 0; i < thresholdSpeedPairs.Length; i++)
        {
            var pair = thresholdSpeedPairs[i];
            if (globalValue >= pair.threshold)
            {
                isFixedSpeed = true;
                fixedSpeedValue = Mathf.Max(fixedSpeedValue, pair.fixedSpeed);
            }
        }

        // Thresholds are evaluated before this check, so the fields above are updated even when
        // there is no Animator.
        if (targetAnimator == null) return;

        if (isFixedSpeed)
        {
            if (currentSpeed != fixedSpeedValue)
            {
                currentSpeed = fixedSpeedValue;
                targetAnimator.speed = currentSpeed;
                if (enableDebugLog)
                    Debug.Log($"[AnimatorSpeedByPlaymakerGlobal] 固定速度に変更: {currentSpeed}");
            }
        }
        else
        {
            // Example: with mapMin 0, mapMax 10, speedMin 0.5 and speedMax 2, a value of 5 gives t
            // = 0.5 and a speed of 1.25. A value of 12 is clamped to t = 1, giving a speed of 2.
            float mappedSpeed = Mathf.Lerp(speedMin, speedMax, Mathf.InverseLerp(mapMin, mapMax, globalValue));
            if (!Mathf.Approximately(currentSpeed, mappedSpeed))
            {
                currentSpeed = mappedSpeed;
                targetAnimator.speed = currentSpeed;
                if (enableDebugLog)
                    Debug.Log($"[AnimatorSpeedByPlaymakerGlobal] マッピング速度に変更: {currentSpeed}");
            }
        }
    }

    /// <summary>
    /// 機能をON（Playmaker等から呼び出し可）
    /// </summary>
    public void Activate()
    {
        if (!isActive)
        {
            isActive = true;
            // Safe to call while a coroutine already exists, because StartUpdating returns early
            // when the handle is set.
            StartUpdating();
            if (enableDebugLog)
                Debug.Log("[AnimatorSpeedByPlaymakerGlobal] 機能ON");
        }
    }

    /// <summary>
    /// 機能をOFF（Playmaker等から呼び出し可）
    /// </summary>
    public void Deactivate()
    {
        if (isActive)
        {
            // The coroutine stays alive and the Animator keeps whatever speed was last written;
            // nothing is restored.
            isActive = false;
            if (enableDebugLog)
                Debug.Log("[AnimatorSpeedByPlaymakerGlobal] 機能OFF");
        }
    }
}
