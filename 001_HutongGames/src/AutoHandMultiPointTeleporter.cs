/*
 * Moves the AutoHand player to one of a list of destination transforms, chosen by index, and can
 * do so automatically when the scene starts. Awake checks the player and the destination list,
 * then builds the wait objects for the start delay and for each delayed event ahead of time. The
 * Start coroutine waits, warps to startPointIndex, then fires the delayed events one after
 * another. WarpToIndex checks the index and passes the transform to WarpToTransform, which builds
 * the final position and rotation and hands them to the player's SetPosition.
 */
using System;
using UnityEngine;
using Autohand;
using System.Collections;
using UnityEngine.Events;

/// <summary>
/// AutoHandPlayerを指定した Transform へワープさせる汎用スクリプト。
/// 配列にTransformを登録し、インデックスを指定してワープするスタイル。
/// </summary>
[DisallowMultipleComponent]
public class AutoHandMultiPointTeleporter : MonoBehaviour
{
    [Header("AutoHand PlayerContainer")]
    [Tooltip("AutoHandPlayer本体の参照")]
    [SerializeField] private AutoHandPlayer autoHandPlayer;

    [Header("Teleport Destinations")]
    [Tooltip("ワープ先のTransformリスト。インデックスで指定してワープします")]
    [SerializeField] private Transform[] teleportPoints;

    [Header("VR Settings")]
    [Tooltip("開始時のHMDのYawを打ち消し、ワープ先の正面に向けます")]
    [SerializeField] private bool alignYawToStart = true;
    [Tooltip("回転合わせをYaw（Y軸）のみに限定します")]
    [SerializeField] private bool yawOnly = true;
    [Tooltip("Y軸の高さ補正値")]
    [SerializeField, Range(-5f, 5f)] private float manualYOffset = 0f;
    [Tooltip("HMDのTransform（Yaw補正に使用）")]
    [SerializeField] private Transform hmdTransform;
    [Tooltip("開始時にワープするteleportPointsのインデックス")]
    [SerializeField, Range(0, 20)] private int startPointIndex = 0;

    [Header("Start Warp Settings")]
    [Tooltip("シーン開始時に自動でワープするかどうか")]
    [SerializeField] private bool warpOnStart = true;
    [Tooltip("開始ワープまでの遅延時間（秒）")]
    [SerializeField, Range(0f, 5f)] private float startWarpDelay = 0.3f;

    [Header("Delayed Events On Start")]
    [Tooltip("シーン開始後のワープ完了後に順次発火するイベント")]
    [SerializeField] private DelayedUnityEvent[] delayedEvents;
    /// <summary>
    /// One step in the start sequence: its event fires delaySeconds after the previous step
    /// finished, not after the warp itself.
    /// </summary>
    [Serializable]
    private class DelayedUnityEvent
    {
        [Range(0f, 10f)] public float delaySeconds;
        public UnityEvent onDelayEvent = new UnityEvent();
    }

    [Header("Debug")]
    [SerializeField] private bool enableDebugLog = false;

    // キャッシュされた WaitForSeconds（GC アロケーション削減）
    private WaitForSeconds startWarpWait;
    private WaitForSeconds[] delayWaits;

    private void Awake()
    {
        if (autoHandPlayer == null)
        {
            Debug.LogError("[AutoHandMultiPointTeleporter] AutoHandPlayerが未設定のため停止します。", this);
            enabled = false;
            return;
        }

        if (teleportPoints == null || teleportPoints.Length == 0)
        {
            Debug.LogError("[AutoHandMultiPointTeleporter] teleportPointsが空のため停止します。", this);
            enabled = false;
            return;
        }

        // WaitForSeconds を事前に生成してキャッシュ
        if (startWarpDelay > 0f)
        {
            // The delay is read only once here, so changing startWarpDelay after Awake does not
            // change the start warp. A delay of zero leaves the wait null, and the warp then runs
            // without yielding.
            startWarpWait = new WaitForSeconds(startWarpDelay);
        }

        if (delayedEvents != null && delayedEvents.Length > 0)
        {
            delayWaits = new WaitForSeconds[delayedEvents.Length];
            for (int i = 0; i < delayedEvents.Length; i++)
            {
                // Null entries and zero delays leave a null slot, which Start treats as firing
                // right after the previous event.
                if (delayedEvents[i] != null && delayedEvents[i].delaySeconds > 0f)
                {
                    delayWaits[i] = new WaitForSeconds(delayedEvents[i].delaySeconds);
                }
            }
        }
    }

