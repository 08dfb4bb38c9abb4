/*
 * Drives haptic vibration on the Hand component on the same object, either as a single pulse with
 * fixed duration and strength or as a repeating coroutine of short pulses whose strength follows a
 * curve. StartHapticLoop, StopHapticLoop and ToggleHapticLoop share isLooping and loopCoroutine.
 * OnDisable always stops the loop, and Start begins it when autoLoop is set. isEnabled is checked
 * only when a pulse or loop is requested, so a loop that is already running keeps playing if
 * isEnabled is cleared later.
 */
using UnityEngine;

namespace Autohand
{
    /// <summary>
    /// AutoHandのHandコンポーネントに対して振動制御を行うクラス
    /// </summary>
    [RequireComponent(typeof(Hand))]
    public class HandHapticController : MonoBehaviour
    {
        [Header("基本設定")]
        [Tooltip("スクリプト全体の有効/無効")]
        public bool isEnabled = true;

        [Header("単発振動設定")]
        [Tooltip("振動強度 (0.0-1.0)")]
        [Range(0f, 1f)]
        public float singleHapticStrength = 0.5f;
        [Tooltip("振動時間 (秒)")]
        public float singleHapticDuration = 0.1f;

        [Header("ループ振動設定")]
        [Tooltip("ループ振動強度 (0.0-1.0)")]
        [Range(0f, 1f)]
        public float loopHapticStrength = 0.5f;
        [Tooltip("ループ振動時間 (秒)")]
        public float loopHapticDuration = 0.1f;
        [Tooltip("強度カーブ")]
        public AnimationCurve hapticIntensityCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        [Tooltip("ループ自動再生")]
        public bool autoLoop = false;

        [Header("デバッグ")]
        [Tooltip("ログ出力有効化")]
        public bool enableDebugLogs = false;

        // Autohand Handコンポーネント参照
        private Hand hand;
        /// <summary>
        /// Holds the running loop so StopHapticLoop can stop it. It is null whenever no loop has
        /// been started or the loop was stopped.
        /// </summary>
        private Coroutine loopCoroutine;
        private bool isLooping = false;

        private void Awake()
        {
            // Handコンポーネントを取得
            hand = GetComponent<Hand>();
            
            // The missing-Hand error is logged only when enableDebugLogs is set. Otherwise hand
            // stays null without notice, and later calls warn or return.
            if (hand == null && enableDebugLogs)
            {
                Debug.LogError("[HandHapticController] Handコンポーネントが見つかりません");
            }
        }

        private void Start()
        {
            // 自動ループが有効な場合は開始
            if (autoLoop)
            {
                StartHapticLoop();
            }
        }

        private void OnDisable()
        {
            // 非アクティブ時にループを停止
            StopHapticLoop();
        }

        /// <summary>
        /// 単発振動を再生
        /// </summary>
        public void PlaySingleHaptic()
        {
            if (!isEnabled)
            {
                if (enableDebugLogs)
                {
                    Debug.Log("[HandHapticController] 機能が無効化されています");
                }
                return;
            }

            // Autohand Hand.PlayHapticVibrationメソッドを使用
            if (hand != null)
            {
                hand.PlayHapticVibration(singleHapticDuration, singleHapticStrength);
            }
            else if (enableDebugLogs)
            {
                Debug.LogWarning("[HandHapticController] Handコンポーネントが設定されていません");
            }
        }

        /// <summary>
        /// ループ振動を開始
        /// </summary>
        public void StartHapticLoop()
        {
            // The isLooping guard turns a second start into a no-op, so coroutines never stack.
            if (!isEnabled || isLooping)
            {
                return;
            }

            if (hand == null)
            {
                if (enableDebugLogs)
                {
                    Debug.LogWarning("[HandHapticController] Handコンポーネントが設定されていません");
                }
                return;
            }

            // 既存のループがあれば停止
            StopHapticLoop();

            // 新しいループを開始
            loopCoroutine = StartCoroutine(HapticLoopRoutine());
            // This flag is set after the StopHapticLoop call above, because that call resets
            // isLooping to false.
            isLooping = true;
        }

        /// <summary>
        /// ループ振動を停止
        /// </summary>
        public void StopHapticLoop()
        {
            if (loopCoroutine != null)
            {
                StopCoroutine(loopCoroutine);
                loopCoroutine = null;
            }
            // isLooping is cleared even when no coroutine was running, so ToggleHapticLoop always
            // starts the loop on its next call.
            isLooping = false;
        }

        /// <summary>
        /// ループ振動のオン/オフを切り替え
        /// </summary>
        public void ToggleHapticLoop()
        {
            if (isLooping)
            {
                StopHapticLoop();
            }
            else
            {
                StartHapticLoop();
            }
        }

        /// <summary>
        /// ループ振動のコルーチン
        /// </summary>
        private System.Collections.IEnumerator HapticLoopRoutine()
        {
            // Each window steps elapsedTime by a fixed 0.01 rather than by real time, and
            // WaitForSeconds waits at least one frame, so a window can last longer than
            // loopHapticDuration. Example: with duration 0.1, strength 0.5 and the linear curve,
            // about ten pulses ramp from 0 toward 0.45. If loopHapticDuration is 0 or less, the
            // inner loop never runs and the routine only yields once per frame without any pulse.
            while (true)
            {
                float elapsedTime = 0f;
                
                // ループ振動中の処理
                while (elapsedTime < loopHapticDuration)
                {
                    // 強度カーブから振動強度を取得
                    float currentIntensity = hapticIntensityCurve.Evaluate(elapsedTime / loopHapticDuration);
                    
                    // 振動を再生（短い振動を連続で呼び出すことでループ効果を作る）
                    hand.PlayHapticVibration(0.01f, currentIntensity * loopHapticStrength);
                    
                    // 時間を進める
                    elapsedTime += 0.01f;
                    
                    // 待機（次の振動まで）
                    yield return new WaitForSeconds(0.01f);
                }
                
                // ループの合間に少し待機
                yield return null;
            }
        }
    }
}
