/*
 * Moves an AutoHand player to a start pose after the scene starts, then runs a list of timed
 * UnityEvents. The Start coroutine waits startWarpDelay seconds and warps through
 * WarpToStartPosition if a start Transform is set. It then walks delayedEvents in order, and each
 * wait adds to the ones before it. WarpToStartPosition takes the position from the start Transform
 * plus a vertical offset, and the rotation from either its yaw alone or its full rotation. It can
 * also remove the headset's current local yaw, then passes position and rotation to the player's
 * SetPosition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Autohand;

/// <summary>
/// AutoHand PlayerContainer を Startからwaitの後指定位置へワープ。
/// さらに登録した遅延時間ごとに任意の処理を実行できるUnityEvent対応。
/// </summary>
[DisallowMultipleComponent]
public class AutoHandPlayerStartPositionSetter : MonoBehaviour
{
    [Header("AutoHand PlayerContainer本体（AutoHandPlayerコンポーネント）")]
    public AutoHandPlayer autoHandPlayer;

    [Header("初期位置・回転を指定するTransform")]
    public Transform startPositionTransform;

    /// <summary>
    /// A value of zero or less skips the wait, so the warp happens during the first run of Start.
    /// </summary>
    [Header("初期ワープディレイ（秒）※0.2〜0.5推奨")]
    public float startWarpDelay = 0.3f;

    [Header("向き補正設定")]
    [Tooltip("開始時、HMDの現在Yawを打ち消し、startPositionの向きに正対させます")]
    public bool alignYawToStart = true;
    [Tooltip("回転はYaw(垂直軸)のみ合わせる。オフで完全一致（Pitch/Roll含む）")]
    public bool yawOnly = true;
    [Header("HMD(頭)のTransform（AutoHandプレイヤー配下のVRカメラ推奨）")]
    [Tooltip("未設定だとYaw補正ができず、起動時のHMD向きが残る場合があります")]
    public Transform hmdTransform;

    [Header("Y軸オフセット（例：-1.6 でピッタリ。0なら補正なし）")]
    public float manualYOffset = 0f;

    [Header("デバッグログ出力（ONでログ出力）")]
    public bool enableDebugLog = false;

    [System.Serializable]
    public class DelayedUnityEvent
    {
        /// <summary>
        /// Each delay counts from the previous event, not from scene start. Negative values are
        /// treated as zero.
        /// </summary>
        public float delaySeconds = 0f;
        public UnityEvent onDelayEvent = new UnityEvent();
    }

    [Header("シーン開始後に遅延発火したいUnityEvent群（順に全て実行されます）")]
    public List<DelayedUnityEvent> delayedEvents = new List<DelayedUnityEvent>();

    IEnumerator Start() {
        if (startWarpDelay > 0f)
            yield return new WaitForSeconds(startWarpDelay);

        // A missing player ends the coroutine, so none of the delayed events run either. A missing
        // start Transform only skips the warp.
        if (autoHandPlayer == null) {
            if (enableDebugLog) Debug.LogError("[AHStartSetter] AutoHandPlayerが未設定です", this);
            yield break;
        }
        if (startPositionTransform == null) {
            if (enableDebugLog) Debug.LogWarning("[AHStartSetter] startPositionTransform未設定（ワープせず開始）", this);
        } else {
            WarpToStartPosition();
        }

        // 登録されているDelayedUnityEventを順番に遅延発火
        if (delayedEvents != null) {
            for (int i = 0; i < delayedEvents.Count; i++) {
                var evt = delayedEvents[i];
                if (evt == null) continue;
                // Example: delays of 1, 0 and 2 fire the events at about 1 s, 1 s and 3 s after
                // the warp.
                float wait = (evt.delaySeconds > 0f) ? evt.delaySeconds : 0f;
                if (wait > 0)
                    yield return new WaitForSeconds(wait);

                if (enableDebugLog) Debug.Log($"[AHStartSetter] DelayedUnityEvent発火 (delay={wait})", this);
                evt.onDelayEvent?.Invoke();
            }
        }
    }

    /// <summary>
    /// startPositionTransform位置＋manualYOffset（Y補正）＋HMDのYaw補正
    /// </summary>
    public void WarpToStartPosition() {
        if (autoHandPlayer == null) {
            if (enableDebugLog) Debug.LogError("[AHStartSetter] AutoHandPlayerが未設定です", this);
            return;
        }
        if (startPositionTransform == null) {
            if (enableDebugLog) Debug.LogWarning("[AHStartSetter] startPositionTransformが未設定のためWarp中止", this);
            return;
        }

        // 位置＋オフセット
        Vector3 warpPosition = startPositionTransform.position + new Vector3(0, manualYOffset, 0);

        // 回転（Yawのみオプション）
        Quaternion warpRotation = yawOnly
            ? Quaternion.Euler(0f, startPositionTransform.eulerAngles.y, 0f)
            : startPositionTransform.rotation;

        // HMDのYaw補正
        if (alignYawToStart) {
            // Multiplying by the inverse of the headset's local yaw cancels the turn the headset
            // adds inside the rig. Example: a start yaw of 90 and a headset local yaw of 30 give
            // the player a yaw of 60. With the headset as a child of the player, it then faces 90.
            if (hmdTransform != null) {
                float currentHmdYaw = hmdTransform.localEulerAngles.y;
                Quaternion rawH = Quaternion.Inverse(Quaternion.Euler(0f, currentHmdYaw, 0f));
                warpRotation = warpRotation * rawH;
            } else {
                if (enableDebugLog) Debug.LogWarning("[AHStartSetter] hmdTransform未設定のためYaw補正スキップ（起動時のHMD向きが残る可能性）", this);
            }
        }

        // プレイヤー移動
        autoHandPlayer.SetPosition(warpPosition, warpRotation);

        // When yawOnly is on, the logged yaw is the start Transform's yaw, so it does not include
        // the headset correction.
        if (enableDebugLog) Debug.Log($"[AHStartSetter] プレイヤーワープ完了 pos={warpPosition}, rot(y)={(yawOnly ? startPositionTransform.eulerAngles.y : warpRotation.eulerAngles.y):F1}, yawOnly={yawOnly}, alignYawToStart={alignYawToStart}", this);
    }

    /// <summary>
    /// 任意Transformへ即時ワープ（startPositionTransformを上書きして使用）
    /// </summary>
    public void WarpToTransform(Transform target) {
        if (target == null) {
            if (enableDebugLog) Debug.LogWarning("[AHStartSetter] WarpToTransform: targetがnull", this);
            return;
        }
        // The target replaces startPositionTransform for good, so later calls to
        // WarpToStartPosition also use it.
        startPositionTransform = target;
        WarpToStartPosition();
    }

    /// <summary>
    /// manualYOffset（Y座標オフセット）を動的変更
    /// </summary>
    public void SetManualYOffset(float y) {
        // These setters only change options. They move nothing themselves and take effect on the
        // next warp.
        manualYOffset = y;
        if (enableDebugLog)
            Debug.Log($"[AHStartSetter] manualYOffsetを {y} に設定", this);
    }

    /// <summary>
    /// 向き補正のON/OFF
    /// </summary>
    public void SetAlignYawToStart(bool on) {
        alignYawToStart = on;
        if (enableDebugLog)
            Debug.Log($"[AHStartSetter] alignYawToStart = {on}", this);
    }

    /// <summary>
    /// Yaw限定ワープのON/OFF
    /// </summary>
    public void SetYawOnly(bool on) {
        yawOnly = on;
        if (enableDebugLog)
            Debug.Log($"[AHStartSetter] yawOnly = {on}", this);
    }
}