    private IEnumerator Start()
    {
        // Turning warpOnStart off also skips every delayed event, since they run only inside this
        // sequence.
        if (!warpOnStart) yield break;

        // 遅延後にワープ実行
        if (startWarpWait != null)
        {
            yield return startWarpWait;
        }
        WarpToIndex(startPointIndex);

        if (delayedEvents == null) yield break;

        // ワープ完了後に、遅延反映で順次イベント発火
        for (int i = 0; i < delayedEvents.Length; i++)
        {
            // Delays add up: entries of 1 and 2 seconds fire about 1 and 3 seconds after the warp.
            var e = delayedEvents[i];
            if (e == null) continue;

            // 必要な時だけ Wait
            if (delayWaits[i] != null)
            {
                yield return delayWaits[i];
            }

            if (enableDebugLog)
                Debug.Log($"[AutoHandMultiPointTeleporter] DelayedUnityEvent発火 (index={i})", this);

            e.onDelayEvent?.Invoke();
        }
    }


    /// <summary>
    /// 指定したインデックスのTransformへワープします。（Inspectorから指定可能）
    /// </summary>
    public void WarpToIndex(int index)
    {
        if (!enabled) return; // OFF中は動かさない

        // startPointIndex can go up to 20, which may be past the end of teleportPoints. Such an
        // index is rejected here and is logged only when debug logging is on.
        if (index < 0 || index >= teleportPoints.Length)
        {
            if (enableDebugLog) Debug.LogError($"[AutoHandMultiPointTeleporter] 指定されたインデックス {index} は範囲外です。", this);
            return;
        }

        var target = teleportPoints[index];
        WarpToTransform(target);
    }

    /// <summary>
    /// 指定したTransformにワープします。
    /// </summary>
    public void WarpToTransform(Transform target)
    {
        if (!enabled) return;

        if (target == null)
        {
            if (enableDebugLog) Debug.LogWarning("[AutoHandMultiPointTeleporter] Target Transformがnullです。", this);
            return;
        }

        Vector3 newPos = target.position;
        newPos.y += manualYOffset;

        // With yawOnly, the target's pitch and roll are dropped so the player stays upright;
        // otherwise the full rotation is used.
        Quaternion targetRot = yawOnly
            ? Quaternion.Euler(0f, target.eulerAngles.y, 0f)
            : target.rotation;

        if (alignYawToStart && hmdTransform != null)
        {
            // The HMD's local yaw is removed from the target rotation so that the rig yaw plus the
            // headset yaw equals the target yaw. For example, a target yaw of 90 with the headset
            // turned 30 gives a rig yaw of 60.
            float hmdYaw = hmdTransform.localEulerAngles.y;
            Quaternion yawAlignment = Quaternion.Inverse(Quaternion.Euler(0f, hmdYaw, 0f));
            targetRot = targetRot * yawAlignment;
        }
        else if (alignYawToStart && hmdTransform == null && enableDebugLog)
        {
            Debug.LogWarning("[AutoHandMultiPointTeleporter] hmdTransformが未設定のためYaw補正をスキップします。", this);
        }

        autoHandPlayer.SetPosition(newPos, targetRot);

        if (enableDebugLog) Debug.Log($"[AutoHandMultiPointTeleporter] ワープ完了: {target.name}", this);
    }

    /// <summary>
    /// These setters only change fields that WarpToTransform reads, so they take effect on the next
    /// warp.
    /// </summary>
    public void SetManualYOffset(float y) { manualYOffset = y; }
    public void SetAlignYawToStart(bool on) { alignYawToStart = on; }
    public void SetYawOnly(bool on) { yawOnly = on; }
}
